/*
 * Reads a whole text file as one string through File.ReadAllText.
 */
using System.IO;

namespace CommonUtils.Tools
{
    public static class TxtTools
    {
        /// <summary>
        /// 读取文本文件内容
        /// </summary>
        public static string ReadTxTContent(string path)
        {
            return File.ReadAllText(path);
        }
    }
}

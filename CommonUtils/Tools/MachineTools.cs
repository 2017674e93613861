/*
 * Gives the folder that holds the program's files, and a reboot entry point that hands off to
 * ProcessTools.Reboot.
 */
using System;

namespace CommonUtils.Tools
{
    public static class MachineTools
    {
        /// <summary>
        /// 程序所在目录（服务的工作目录不在此处）
        /// </summary>
        public static string CurrentFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// 重启本机
        /// </summary>
        public static void RebootSelf()
        {
            ProcessTools.Reboot();
        }
    }
}

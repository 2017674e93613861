/*
 * Thin wrappers over Json.NET's JsonConvert with default settings, used for the JSON sent upstream
 * and read back in the tests.
 */
using Newtonsoft.Json;

namespace CommonUtils
{
    /// <summary>
    /// JSON 序列化
    /// </summary>
    public static class JsonHelper
    {
        public static string ToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T FromJSON<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

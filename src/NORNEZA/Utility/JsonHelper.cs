/*
 * Deserializes with Newtonsoft's default settings. A null string throws ArgumentNullException, and
 * the text "null" yields default(T).
 */
using Newtonsoft.Json;

namespace NORNEZA.Utility
{
    /// <summary>
    /// JSON 转换
    /// </summary>
    public static class JsonHelper
    {
        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

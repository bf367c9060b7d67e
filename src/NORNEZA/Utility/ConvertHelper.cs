/*
 * Converts through IConvertible with the invariant culture, so "1.5" parses as 1.5 under any
 * thread culture. Nullable target types throw InvalidCastException.
 */
using System.Globalization;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public static class ConvertHelper
    {
        public static T ChangeType<T>(object value)
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

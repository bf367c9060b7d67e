/*
 * Header and reflection helpers: one parses the request source with a fallback to the web value,
 * and one lists an enum's members by pairing Convert.ToInt32 with GetDescription.
 */
using System.ComponentModel;
using System.Reflection;
using Microsoft.AspNetCore.Http;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 数据辅助
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// 请求来源：请求头 RequestType（APIRequestType.App、RequestType.Web …），没有时为浏览器
        /// </summary>
        public static int GetRequestType(this IHeaderDictionary headers)
        {
            // A missing, empty, repeated or non-numeric header fails TryParse and yields 2. For
            // example, "1" yields 1, which is APIRequestType.App.
            return int.TryParse(headers["RequestType"], out int type) ? type : RequestType.Web;
        }

        /// <summary>
        /// 按名称取程序中的枚举，各项的值与描述，按值排序
        /// </summary>
        public static List<EnumsResult> GetEnum(string enumName)
        {
            // First throws when no enum in this assembly has exactly that name. If two enums in
            // different namespaces share the name, the first one found wins.
            var type = typeof(DataHelper).Assembly.GetTypes().First(e => e.IsEnum && e.Name == enumName);
            // Convert.ToInt32 overflows for values outside the int range. OrderBy gives signed
            // order, because GetValues sorts by unsigned magnitude and would otherwise put
            // negative values last.
            return Enum.GetValues(type).Cast<Enum>()
                .Select(e => new EnumsResult { ID = Convert.ToInt32(e), NAME = e.GetDescription() })
                .OrderBy(e => e.ID).ToList();
        }

        public static int GetInt(Enum value)
        {
            return Convert.ToInt32(value);
        }
    }
}

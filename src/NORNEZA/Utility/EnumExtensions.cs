/*
 * Looks up the enum member's field by its name and returns its [Description]. A value with no
 * named member, such as (FMNoticeStatusEnum)5, or a flag combination gives ToString text like "5",
 * because GetField finds no field with that name.
 */
using System.ComponentModel;
using System.Reflection;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// 枚举项的 [Description]，没有时为其名称；空值为空串
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null)
                return string.Empty;
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}

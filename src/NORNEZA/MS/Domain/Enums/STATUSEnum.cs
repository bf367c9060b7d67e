/*
 * Only 0, in use, is named. Other values have no member.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 使用状态
    /// </summary>
    public enum STATUSEnum
    {
        [Description("使用中")]
        Using = 0,
    }
}

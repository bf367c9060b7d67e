/*
 * Check scope is stored as 0, 1, 10 or 20. An unset field reads as 0, which is All.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查范围（矿山类型）
    /// </summary>
    public enum BSMineTypeEnum
    {
        [Description("矿山企业")]
        All = 0,

        [Description("煤矿")]
        煤矿 = 1,

        [Description("通用类")]
        General = 10,

        [Description("隐患")]
        HiddenDanger = 20,
    }
}

/*
 * 0 is No and is the default. 2 adds a third category beside yes and no.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 重大隐患类别
    /// </summary>
    public enum BSSeriousRiskEnum
    {
        [Description("否")]
        No = 0,

        [Description("是")]
        Yes = 1,

        [Description("过程管理")]
        过程管理 = 2,
    }
}

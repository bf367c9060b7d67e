/*
 * Combined check and report states run from 10 to 40 in steps of ten. 0 is unnamed.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查与上报的汇总状态
    /// </summary>
    public enum BS_STATUS_CHECK_SUBMIT
    {
        [Description("待上报")]
        待上报 = 10,

        [Description("待整改录入")]
        待整改录入 = 20,

        [Description("待确认")]
        待确认 = 30,

        [Description("已归档")]
        已归档 = 40,
    }
}

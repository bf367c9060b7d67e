/*
 * Plan states are 0, 10, 20 and 30. An unset field reads as 0, which is pending completion.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查计划状态（STATUSPLAN 列）
    /// </summary>
    public enum BSStatusPlanEnum
    {
        [Description("待完成")]
        待完成 = 0,

        [Description("审批中")]
        审批中 = 10,

        [Description("已归档")]
        已归档 = 20,

        [Description("驳回")]
        驳回 = 30,
    }
}

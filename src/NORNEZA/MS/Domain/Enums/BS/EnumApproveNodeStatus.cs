/*
 * Approval node states spaced by tens. An unset field reads as 0, which is Wait.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums.BS
{
    /// <summary>
    /// 审批节点状态
    /// </summary>
    public enum EnumApproveNodeStatus
    {
        [Description("待审批")]
        Wait = 0,

        [Description("同意")]
        Agree = 10,

        [Description("驳回")]
        Reject = 20,
    }
}

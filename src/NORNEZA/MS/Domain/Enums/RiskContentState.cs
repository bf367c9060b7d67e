/*
 * Values run unevenly from 10 (reported) through 30 (rectifying) and 90 (accepted) to 100
 * (rectification ended) and 110 (terminated). 0 is unnamed, so an unset field matches no member
 * and GetDescription returns "0".
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 隐患状态（T_BS_RISK_SUBMIT_CONTENT.RiskContentState 列，隐患整改通知 T_BS_RISK_SUBMIT_NOTICE 的同名列）
    /// </summary>
    public enum RiskContentState
    {
        [Description("已上报")]
        SUBMITED = 10,

        [Description("上报驳回")]
        上报驳回 = 12,

        [Description("已开启")]
        已开启 = 15,

        [Description("待验收人确认")]
        AwaitingVerification = 17,

        [Description("整改通知")]
        YHQR = 22,

        [Description("延期申请中")]
        Delay = 28,

        [Description("整改中")]
        EXAMINE = 30,

        [Description("整改退回")]
        ReturnToRectify = 70,

        [Description("整改记录暂存")]
        WAITWARNINGSIGN = 75,

        [Description("待整改责任人确认")]
        WaittingVerification = 80,

        [Description("待验收人验收")]
        WaittingVerify = 85,

        [Description("验收完成")]
        CheckOver = 90,

        [Description("整改结束")]
        整改结束 = 100,

        [Description("已终止")]
        DELETE = 110,
    }
}

/*
 * Situations are numbered 1 to 7 with no zero member. Values 1 to 4 cover start, not carried out,
 * rejection and submission; values 5 to 7 grade completion as none, partial or full.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 整改情况（T_BS_RISK_SUBMIT_CONTENT_DEAL.DEALSITUATION 列）
    /// </summary>
    public enum DealSituation
    {
        [Description("开始整改")]
        Dealed = 1,

        [Description("整改未落实")]
        整改未落实 = 2,

        [Description("驳回")]
        Reject = 3,

        [Description("整改已提交")]
        Uploaded = 4,

        [Description("未完成")]
        Not_Completed = 5,

        [Description("部分完成")]
        Part_Completed = 6,

        [Description("已完成")]
        This_Completed = 7,
    }
}

/*
 * Task types passed to InsertApprove, InsertApproveRisk and GetTaskEndTime. Every member has an
 * explicit value, 0 to 21 in order, so adding a member does not renumber the others. Each
 * Description repeats its member's name exactly, so reading the description gives the same text as
 * the name. Member names that are Chinese words are valid C# identifiers and can be used directly.
 */
using System.ComponentModel;

namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 待办任务类型
    /// </summary>
    public enum FMTASKTYPE
    {
        /// <summary>
        /// Default is 0, the value of default(FMTASKTYPE), and it is the default taskType in the
        /// approval service.
        /// </summary>
        [Description("Default")]
        Default = 0,

        [Description("基本任务类型")]
        基本任务类型 = 1,

        [Description("安全检查表")]
        安全检查表 = 2,

        [Description("AQCHECK")]
        AQCHECK = 3,

        [Description("AutoAlarm")]
        AutoAlarm = 4,

        [Description("BS042_SHOWPRINT")]
        BS042_SHOWPRINT = 5,

        [Description("BS044_UPLOAD")]
        BS044_UPLOAD = 6,

        [Description("BSActiveRectification")]
        BSActiveRectification = 7,

        [Description("BSRISKSUBMITDELAY")]
        BSRISKSUBMITDELAY = 8,

        [Description("BSRiskReChange")]
        BSRiskReChange = 9,

        [Description("BSRiskReChangeNotice")]
        BSRiskReChangeNotice = 10,

        [Description("CompleteOffsprintNotice")]
        CompleteOffsprintNotice = 11,

        [Description("CompleteOffsprintNoticeApprove")]
        CompleteOffsprintNoticeApprove = 12,

        [Description("RiskSystemCheck")]
        RiskSystemCheck = 13,

        [Description("TypeAPIBSRISK_SUBMIT_10")]
        TypeAPIBSRISK_SUBMIT_10 = 14,

        [Description("TypeAPIBSRISK_SUBMIT_11")]
        TypeAPIBSRISK_SUBMIT_11 = 15,

        [Description("YHSB")]
        YHSB = 16,

        [Description("手动隐患上报提醒完善")]
        手动隐患上报提醒完善 = 17,

        [Description("查老板任务")]
        查老板任务 = 18,

        [Description("重大隐患上报_上报")]
        重大隐患上报_上报 = 19,

        [Description("隐患整改结果公示")]
        隐患整改结果公示 = 20,

        /// <summary>
        /// This is the highest value; a new member needs the next free number, 22.
        /// </summary>
        [Description("风险研判")]
        风险研判 = 21,
    }
}

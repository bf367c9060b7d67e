/*
 * Values fall into the half-open bands listed in the type comment, so membership follows from two
 * comparisons. For example, SAFECHECK_END = 40 is in (10,40], SAFECHECK_CHANGE_CHECKER = 80 is in
 * (48,80], RISKSUBMIT_CONTENT_SCORE_END = 95 is in (90,110], and RISKSUBMIT_CONTENT_END = 210 is
 * in (130,210]. 手动上报隐患 = 130 sits on that last band's open lower bound, so it falls outside it.
 * RISKSUBMIT_CONTENT_WRONG = 220 lies beyond every band.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 操作节点：检查 (10,40]，延期与换人 (48,80]，上报 (90,110]，每项隐患 (130,210]
    /// </summary>
    public enum OPERATEPOINT_Enums
    {
        [Description("检查开始")]
        SAFECHECK_BEGIN = 20,

        [Description("检查录入")]
        SAFECHECK_SCORE_BEGIN = 25,

        [Description("检查完成")]
        SAFECHECK_SCORE_END = 30,

        [Description("检查结束")]
        SAFECHECK_END = 40,

        [Description("检查延期申请")]
        SAFECHECK_APPLY_DELEY_BEGIN = 50,

        [Description("检查延期审批")]
        SAFECHECK_APPLY_DELEY_END = 55,

        [Description("检查延期确认")]
        SAFECHECK_CHECK_DELEY_BEGIN = 60,

        [Description("检查延期完成")]
        SAFECHECK_CHECK_DELEY_END = 65,

        [Description("更换检查人")]
        SAFECHECK_CHANGE_CHECKER = 80,

        [Description("隐患评估完成")]
        RISKSUBMIT_CONTENT_SCORE_END = 95,

        [Description("隐患上报开始")]
        RISKSUBMIT_BEGIN = 98,

        [Description("隐患上报录入完成")]
        RISKSUBMIT_INPUT_END = 100,

        [Description("隐患上报结束")]
        RISKSUBMIT_END = 110,

        [Description("手动上报隐患")]
        手动上报隐患 = 130,

        [Description("整改责任人确认")]
        PendingCheck = 140,

        [Description("验收人确认")]
        风险上报实施_确认 = 145,

        [Description("整改落实人确认")]
        隐患整改落实_确认提交 = 150,

        [Description("整改记录提交")]
        BS_RISK_Upload = 155,

        [Description("整改责任人验收")]
        BS_RiskSubmit_DealComplete = 160,

        [Description("隐患销号确认")]
        RISKSUBMIT_CONTENT_CANCEL_171_CONFIRM = 171,

        [Description("隐患延期确认")]
        BSRISKSUMBITDELAY2 = 175,

        /// <summary>
        /// 180 and 181 are the adjacent pass and fail outcomes of hazard acceptance.
        /// </summary>
        [Description("隐患验收通过")]
        RELEASE_RISK_INSPECT_OK = 180,

        [Description("隐患验收不通过")]
        RELEASE_RISK_INSPECT_NO = 181,

        [Description("检查驳回")]
        CHECK_REJECT = 182,

        [Description("隐患整改结束")]
        RISKSUBMIT_CONTENT_END = 210,

        [Description("隐患误报")]
        RISKSUBMIT_CONTENT_WRONG = 220,
    }
}

/*
 * Operations are 0 save, 10 submit, 20 delay and 30 reject. The first two match OrderType's
 * values, and an unset field reads as save.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 单据操作类型（延期申请 T_BS_RISK_SUBMIT_DELAY_APPLY.OPERARTETYPE 列；整改记录请求的 OPERARTETYPE 同一组值）
    /// </summary>
    public enum WOPerateTypeEnum
    {
        [Description("暂存")]
        Save = 0,

        [Description("提交")]
        Submit = 10,

        [Description("延期")]
        Delay = 20,

        [Description("驳回")]
        Back = 30,
    }
}

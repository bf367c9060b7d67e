/*
 * Uses the same 0 save and 10 submit values as the first two members of OperateType.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 临时隐患的单据操作类型（T_BS_RISK_SUBMIT_CONTENT_TEMP.ORDERTYPE，请求参数）
    /// </summary>
    public enum OrderType
    {
        [Description("暂存")]
        Temp = 0,

        [Description("提交")]
        Submit = 10,
    }
}

/*
 * Submit states run from 5 (not submitted) to 40 (archived). No member is 0, so a default field
 * matches no named state.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 隐患上报状态（T_BS_RISK_SUBMIT.SUBMIT_STATUS 列）
    /// </summary>
    public enum BS_RISK_SubmitStatus
    {
        [Description("未上报")]
        UnSubmit = 5,

        [Description("已上报")]
        上报 = 10,

        [Description("信息完善")]
        完善 = 15,

        [Description("处理中")]
        处理中 = 20,

        [Description("已归档")]
        END = 40,
    }
}

/*
 * Two states, 10 unhandled and 20 handled. 0 is unnamed.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查的隐患上报状态（T_BS_SAFE_CHECK.RISKSTATE 列）
    /// </summary>
    public enum RiskStateENUM
    {
        [Description("未处理")]
        未处理 = 10,

        [Description("已处理")]
        已处理 = 20,
    }
}

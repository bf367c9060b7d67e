using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums.BS
{
    /// <summary>
    /// 整改情况（DEALSITUATION 列）
    /// </summary>
    public enum EnumRiskRectifyStatus
    {
        [Description("开始整改")]
        Start = 1,

        [Description("驳回")]
        Reject = 3,
    }
}

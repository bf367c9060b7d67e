/*
 * Objects run from 10 to 60 in steps of ten with no zero member. An unset field is therefore 0,
 * and GetDescription returns "0" for it.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查对象（责任对象）
    /// </summary>
    public enum BSPLANCHECKOBJECTEnum
    {
        [Description("公司")]
        Company = 10,

        [Description("班组")]
        班组 = 20,

        [Description("个人")]
        Persion = 30,

        [Description("承包商")]
        Contractor = 40,

        [Description("风险辨识")]
        RiskIdentification = 50,

        [Description("未填写")]
        NoEntry = 60,
    }
}

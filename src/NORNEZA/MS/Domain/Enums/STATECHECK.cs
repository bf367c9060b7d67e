/*
 * States run from 0 draft to 40 compliant. GetCount_COUNTCHECK treats 30 and 40, non-compliant or
 * compliant, as audited.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查状态（STATECHECK 列）
    /// </summary>
    public enum STATECHECK
    {
        [Description("草稿")]
        DRAFT = 0,

        [Description("检查中")]
        Checking = 10,

        [Description("审核中")]
        Checkaudit = 20,

        [Description("不符合")]
        不符合 = 30,

        [Description("符合")]
        符合 = 40,
    }
}

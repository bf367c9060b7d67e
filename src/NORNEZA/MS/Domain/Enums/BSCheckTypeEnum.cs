/*
 * Only Contractor = 20 is named, so other stored values have no member.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查明细的检查方式（CHECKTYPE 列）
    /// </summary>
    public enum BSCheckTypeEnum
    {
        [Description("承包商")]
        Contractor = 20,
    }
}

/*
 * The summary view counts CHECKRESULT 10 as fine, values above 10 as danger, and null or 0 as
 * unchecked.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查结果（CHECKRESULT 列）
    /// </summary>
    public enum CHECKRESULTEnum
    {
        [Description("未发现问题")]
        未发现问题 = 10,

        [Description("问题")]
        问题 = 20,

        [Description("其他")]
        其他 = 30,
    }
}

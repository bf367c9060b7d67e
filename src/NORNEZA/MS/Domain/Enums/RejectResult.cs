/*
 * A returned result gives 10 to keep the original or 20 to change it. 0 is unnamed.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查结果退回的处理结果
    /// </summary>
    public enum RejectResult
    {
        [Description("坚持原结果")]
        OutletKeepGoing = 10,

        [Description("修改结果")]
        Change = 20,
    }
}

/*
 * Its only member is 200, hazard rectification.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 审批所属的页签（发起审批时传入）
    /// </summary>
    public enum FLOWTABTYPEENUM
    {
        [Description("隐患整改")]
        BSRISKSUBMITTABGW = 200,
    }
}

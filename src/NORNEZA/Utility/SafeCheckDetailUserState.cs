/*
 * Inspector states are 60, 70 and 80. 0 has no member, so GetDescription returns "0" for it.
 */
using System.ComponentModel;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 检查人的检查状态（SAFECHECKSTATE 列）
    /// </summary>
    public enum SafeCheckDetailUserState
    {
        [Description("已确认")]
        NoStart = 60,

        [Description("检查中")]
        Current = 70,

        [Description("检查结束")]
        检查结束 = 80,
    }
}

/*
 * Enable is 0, so a new or unset value reads as enabled.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 启用状态
    /// </summary>
    public enum BSEnableStatusEnum
    {
        [Description("启用")]
        Enable = 0,

        [Description("停用")]
        NotEnabled = 1,
    }
}

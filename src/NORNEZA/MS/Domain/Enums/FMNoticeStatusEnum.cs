/*
 * Task states are 0 untreated, 1 done on time, 2 done late and 9 terminated. Values 3 to 8 are
 * unnamed.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 待办状态（NOTICE_STATUS 列）
    /// </summary>
    public enum FMNoticeStatusEnum
    {
        [Description("未处理")]
        Untreated = 0,

        [Description("按时完成")]
        Normal = 1,

        [Description("超期完成")]
        Overdue = 2,

        [Description("已终止")]
        Terminated = 9,
    }
}

/*
 * A task statistics row. NOTICE_STATUS is an int whose values FMNoticeStatusEnum names, for
 * example 0 for untreated and 9 for terminated.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>待办任务（统计）</summary>
    public class T_BI_NOTIFICATION_TASK_NEW : EntityBase
    {
        public Guid TASK_ID { get; set; }

        public int NOTICE_STATUS { get; set; }

        public DateTime TASK_DT { get; set; }
    }
}

/*
 * A user's to-do or notice row. IFMNotificationTaskService builds these without saving them. It
 * later marks them handled, setting NOTICE_STATUS by comparing TASK_ENDDT with the handling time.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>待办任务</summary>
    public class T_FM_NOTIFICATION_TASK : EntityBase
    {
        public string NOTICE_TITLE { get; set; }

        /// <summary>状态（FMNoticeStatusEnum）：0 未处理</summary>
        public int NOTICE_STATUS { get; set; }

        public Guid USER_ID { get; set; }

        public string USER_NAME { get; set; }

        /// <summary>
        /// With TASK_ENDDT, this is the window that GetTaskEndTime helps set.
        /// </summary>
        public DateTime TASK_STARTDT { get; set; }

        public DateTime TASK_ENDDT { get; set; }

        /// <summary>处理时间</summary>
        public DateTime TASK_DT { get; set; }

        /// <summary>来源单据</summary>
        public Guid? SOURCE_DATA_ID { get; set; }

        /// <summary>来源表单编码</summary>
        public string SOURCE_FORMCODE { get; set; }

        /// <summary>任务编码</summary>
        public string CODE { get; set; }

        /// <summary>主单据：审批待办为审批的业务单据</summary>
        public Guid? MASTER_ID { get; set; }

        /// <summary>0 待办，2 通知</summary>
        public int NOTICE_TYPE { get; set; }

        public bool ISCANCEL { get; set; }
    }
}

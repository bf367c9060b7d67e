/*
 * Operation record keyed by DATA_ID, with an optional DATA_ID_SUB. It stores the operation point
 * and ORDERNO. It also keeps the receiving user's id, name and task deadline.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查/隐患上报操作记录</summary>
    public class T_BS_OPERATE_LOG : EntityBase
    {
        public Guid DATA_ID { get; set; }

        public Guid? DATA_ID_SUB { get; set; }

        public OPERATEPOINT_Enums OPERATEPOINT { get; set; }

        public int ORDERNO { get; set; }

        /// <summary>接收人</summary>
        public Guid? USER_ID { get; set; }

        public string USER_NAME { get; set; }

        /// <summary>接收人待办的截止时间</summary>
        public DateTime? TASK_ENDDT { get; set; }
    }
}

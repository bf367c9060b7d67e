/*
 * Holds a rectification notice split out per responsible user. It links the report and the user,
 * keeps a level and an OperateType, and gathers its items through Nav_SubmitNoticePerson on
 * T_BS_RISK_SUBMIT_CONTENT. Its four NotMapped members have no column and are set in memory: the
 * attachments, two display strings and a task id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患整改通知（按整改责任人）</summary>
    public class T_BS_RISK_SUBMIT_NOTICE_PERSON : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public Guid? RISK_SUBMIT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_ID))]
        public T_BS_RISK_SUBMIT Nav_Submit { get; set; }

        public Guid? USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]
        public T_FM_USER Nav_User { get; set; }

        public int QUESTION_LEVEL { get; set; }

        /// <summary>
        /// Stored as the OperateType enum; OPERATETYPE_SHOW below holds its display text separately
        /// and is not saved.
        /// </summary>
        public OperateType OPERATETYPE { get; set; }

        [InverseProperty(nameof(T_BS_RISK_SUBMIT_CONTENT.Nav_SubmitNoticePerson))]
        public List<T_BS_RISK_SUBMIT_CONTENT> Nav_ListRiskSubmitContent { get; set; }

        /// <summary>上报附件（按 RISK_SUBMIT_ID 另行加载）</summary>
        [NotMapped]
        public IEnumerable<T_BS_RISK_SUBMIT_FILE> Nav_Files { get; set; }

        /// <summary>隐患等级（显示用）</summary>
        [NotMapped]
        public string QUESTION_LEVEL_SHOW { get; set; }

        /// <summary>操作类型（显示用）</summary>
        [NotMapped]
        public string OPERATETYPE_SHOW { get; set; }

        /// <summary>待办任务ID（请求用）</summary>
        [NotMapped]
        public Guid TaskID { get; set; }
    }
}

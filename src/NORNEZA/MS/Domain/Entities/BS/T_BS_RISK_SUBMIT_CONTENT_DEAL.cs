/*
 * Holds one rectification record for a reported hazard item. It links to the report, the report
 * item and the notice through nullable ids. Three users (assigned, actual and checker) are linked
 * through separate foreign keys to T_FM_USER. Two sign flags each sit beside a nullable timestamp.
 * Before and after images are two child tables, and each points back here through its
 * Nav_SubmitContentDeal. The NotMapped members have no column and exist only in memory.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患整改单（整改记录）</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_DEAL : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public Guid? RISK_SUBMIT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_ID))]
        public T_BS_RISK_SUBMIT Nav_Submit { get; set; }

        /// <summary>
        /// RISK_SUBMIT_NOTICE_ID and RISK_SUBMIT_NOTICE_PERSON_ID are bare ids with no navigation
        /// property here, so their rows must be looked up separately.
        /// </summary>
        public Guid? RISK_SUBMIT_NOTICE_ID { get; set; }

        public Guid? RISK_SUBMIT_NOTICE_PERSON_ID { get; set; }

        public Guid? RISK_SUBMIT_CONTENT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_CONTENT_ID))]
        public T_BS_RISK_SUBMIT_CONTENT Nav_SubmitContent { get; set; }

        public int QUESTION_LEVEL { get; set; }

        public int DEALSITUATION { get; set; }

        /// <summary>
        /// Not stored; only the int DEALSITUATION is persisted, so any display text has to be
        /// filled in by the caller.
        /// </summary>
        [NotMapped]
        public string DEALSITUATION_SHOW { get; set; }

        public Guid? DEAL_USER_ID { get; set; }

        /// <summary>
        /// Three keys point at T_FM_USER, so each navigation needs its own ForeignKey attribute to
        /// say which id backs it.
        /// </summary>
        [ForeignKey(nameof(DEAL_USER_ID))]
        public T_FM_USER Nav_UserDeal { get; set; }

        public Guid? ACTUAL_DEAL_USER_ID { get; set; }

        [ForeignKey(nameof(ACTUAL_DEAL_USER_ID))]
        public T_FM_USER Nav_UserActualDeal { get; set; }

        public Guid? CHECK_USER_ID { get; set; }

        [ForeignKey(nameof(CHECK_USER_ID))]
        public T_FM_USER Nav_UserCheck { get; set; }

        public string REMARK { get; set; }

        public string DEALDESCRIBE { get; set; }

        public string DEALOPINION { get; set; }

        public string CHECKOPINION { get; set; }

        public DateTime? ENDDATE { get; set; }

        public DateTime? DATETIME_ACTUAL_DEAL { get; set; }

        /// <summary>
        /// The sign flag is a non-nullable bool that defaults to false, while its time stays
        /// nullable; nothing in this class keeps the two in step.
        /// </summary>
        public bool ISDEALSIGN { get; set; }

        public DateTime? DATETIME_DEALSIGN { get; set; }

        public bool ISCHECKSIGN { get; set; }

        public DateTime? DATETIME_CHECKSIGN { get; set; }

        public DateTime? CHCECKTIME { get; set; }

        public Guid? APPROVE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ID))]
        public T_PF_APPROVE Nav_ApproveCheckAudit { get; set; }

        /// <summary>
        /// InverseProperty ties each collection to the Nav_SubmitContentDeal of its own child type,
        /// which keeps the before and after image sets as two separate relationships.
        /// </summary>
        [InverseProperty(nameof(T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE.Nav_SubmitContentDeal))]
        public ICollection<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> Nav_Files { get; set; }

        [InverseProperty(nameof(T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE.Nav_SubmitContentDeal))]
        public ICollection<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE> Nav_FilesAfter { get; set; }

        /// <summary>延期申请明细（按 RISK_SUBMIT_CONTENT_ID 查出后挂上，仅用于显示）</summary>
        [NotMapped]
        public T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL Nav_ApplyDetail { get; set; }

        /// <summary>操作类型（请求参数）</summary>
        [NotMapped]
        public int OPERARTETYPE { get; set; }

        /// <summary>
        /// Not stored; it lives only in memory, like the two NotMapped members above.
        /// </summary>
        [NotMapped]
        public Guid TaskID { get; set; }
    }
}

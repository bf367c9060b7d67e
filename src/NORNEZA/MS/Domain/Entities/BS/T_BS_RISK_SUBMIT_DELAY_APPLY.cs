/*
 * Heads a delay request for rectifying a hazard. It records the applicant user and department, the
 * report and report item it concerns, the level and an int operate type, with an optional
 * approval. Its detail lines point back through Nav_Apply, which InverseProperty pairs with
 * Nav_ListApplyDetail here. TaskID and the level text have no column.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患延期整改申请</summary>
    public class T_BS_RISK_SUBMIT_DELAY_APPLY : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public Guid USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]
        public T_FM_USER Nav_User { get; set; }

        public Guid APPLY_DEPARTMENT_ID { get; set; }

        public Guid RISK_SUBMIT_ID { get; set; }

        public Guid RISK_SUBMIT_CONTENT_ID { get; set; }

        public int QUESTION_LEVEL { get; set; }

        /// <summary>
        /// Not stored; this is display text for the int QUESTION_LEVEL and must be filled in by the
        /// caller.
        /// </summary>
        [NotMapped]
        public string QUESTION_LEVEL_SHOW { get; set; }

        public int OPERARTETYPE { get; set; }

        public Guid? APPROVE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ID))]
        public T_PF_APPROVE Nav_Approve { get; set; }

        [InverseProperty(nameof(T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL.Nav_Apply))]
        public ICollection<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL> Nav_ListApplyDetail { get; set; }

        [NotMapped]
        public Guid TaskID { get; set; }
    }
}

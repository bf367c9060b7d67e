/*
 * Holds one line of a delay request: the request it belongs to, the hazard item, the notice person
 * and the question. It also holds a level, a reason and a TEMPDEMAND text, plus the nullable
 * LastDate, LastDateApply, CHCEKUSERID and CHCEKTIME values.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患延期整改申请明细</summary>
    public class T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        /// <summary>
        /// Required key backing Nav_Apply, the navigation that the head's Nav_ListApplyDetail
        /// collection pairs with.
        /// </summary>
        public Guid RISK_SUBMIT_DELAY_APPLY_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_DELAY_APPLY_ID))]
        public T_BS_RISK_SUBMIT_DELAY_APPLY Nav_Apply { get; set; }

        public Guid RISK_SUBMIT_CONTENT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_CONTENT_ID))]
        public T_BS_RISK_SUBMIT_CONTENT Nav_SubmitContent { get; set; }

        public Guid RISK_SUBMIT_NOTICE_PERSON_ID { get; set; }

        public Guid CHECK_QUESTION_ID { get; set; }

        public int QUESTION_LEVEL { get; set; }

        public string REASON { get; set; }

        public string TEMPDEMAND { get; set; }

        public DateTime? LastDate { get; set; }

        public DateTime? LastDateApply { get; set; }

        public Guid? CHCEKUSERID { get; set; }

        public DateTime? CHCEKTIME { get; set; }
    }
}

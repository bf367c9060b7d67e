/*
 * Join row linking a hazard report item to a hazard reason. Both keys are non-nullable Guids with
 * their own navigations, so one item lists several reasons through several rows.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患上报明细隐患原因</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_REASON : EntityBase
    {
        public Guid RISK_SUBMIT_CONTENT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_CONTENT_ID))]
        public T_BS_RISK_SUBMIT_CONTENT Nav_RiskSubmitContent { get; set; }

        public Guid RISK_REASON_ID { get; set; }

        [ForeignKey(nameof(RISK_REASON_ID))]
        public T_BS_RISK_REASON Nav_RiskReason { get; set; }
    }
}

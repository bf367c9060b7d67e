/*
 * Join row linking a safety check detail to a hazard reason, with a required key and a navigation
 * on each side. Nav_CheckDetail is what the detail's reason collection pairs with.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查明细隐患原因</summary>
    public class T_BS_SAFE_CHECK_DETAIL_REASON : EntityBase
    {
        public Guid CHECK_DETAIL_ID { get; set; }

        [ForeignKey(nameof(CHECK_DETAIL_ID))]
        public T_BS_SAFE_CHECK_DETAIL Nav_CheckDetail { get; set; }

        public Guid RISK_REASON_ID { get; set; }

        [ForeignKey(nameof(RISK_REASON_ID))]
        public T_BS_RISK_REASON Nav_RiskReason { get; set; }
    }
}

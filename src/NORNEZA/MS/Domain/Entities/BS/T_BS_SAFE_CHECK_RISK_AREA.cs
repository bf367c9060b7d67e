/*
 * Join row linking a safety check to a risk area in T_HM_RISK_AREA; both keys are required, and
 * the parent's Nav_ListCheckRiskArea pairs with Nav_SafeCheck here.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.HM;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查区域</summary>
    public class T_BS_SAFE_CHECK_RISK_AREA : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }

        public Guid RISK_AREA_ID { get; set; }

        [ForeignKey(nameof(RISK_AREA_ID))]
        public T_HM_RISK_AREA Nav_RiskArea { get; set; }
    }
}

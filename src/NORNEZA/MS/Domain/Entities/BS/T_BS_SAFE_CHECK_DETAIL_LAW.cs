/*
 * Join row linking a safety check detail to a record in T_SC_STANDARD_CREATE. Both keys are
 * required and have navigations, so one detail gets several laws through several rows.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC.SC;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查明细法律法规</summary>
    public class T_BS_SAFE_CHECK_DETAIL_LAW : EntityBase
    {
        public Guid CHECK_DETAIL_ID { get; set; }

        [ForeignKey(nameof(CHECK_DETAIL_ID))]
        public T_BS_SAFE_CHECK_DETAIL Nav_CheckDetail { get; set; }

        public Guid STANDARD_ID { get; set; }

        [ForeignKey(nameof(STANDARD_ID))]
        public T_SC_STANDARD_CREATE Nav_Standard { get; set; }
    }
}

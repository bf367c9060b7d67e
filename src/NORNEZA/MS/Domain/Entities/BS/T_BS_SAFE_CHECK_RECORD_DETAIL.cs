/*
 * Ties a confirmation record to an optional safety check detail by bare ids, with no navigations.
 */
using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查确认记录明细</summary>
    public class T_BS_SAFE_CHECK_RECORD_DETAIL : EntityBase
    {
        public Guid SAFE_CHECK_RECORD_ID { get; set; }

        public Guid? SAFE_CHECK_DETAIL_ID { get; set; }
    }
}

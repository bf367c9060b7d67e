/*
 * Records a return of a safety check detail with a reason, a result and attachments. It stores
 * only raw check and detail ids, and Nav_User is NotMapped, so the user is attached in memory.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查明细退回</summary>
    public class T_BS_SAFE_CHECK_DETAIL_REJECT : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        public Guid SAFE_CHECK_DETAIL_ID { get; set; }

        public string REASON { get; set; }

        public RejectResult RESULT { get; set; }

        [NotMapped]
        public T_FM_USER Nav_User { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_DETAIL_REJECT_FILE.Nav_SafeCheckDetailReject))]
        public ICollection<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE> Nav_Files { get; set; }
    }
}

/*
 * Assigns one user as a checker on a safety check detail, linking the check, the detail and the
 * user through required keys. It also keeps ISMAINCHECK and ISCHECK flags, a nullable state, a
 * check time and a reason text.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查明细检查人员</summary>
    public class T_BS_SAFE_CHECK_DETAIL_USER : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }

        public Guid SAFE_CHECK_DETAIL_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_DETAIL_ID))]
        public T_BS_SAFE_CHECK_DETAIL Nav_SafeCheckDetail { get; set; }

        public Guid USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]
        public T_FM_USER Nav_User { get; set; }

        public bool ISMAINCHECK { get; set; }

        public bool ISCHECK { get; set; }

        /// <summary>
        /// Nullable bool, so it has three states: true, false and unset.
        /// </summary>
        public bool? ISSAMEMAINCHECKOK { get; set; }

        public int? SAFECHECKSTATE { get; set; }

        public DateTime? CHECKTIME { get; set; }

        public string CHECKFALSEREASON { get; set; }
    }
}

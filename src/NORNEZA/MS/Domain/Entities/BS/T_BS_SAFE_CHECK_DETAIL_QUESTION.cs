/*
 * Links a safety check detail to a check question as one found result. The detail key is required,
 * the question key is nullable, and SAFE_CHECK_ID is a bare id with no navigation.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查明细检查结果（问题）</summary>
    public class T_BS_SAFE_CHECK_DETAIL_QUESTION : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        public Guid SAFE_CHECK_DETAIL_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_DETAIL_ID))]
        public T_BS_SAFE_CHECK_DETAIL Nav_SafeCheckDetail { get; set; }

        public Guid? SAFE_CHECK_QUESTION_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_QUESTION_ID))]
        public T_BS_CHECK_QUESTION Nav_Question { get; set; }
    }
}

/*
 * Join row linking a safety check to one project category; the parent's
 * Nav_ListCheckProjectCategory pairs with Nav_SafeCheck here, and both keys are required.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查项目分类</summary>
    public class T_BS_SAFE_CHECK_PROJECT_CATEGORY : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }

        public Guid CHECK_PROJECT_CATEGORY_ID { get; set; }

        [ForeignKey(nameof(CHECK_PROJECT_CATEGORY_ID))]
        public T_BS_CHECK_PROJECT_CATEGORY Nav_CheckProjectCategory { get; set; }
    }
}

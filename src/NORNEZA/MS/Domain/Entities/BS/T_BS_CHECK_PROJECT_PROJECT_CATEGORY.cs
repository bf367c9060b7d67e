/*
 * Link row between a check project and a project category. The project key is required but the
 * category key is nullable, so a row may name a project without a category.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查项目的项目分类</summary>
    public class T_BS_CHECK_PROJECT_PROJECT_CATEGORY : EntityBase
    {
        public Guid CHECK_PROJECT_ID { get; set; }

        [ForeignKey(nameof(CHECK_PROJECT_ID))]
        public T_BS_CHECK_PROJECT Nav_CheckProject { get; set; }

        public Guid? CHECK_PROJECT_CATEGORY_ID { get; set; }

        [ForeignKey(nameof(CHECK_PROJECT_CATEGORY_ID))]
        public T_BS_CHECK_PROJECT_CATEGORY Nav_CheckProjectCategory { get; set; }
    }
}

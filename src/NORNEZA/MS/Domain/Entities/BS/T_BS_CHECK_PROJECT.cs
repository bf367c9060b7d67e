/*
 * Check project with name, enable status and NUM. Its category links are the inverse of
 * T_BS_CHECK_PROJECT_PROJECT_CATEGORY.Nav_CheckProject.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查项目</summary>
    public class T_BS_CHECK_PROJECT : EntityBase
    {
        public string NAME { get; set; }

        public int ENABLE_STATUS { get; set; }

        public int NUM { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_PROJECT_PROJECT_CATEGORY.Nav_CheckProject))]
        public ICollection<T_BS_CHECK_PROJECT_PROJECT_CATEGORY> Nav_ListCheckProjectProjectCategory { get; set; }
    }
}

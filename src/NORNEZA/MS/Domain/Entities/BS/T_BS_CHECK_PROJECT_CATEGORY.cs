/*
 * Project category with its applicable scopes and check types as two child collections. Each
 * collection is the inverse of the Nav_ProjectCategory navigation on
 * T_BS_CHECK_PROJECT_CATEGORY_OBJECT and T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查项目分类</summary>
    public class T_BS_CHECK_PROJECT_CATEGORY : EntityBase
    {
        public string NAME { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_PROJECT_CATEGORY_OBJECT.Nav_ProjectCategory))]
        public ICollection<T_BS_CHECK_PROJECT_CATEGORY_OBJECT> Nav_ListOBJECT { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE.Nav_ProjectCategory))]
        public ICollection<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE> Nav_ListCategoryType { get; set; }
    }
}

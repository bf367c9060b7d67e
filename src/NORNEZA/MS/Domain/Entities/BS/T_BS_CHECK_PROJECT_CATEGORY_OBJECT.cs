/*
 * One applicable scope of a project category: a required PROJECT_CATEGORY_ID and a BSMineTypeEnum
 * value. A category with several scopes has one row per scope.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查项目分类的适用范围</summary>
    public class T_BS_CHECK_PROJECT_CATEGORY_OBJECT : EntityBase
    {
        public Guid PROJECT_CATEGORY_ID { get; set; }

        [ForeignKey(nameof(PROJECT_CATEGORY_ID))]
        public T_BS_CHECK_PROJECT_CATEGORY Nav_ProjectCategory { get; set; }

        public BSMineTypeEnum CHECKOBJECT { get; set; }
    }
}

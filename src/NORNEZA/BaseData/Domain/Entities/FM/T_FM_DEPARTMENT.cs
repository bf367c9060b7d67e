/*
 * Department entity. PARENT_ID links it to another department, so departments form a tree, and
 * USER_ID optionally names the department head.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>部门</summary>
    public class T_FM_DEPARTMENT : EntityBase
    {
        public string NAME { get; set; }

        public Guid? PARENT_ID { get; set; }

        /// <summary>
        /// Loads the parent department only when the include path "Nav_Parent" is requested, for
        /// example through GetEntity.
        /// </summary>
        [ForeignKey(nameof(PARENT_ID))]
        public T_FM_DEPARTMENT Nav_Parent { get; set; }

        /// <summary>
        /// 矿山类型（逗号分隔）
        /// </summary>
        public string MineType { get; set; }

        /// <summary>部门负责人</summary>
        public Guid? USER_ID { get; set; }

        /// <summary>
        /// Loaded through the include path "Nav_User"; it stays null when USER_ID is null.
        /// </summary>
        [ForeignKey(nameof(USER_ID))]
        public T_FM_USER Nav_User { get; set; }

        /// <summary>部门层级（FMDepartmentTypeEnum）</summary>
        public int DEPARTMENT_TYPE { get; set; }

        public int DEPARTMENT_STATUS { get; set; }

        public int ENABLE_STATUS { get; set; }
    }
}

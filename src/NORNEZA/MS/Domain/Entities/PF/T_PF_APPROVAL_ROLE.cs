/*
 * An approval role row. DEPARTMENT_TYPE keeps an FMDepartmentTypeEnum value as a plain int, for
 * example 2 for team.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.PF
{
    /// <summary>审批角色（岗位）</summary>
    public class T_PF_APPROVAL_ROLE : EntityBase
    {
        public string NAME { get; set; }

        /// <summary>部门层级（FMDepartmentTypeEnum）</summary>
        public int DEPARTMENT_TYPE { get; set; }
    }
}

/*
 * Scope assigned to a department: DEPARTMENTID is a plain id with no navigation, paired with a
 * BSMineTypeEnum value.
 */
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>部门所属范围</summary>
    public class T_BS_DEPARTMENT_AREAOBJECT : EntityBase
    {
        public Guid DEPARTMENTID { get; set; }

        public BSMineTypeEnum CHECKOBJECT { get; set; }

        /// <summary>下级部门同步</summary>
        public bool ISDOWNSAME { get; set; }
    }
}

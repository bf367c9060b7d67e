/*
 * Links a department to an optional enum row that names its production unit; the department is
 * referenced by ID only.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>部门生产单元</summary>
    public class T_FM_DEPARTMENT_PRODUCTION_UNIT : EntityBase
    {
        public Guid DEPARTMENT_ID { get; set; }

        /// <summary>生产单元（枚举）</summary>
        public Guid? ENUMS_ID { get; set; }

        [ForeignKey(nameof(ENUMS_ID))]
        public T_FM_ENUMS Nav_Enums { get; set; }
    }
}

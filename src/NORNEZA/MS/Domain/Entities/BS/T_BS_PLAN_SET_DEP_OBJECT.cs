/*
 * Department scope of a plan setting: a required PLAN_SET_ID, a nullable DEPARTMENT_ID with no
 * navigation, and a BSMineTypeEnum value.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查计划设置部门对象</summary>
    public class T_BS_PLAN_SET_DEP_OBJECT : EntityBase
    {
        public Guid PLAN_SET_ID { get; set; }

        [ForeignKey(nameof(PLAN_SET_ID))]
        public T_BS_PLAN_SET Nav_PlanSet { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public BSMineTypeEnum CHECKOBJECT { get; set; }
    }
}

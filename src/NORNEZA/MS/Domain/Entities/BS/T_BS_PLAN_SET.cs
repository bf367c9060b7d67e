/*
 * Plan setting whose object and department-object rows form two child collections. Each is the
 * inverse of Nav_PlanSet, keyed by a required PLAN_SET_ID.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查计划设置</summary>
    public class T_BS_PLAN_SET : EntityBase
    {
        [InverseProperty(nameof(T_BS_PLAN_SET_OBJECT.Nav_PlanSet))]
        public ICollection<T_BS_PLAN_SET_OBJECT> Nav_ListSetObject { get; set; }

        [InverseProperty(nameof(T_BS_PLAN_SET_DEP_OBJECT.Nav_PlanSet))]
        public ICollection<T_BS_PLAN_SET_DEP_OBJECT> Nav_ListSetDepObject { get; set; }
    }
}

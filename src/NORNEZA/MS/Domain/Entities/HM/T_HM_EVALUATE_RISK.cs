/*
 * A risk evaluation row tied to an optional area. STATUS is a raw int that no enum here binds, and
 * the liable department and post are both optional.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>风险评价</summary>
    public class T_HM_EVALUATE_RISK : EntityBase
    {
        public Guid? AREA_ID { get; set; }

        public int STATUS { get; set; }

        /// <summary>责任部门</summary>
        public Guid? DEPARTMENT_LIABLE_ID { get; set; }

        /// <summary>责任岗位</summary>
        public Guid? POST_LIABLE_ID { get; set; }
    }
}

/*
 * A risk area row. LEVEL reuses FMDepartmentTypeEnum (1 workshop, 2 team), and STATUS stores
 * STATUSEnum, whose only named value is 0.
 */
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>风险区域</summary>
    public class T_HM_RISK_AREA : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public STATUSEnum STATUS { get; set; }

        public FMDepartmentTypeEnum LEVEL { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }
    }
}

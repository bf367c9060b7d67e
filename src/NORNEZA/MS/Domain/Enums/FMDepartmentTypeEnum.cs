/*
 * Department levels are 1 for workshop and 2 for team, and 0 is unnamed. T_HM_RISK_AREA.LEVEL uses
 * this enum.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 部门类型
    /// </summary>
    public enum FMDepartmentTypeEnum
    {
        [Description("车间")]
        Position = 1,

        [Description("班组")]
        Team = 2,
    }
}

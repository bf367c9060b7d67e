/*
 * Log types start at 2, with 2 for site change and 3 for inspector change.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 系统日志类型
    /// </summary>
    public enum SpecialLogType
    {
        [Description("采集站点变更")]
        采集站点变更 = 2,

        [Description("检查人员变更")]
        检查人员变更 = 3,
    }
}

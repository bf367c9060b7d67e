/*
 * Levels go up in tens: 10 and 20 are major and general hazards, then grades S to D take 30 to 70.
 * There is no zero member.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查问题等级
    /// </summary>
    public enum BSQuestionLevelEnum
    {
        [Description("重大隐患")]
        BigRisk = 10,

        [Description("一般隐患")]
        General = 20,

        [Description("S级")]
        S = 30,

        [Description("A级")]
        A = 40,

        [Description("B级")]
        B = 50,

        [Description("C级")]
        C = 60,

        [Description("D级")]
        D = 70,
    }
}

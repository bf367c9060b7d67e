/*
 * Submission types are 10 manual, 20 rectification and 30 rectification report. 0 is unnamed.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 隐患上报类型（SUBMIT_TYPE 列）
    /// </summary>
    public enum SUBMIT_TYPE
    {
        [Description("手动上报")]
        手动上报 = 10,

        [Description("隐患整改")]
        隐患整改 = 20,

        [Description("隐患整改上报")]
        BSWDA = 30,
    }
}

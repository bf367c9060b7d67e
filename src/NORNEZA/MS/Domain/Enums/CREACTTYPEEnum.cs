/*
 * Creation mode is 10 for system-generated and 20 for a plan task. 0 is unnamed.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查的创建方式
    /// </summary>
    public enum CREACTTYPEEnum
    {
        [Description("系统生成")]
        系统生成 = 10,

        [Description("计划任务创建")]
        计划任务创建 = 20,
    }
}

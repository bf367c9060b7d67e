/*
 * Notice operations are 0 temporary save, 10 submit, 20 rectification and 30 acceptance. An unset
 * field reads as 0, a temporary save.
 */
using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 整改通知操作类型（T_BS_RISK_SUBMIT_NOTICE_PERSON.OPERATETYPE 列）
    /// </summary>
    public enum OperateType
    {
        [Description("暂存")]
        暂存 = 0,

        [Description("提交")]
        提交 = 10,

        [Description("整改落实")]
        Rectification = 20,

        [Description("验收")]
        Accept = 30,
    }
}

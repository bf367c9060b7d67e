using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 编码规则服务
    /// </summary>
    public interface IPFCodeRuleService
    {
        /// <summary>
        /// 取 Count 个流水号（按编码类型与组织递增，多个时以 ','分隔）；计数随调用方的提交一起保存
        /// </summary>
        string NewGenSerial(SystemCodeFilter filter);
    }
}

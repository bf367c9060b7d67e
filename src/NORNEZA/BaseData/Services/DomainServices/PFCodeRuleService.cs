using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.DomainServices
{
    /// <summary>
    /// 编码规则服务
    /// </summary>
    public class PFCodeRuleService : IPFCodeRuleService
    {
    }
}

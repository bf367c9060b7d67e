using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.DomainServices
{
    /// <summary>
    /// 编码规则流水号服务
    /// </summary>
    public class PFCodeRuleSerialService : IPFCodeRuleSerialService
    {
    }
}

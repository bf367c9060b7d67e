using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 流程服务
    /// </summary>
    public class PFFlowService : IPFFlowService
    {
    }
}

using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 审批流服务
    /// </summary>
    public class FMFlowPermitService : IFMFlowPermitService
    {
    }
}

using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.DomainServices
{
    /// <summary>
    /// 审批回调服务
    /// </summary>
    public class PFApproveCallBackService : IPFApproveCallBackService
    {
    }
}

using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.DomainServices
{
    /// <summary>
    /// 审批回调（SE）服务
    /// </summary>
    public class PFApproveCallBackSEService : IPFApproveCallBackSEService
    {
    }
}

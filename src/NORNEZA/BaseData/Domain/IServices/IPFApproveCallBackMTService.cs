namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 审批回调（MT）服务
    /// </summary>
    public interface IPFApproveCallBackMTService
    {
    }
}

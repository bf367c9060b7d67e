namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 审批回调（SE）服务
    /// </summary>
    public interface IPFApproveCallBackSEService
    {
    }
}

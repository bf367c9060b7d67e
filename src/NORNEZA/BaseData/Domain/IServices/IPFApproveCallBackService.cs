namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 审批回调服务
    /// </summary>
    public interface IPFApproveCallBackService
    {
    }
}

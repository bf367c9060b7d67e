namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 审批流服务
    /// </summary>
    public interface IFMFlowPermitService
    {
    }
}

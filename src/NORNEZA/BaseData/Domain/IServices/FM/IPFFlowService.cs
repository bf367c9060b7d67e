namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 流程服务
    /// </summary>
    public interface IPFFlowService
    {
    }
}

namespace NORNEZA.BaseData.Domain.IServices.BS
{
    /// <summary>
    /// 安全检查服务
    /// </summary>
    public interface IBSSafeCheckService
    {
    }
}

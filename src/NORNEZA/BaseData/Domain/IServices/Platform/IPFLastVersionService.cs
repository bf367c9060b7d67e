namespace NORNEZA.BaseData.Domain.IServices.Platform
{
    /// <summary>
    /// 最新版本服务
    /// </summary>
    public interface IPFLastVersionService
    {
    }
}

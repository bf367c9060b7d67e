namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 外部连接配置服务
    /// </summary>
    public interface IExtConnConfigService
    {
    }
}

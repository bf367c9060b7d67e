namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 菜单服务
    /// </summary>
    public interface IPFMenuService
    {
    }
}

namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 移动端菜单服务
    /// </summary>
    public interface IPFAppMenuService
    {
    }
}

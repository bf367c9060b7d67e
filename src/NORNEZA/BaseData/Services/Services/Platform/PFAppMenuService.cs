using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.Services.Platform
{
    /// <summary>
    /// 移动端菜单服务
    /// </summary>
    public class PFAppMenuService : IPFAppMenuService
    {
    }
}

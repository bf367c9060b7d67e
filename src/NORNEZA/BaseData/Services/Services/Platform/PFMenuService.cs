using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.Services.Platform
{
    /// <summary>
    /// 菜单服务
    /// </summary>
    public class PFMenuService : IPFMenuService
    {
    }
}

using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 角色服务
    /// </summary>
    public class FMRoleService : IFMRoleService
    {
    }
}

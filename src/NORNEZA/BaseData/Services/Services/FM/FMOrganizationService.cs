using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 组织服务
    /// </summary>
    public class FMOrganizationService : IFMOrganizationService
    {
    }
}

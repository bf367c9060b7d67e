using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 用户服务
    /// </summary>
    public class FMUserService : IFMUserService
    {
    }
}

using NORNEZA.BaseData.Domain.IServices.Platform;

namespace NORNEZA.BaseData.Services.Services.Platform
{
    /// <summary>
    /// 最新版本服务
    /// </summary>
    public class PFLastVersionService : IPFLastVersionService
    {
    }
}

using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.Services.Platform
{
    /// <summary>
    /// 标签服务
    /// </summary>
    public class PFLabelService : IPFLabelService
    {
    }
}

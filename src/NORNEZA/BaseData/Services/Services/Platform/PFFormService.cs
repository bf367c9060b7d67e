using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.Services.Platform
{
    /// <summary>
    /// 表单服务
    /// </summary>
    public class PFFormService : IPFFormService
    {
    }
}

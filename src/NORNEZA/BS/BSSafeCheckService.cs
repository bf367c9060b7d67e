using NORNEZA.BaseData.Domain.IServices.BS;

namespace NORNEZA.BS
{
    /// <summary>
    /// 安全检查服务
    /// </summary>
    public class BSSafeCheckService : IBSSafeCheckService
    {
    }
}

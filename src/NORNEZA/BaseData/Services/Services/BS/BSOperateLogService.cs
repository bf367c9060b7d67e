using NORNEZA.BaseData.Domain.IServices;

namespace NORNEZA.BaseData.Services.Services.BS
{
    /// <summary>
    /// 安全检查操作记录服务
    /// </summary>
    public class BSOperateLogService : IBSOperateLogService
    {
    }
}

using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Sys
{
    /// <summary>
    /// 系统日志服务
    /// </summary>
    public class PFSysLogService : IPFSysLogService
    {
    }
}

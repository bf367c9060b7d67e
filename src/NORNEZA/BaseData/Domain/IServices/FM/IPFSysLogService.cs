namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 系统日志服务
    /// </summary>
    public interface IPFSysLogService
    {
    }
}

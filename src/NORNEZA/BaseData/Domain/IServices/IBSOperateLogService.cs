namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 安全检查操作记录服务
    /// </summary>
    public interface IBSOperateLogService
    {
    }
}

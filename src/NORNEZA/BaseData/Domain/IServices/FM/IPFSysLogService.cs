namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public interface IPFSysLogService
    {
        /// <summary>
        /// 立即写一条日志（不随业务提交）
        /// </summary>
        void AddAddLog(Guid userId, string formCode, string data, string title, string remark);
    }
}

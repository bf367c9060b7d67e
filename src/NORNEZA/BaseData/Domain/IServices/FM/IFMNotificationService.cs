namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 通知服务
    /// </summary>
    public interface IFMNotificationService
    {
    }
}

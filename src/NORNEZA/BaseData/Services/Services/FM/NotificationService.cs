using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 通知服务
    /// </summary>
    public class NotificationService : IFMNotificationService
    {
    }
}

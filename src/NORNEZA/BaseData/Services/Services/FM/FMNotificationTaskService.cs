using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 待办服务
    /// </summary>
    public class FMNotificationTaskService : IFMNotificationTaskService
    {
    }
}

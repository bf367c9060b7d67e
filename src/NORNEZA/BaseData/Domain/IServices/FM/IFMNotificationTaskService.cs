namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 待办服务
    /// </summary>
    public interface IFMNotificationTaskService
    {
    }
}

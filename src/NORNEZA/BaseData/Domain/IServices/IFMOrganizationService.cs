namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 组织服务
    /// </summary>
    public interface IFMOrganizationService
    {
    }
}

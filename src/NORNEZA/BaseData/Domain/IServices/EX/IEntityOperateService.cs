namespace NORNEZA.BaseData.Domain.IServices.EX
{
    /// <summary>
    /// 实体操作服务
    /// </summary>
    public interface IEntityOperateService
    {
    }
}

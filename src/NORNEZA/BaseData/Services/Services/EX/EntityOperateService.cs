using NORNEZA.BaseData.Domain.IServices.EX;

namespace NORNEZA.BaseData.Services.Services.EX
{
    /// <summary>
    /// 实体操作服务
    /// </summary>
    public class EntityOperateService : IEntityOperateService
    {
    }
}

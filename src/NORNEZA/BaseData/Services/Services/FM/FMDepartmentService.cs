using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 部门服务
    /// </summary>
    public class FMDepartmentService : IFMDepartmentService
    {
    }
}

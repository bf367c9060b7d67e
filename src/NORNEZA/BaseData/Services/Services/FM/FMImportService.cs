using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 导入服务
    /// </summary>
    public class FMImportService : IFMImportService
    {
    }
}

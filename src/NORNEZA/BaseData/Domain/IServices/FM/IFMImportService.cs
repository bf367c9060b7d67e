namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 导入服务
    /// </summary>
    public interface IFMImportService
    {
    }
}

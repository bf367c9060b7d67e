namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 用户服务
    /// </summary>
    public interface IFMUserService
    {
        /// <summary>
        /// 用户（默认当前用户）所在部门的矿山类型
        /// </summary>
        List<int> GetMineType(Guid? userId = null);
    }
}

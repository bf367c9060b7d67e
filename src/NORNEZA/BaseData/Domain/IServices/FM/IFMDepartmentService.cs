namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 部门服务
    /// </summary>
    public interface IFMDepartmentService
    {
        /// <summary>
        /// 把组织内这些部门的全部下级部门加入 departmentIds
        /// </summary>
        void GetDepartmentIds(Guid orgId, List<Guid> parentIds, ref List<Guid> departmentIds);

        /// <summary>
        /// 同上；isAll 表示其中有组织的顶级部门（可看全部数据）
        /// </summary>
        void GetDepartmentIds(Guid orgId, List<Guid> parentIds, ref List<Guid> departmentIds, ref bool isAll);
    }
}

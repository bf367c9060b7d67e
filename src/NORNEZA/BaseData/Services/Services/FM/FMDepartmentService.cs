/*
 * Collects the descendant departments of given parent departments within one organisation. It
 * walks PARENT_ID links level by level over one in-memory snapshot of that organisation's
 * departments.
 */
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 部门服务
    /// </summary>
    public class FMDepartmentService : IFMDepartmentService
    {
        private readonly BaseSqlRepository repository;

        public FMDepartmentService(BaseSqlRepository repository)
        {
            this.repository = repository;
        }

        public void GetDepartmentIds(Guid orgId, List<Guid> parentIds, ref List<Guid> departmentIds)
        {
            bool isAll = false;
            GetDepartmentIds(orgId, parentIds, ref departmentIds, ref isAll);
        }

        public void GetDepartmentIds(Guid orgId, List<Guid> parentIds, ref List<Guid> departmentIds, ref bool isAll)
        {
            // Deleted departments are left out of the snapshot, so a department below a deleted
            // intermediate department is not reached.
            var departments = repository.Context.Set<T_FM_DEPARTMENT>().AsNoTracking().Where(e => !e.IS_DELETED && e.ORG_ID == orgId)
                .Select(e => new { e.ID, e.PARENT_ID }).ToList();
            // isAll is true when any given ID is a root department (no parent) of the
            // organisation.
            isAll = departments.Any(e => parentIds.Contains(e.ID) && !e.PARENT_ID.HasValue);
            // found is the caller's own list, so results are appended to it. The parent IDs
            // themselves are not added, and IDs already present are skipped, which also ends the
            // loop on cyclic links.
            var found = departmentIds;
            var level = parentIds.ToList();
            while (level.Count > 0)
            {
                level = departments.Where(e => e.PARENT_ID.HasValue && level.Contains(e.PARENT_ID.Value) && !found.Contains(e.ID)).Select(e => e.ID).ToList();
                found.AddRange(level);
            }
        }
    }
}

/*
 * Reads the mine types of a user's department from its comma-separated MineType text and returns
 * them as integers, using the current session's user when no ID is given.
 */
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 用户服务
    /// </summary>
    public class FMUserService : IFMUserService
    {
        private readonly BaseSqlRepository repository;

        public FMUserService(BaseSqlRepository repository)
        {
            this.repository = repository;
        }

        public List<int> GetMineType(Guid? userId = null)
        {
            userId ??= AppContext.CurrentSession?.UserID;
            var mineType = repository.Context.Set<T_FM_USER>().AsNoTracking().Where(e => e.ID == userId).Select(e => e.Nav_Department.MineType).FirstOrDefault();
            // A missing user, session or department gives an empty list. Empty entries are
            // dropped, so "1,,3" gives [1, 3], while any non-numeric entry makes int.Parse throw.
            return (mineType ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }
    }
}

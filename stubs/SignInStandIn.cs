// Stand-in for the platform's sign-in service, which is not part of this program.
// A request names its user in the header "UserId" (the ID of a T_FM_USER row); the user is loaded
// and AppContext.CurrentSession is filled from the user's rows. No header, or no such user: 401.
// There is no password and no token check.
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Migrations;

namespace NORNEZA.Stubs
{
    public class SignInStandIn
    {
        private readonly RequestDelegate next;

        public SignInStandIn(RequestDelegate next)
        {
            this.next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var db = context.RequestServices.GetRequiredService<MigrationContext>();
            T_FM_USER user = null;
            if (Guid.TryParse(context.Request.Headers["UserId"], out Guid userId))
                user = await db.Set<T_FM_USER>().AsNoTracking().Include(e => e.Nav_Department).FirstOrDefaultAsync(e => e.ID == userId);
            if (user == null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            NORNEZA.Infrastructure.Api.AppContext.CurrentSession = new SessionInfo
            {
                UserID = user.ID,
                UserName = user.NAME,
                DepartmentID = user.DEPARTMENT_ID,
                OrgId = user.ORG_ID,
                MineType = user.Nav_Department?.MineType,
            };
            await next(context);
        }
    }
}

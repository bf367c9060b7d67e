/*
 * Carries the database connection string for a tenant.
 */
namespace NORNEZA.Infrastructure.EF
{
    /// <summary>
    /// 租户信息：数据库连接
    /// </summary>
    public class TenantInfo
    {
        public string Conn { get; set; }
    }
}

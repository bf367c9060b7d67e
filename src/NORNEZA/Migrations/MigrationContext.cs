using Microsoft.EntityFrameworkCore;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.Migrations
{
    /// <summary>
    /// 数据库上下文：映射程序中的每个实体类，表名与类名相同
    /// </summary>
    public class MigrationContext : DbContext
    {
        private readonly string conn;

        public MigrationContext(string conn)
        {
            this.conn = conn;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
                optionsBuilder.UseSqlite(conn);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var entityTypes = typeof(MigrationContext).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(EntityBase).IsAssignableFrom(t));
            foreach (var type in entityTypes)
                modelBuilder.Entity(type).ToTable(type.Name);
        }
    }
}

using Microsoft.EntityFrameworkCore;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;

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
            // 程序按固定ID读取的检查问题：5555…“无”（不应设置检查项）与 7777…“其他”
            modelBuilder.Entity<T_BS_CHECK_QUESTION>().HasData(
                new T_BS_CHECK_QUESTION { ID = new Guid("55555555-5555-5555-5555-555555555555"), DESCREPTION = "无" },
                new T_BS_CHECK_QUESTION { ID = new Guid("77777777-7777-7777-7777-777777777777"), DESCREPTION = "其他" });
        }
    }
}

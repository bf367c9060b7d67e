using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility.Result;

namespace NORNEZA.Migrations
{
    /// <summary>
    /// 数据库上下文：映射程序中的每个实体类，表名与类名相同
    /// </summary>
    public class MigrationContext : DbContext
    {
        /// <summary>
        /// The connection string reaches UseSqlite only when no options were configured before
        /// OnConfiguring runs.
        /// </summary>
        private readonly string conn;

        public MigrationContext(string conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// 汇总视图：每个未删除的检查一行，检查点（明细）按检查结果计数；不良行为抽查在本模块没有来源，计为 0
        /// </summary>
        private const string SumView = @"CREATE VIEW T_BS_SAFE_CHECK_SUM AS
SELECT c.ID AS ID, c.ID AS CHECKID, c.CODE AS CODE, c.CHECKOBJECT AS CHECKOBJECT, c.CHECKOBJECT AS BSZY, c.USERID_DOPLAN AS USERID,
  c.STATECHECK AS STATECHECK, c.ORG_ID AS ORG_ID, dep.NAME AS DEPARTMENT_NAME, t.NAME AS CHECK_TYPE_NAME, en.NAME AS CHECK_TYPE_LEVEL_NAME,
  c.CHECKTIME AS CHECKTIME, c.CREATE_TIME AS CREATE_TIME, c.CheckUsers AS CheckUsers,
  COUNT(d.ID) AS COUNT_NUCLEUS,
  COUNT(CASE WHEN d.IS_DELETED = 0 THEN 1 END) AS COUNT_NUCLEUS_NORMAL,
  COUNT(CASE WHEN d.IS_DELETED = 0 AND d.CHECKRESULT > 0 THEN 1 END) AS COUNT_NUCLEUS_NORMAL_TODO,
  COUNT(CASE WHEN d.IS_DELETED = 0 AND IFNULL(d.CHECKRESULT, 0) = 0 THEN 1 END) AS COUNT_NUCLEUS_NORMAL_UNTODO,
  0 AS COUNT_NUCLEUS_NORMAL_UNTODO_BECAUSE,
  COUNT(CASE WHEN d.IS_DELETED = 0 AND d.CHECKRESULT = 10 THEN 1 END) AS COUNT_NUCLEUS_NORMAL_FINE,
  COUNT(CASE WHEN d.IS_DELETED = 0 AND d.CHECKRESULT > 10 THEN 1 END) AS COUNT_NUCLEUS_NORMAL_DANGER,
  0 AS COUNT_SMALL_RANDOM_NUCLEUS, 0 AS COUNT_SMALL_NORMAL_RANDOM_NUCLEUS, 0 AS COUNT_SMALL_RANDOM_NUCLEUS_UNTODO,
  0 AS COUNT_SMALL_RANDOM_NUCLEUS_ANGLING, 0 AS COUNT_SMALL_RANDOM_NUCLEUS_TODO, 0 AS COUNT_SMALL_RANDOM_NUCLEUS_FINE,
  0 AS COUNT_SMALL_RANDOM_NUCLEUS_ILLEGAL,
  COUNT(CASE WHEN d.IS_DELETED = 0 AND d.CHECKRESULT > 0 AND EXISTS (SELECT 1 FROM T_BS_SAFE_CHECK_DETAIL_FILE f WHERE f.SAFE_CHECK_DETAIL_ID = d.ID) THEN 1 END) AS COUNT_NUCLEUS_NORMAL_PHOTO,
  COUNT(CASE WHEN d.IS_DELETED = 0 AND d.CHECKRESULT > 0 AND NOT EXISTS (SELECT 1 FROM T_BS_SAFE_CHECK_DETAIL_FILE f WHERE f.SAFE_CHECK_DETAIL_ID = d.ID) THEN 1 END) AS COUNT_NUCLEUS_NORMAL_NOPHOTO,
  COUNT(CASE WHEN d.IS_DELETED = 0 AND d.CHECKRESULT > 0 THEN 1 END) AS COUNT_NUCLEUS_NORMAL_TODO2
FROM T_BS_SAFE_CHECK c
LEFT JOIN T_BS_SAFE_CHECK_DETAIL d ON d.SAFE_CHECK_ID = c.ID
LEFT JOIN T_FM_DEPARTMENT dep ON dep.ID = c.DEPARTMENTID
LEFT JOIN T_BS_CHECK_TYPE t ON t.ID = c.CHECK_TYPE_ID
LEFT JOIN T_BS_CHECK_TYPE_LEVEL l ON l.ID = c.CHECK_TYPE_LEVEL_ID
LEFT JOIN T_FM_ENUMS en ON en.ID = l.CheckLevel_ENUMS_ID
WHERE c.IS_DELETED = 0
GROUP BY c.ID";

        /// <summary>
        /// 建库（表、固定数据与汇总视图）
        /// </summary>
        public void EnsureSchema()
        {
            // EnsureCreated returns true only when it has just created the database, so the view
            // is added once. On an existing database nothing runs here. The view's GROUP BY c.ID
            // with bare joined columns, and its IFNULL, depend on SQLite.
            if (Database.EnsureCreated())
                Database.ExecuteSqlRaw(SumView);
        }

        /// <summary>
        /// 数据库函数：汇总视图中满足条件的检查数与其中已审核（符合、不符合）的数，"检查数,完成数"
        /// </summary>
        public CallFunctionResult<string> GetCount_COUNTCHECK(LogicFilter filter)
        {
            // rows is still an unexecuted query built from the expression filter.Build returns, so
            // each Count below runs its own SQL COUNT over the view.
            var rows = Set<T_BS_SAFE_CHECK_SUM>().Where(filter.Build<T_BS_SAFE_CHECK_SUM>());
            // STATECHECK >= 30 matches only 不符合 and 符合. For example, five matching checks in
            // states 0, 10, 20, 30 and 40 give "5,2". Success is set to true here, and a failing
            // query throws before the result is built.
            return new CallFunctionResult<string> { Success = true, Result = rows.Count() + "," + rows.Count(e => e.STATECHECK >= STATECHECK.不符合) };
        }

        public int ExecuteSqlCommand(string sql)
        {
            // Sends the text to the database as given and returns the row count that ExecuteSqlRaw
            // reports.
            return Database.ExecuteSqlRaw(sql);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options already configured by whoever built the context take precedence; conn is
            // used only otherwise.
            if (!optionsBuilder.IsConfigured)
                optionsBuilder.UseSqlite(conn);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // IsDefined with inherit set to false checks [NotMapped] only on the class itself, not
            // on its bases. Any new concrete EntityBase class therefore gets a table the next time
            // a database is created.
            var entityTypes = typeof(MigrationContext).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(EntityBase).IsAssignableFrom(t) && !t.IsDefined(typeof(NotMappedAttribute), false));
            // Each table takes the class name, so T_HM_RISK_AREA maps to table T_HM_RISK_AREA.
            foreach (var type in entityTypes)
                modelBuilder.Entity(type).ToTable(type.Name);
            // Removes this class from the model whether or not the scan added it, together with
            // any navigations that point to it.
            modelBuilder.Ignore<T_BS_RISK_SUBMIT_CONTENT_DETAIL>();
            // Keyless and mapped to a view, so EF reads it but neither creates nor tracks it.
            // Because EnsureCreated skips it, EnsureSchema creates the view with raw SQL.
            modelBuilder.Entity<T_BS_SAFE_CHECK_SUM>().HasNoKey().ToView(nameof(T_BS_SAFE_CHECK_SUM));
            // 程序按固定ID读取的检查问题：5555…“无”（不应设置检查项）与 7777…“其他”
            modelBuilder.Entity<T_BS_CHECK_QUESTION>().HasData(
                new T_BS_CHECK_QUESTION { ID = new Guid("55555555-5555-5555-5555-555555555555"), DESCREPTION = "无" },
                new T_BS_CHECK_QUESTION { ID = new Guid("77777777-7777-7777-7777-777777777777"), DESCREPTION = "其他" });
        }
    }
}

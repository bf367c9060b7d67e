/*
 * Records a system log row of type 1 for a user through its own MigrationContext, opened on the
 * repository's connection string. The row is saved at once and neither joins nor waits for the
 * repository's queued changes.
 */
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;

namespace NORNEZA.BaseData.Services.Sys
{
    /// <summary>
    /// 系统日志：写在独立的数据库上下文中，立即保存
    /// </summary>
    public class PFSysLogService : IPFSysLogService
    {
        private readonly BaseSqlRepository repository;

        public PFSysLogService(BaseSqlRepository repository)
        {
            this.repository = repository;
        }

        public void AddAddLog(Guid userId, string formCode, string data, string title, string remark)
        {
            // The context is disposed when the method ends; if SaveChanges fails, the exception
            // reaches the caller and the repository's change tracker is left untouched.
            using var context = new MigrationContext(repository.Context.Database.GetConnectionString());
            context.Add(new T_PF_SYS_LOG
            {
                ID = Guid.NewGuid(),
                LOG_TYPE = 1,
                USER_ID = userId,
                LOG_TIME = DateTime.Now,
                LOG_TITLE = title,
                LOG_DATA = "ID:" + data,
                CREATE_TIME = DateTime.Now,
                CREATER_ID = userId,
            });
            context.SaveChanges();
        }
    }
}

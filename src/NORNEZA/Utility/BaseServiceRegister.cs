/*
 * Registers the database context and the repository with Autofac, both per lifetime scope, so
 * every resolve within one scope shares one instance of each.
 */
using Autofac;
using Microsoft.Extensions.Configuration;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 通用服务注册：数据库上下文（设置 ConnectionStrings:Default）与工作单元，每个请求一份
    /// </summary>
    public static class BaseServiceRegister
    {
        public static void RegisterComponents(ContainerBuilder builder)
        {
            // The lambda runs once per scope and reads IConfiguration at that moment. Autofac
            // disposes the context when its scope ends.
            builder.Register(c => new MigrationContext(c.Resolve<IConfiguration>().GetConnectionString("Default"))).AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<BaseSqlRepository>().AsSelf().InstancePerLifetimeScope();
        }
    }
}

/*
 * Builds and runs the web host. Autofac is the DI container, filled by RegisterComponents.
 * Controllers use Newtonsoft JSON. After the build, the database schema is ensured before the
 * middleware and controllers are added.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NORNEZA.BS.WebApi.App_Start;
using NORNEZA.Migrations;
using NORNEZA.Stubs;

namespace NORNEZA.BS.WebApi
{
    /// <summary>
    /// 程序入口
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
            builder.Host.ConfigureContainer<ContainerBuilder>(container => container.RegisterComponents());
            builder.Services.AddControllers().AddNewtonsoftJson(options =>
            {
                // DefaultContractResolver keeps property names as declared, such as NOTICE_TITLE,
                // instead of camelCase.
                options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                // Navigation loops, such as user to signature file and back to user, are skipped
                // instead of failing serialization.
                options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            });

            var app = builder.Build();
            // Runs once at startup in its own scope, so the MigrationContext is disposed after
            // EnsureSchema.
            using (var scope = app.Services.CreateScope())
                scope.ServiceProvider.GetRequiredService<MigrationContext>().EnsureSchema();
            app.UseMiddleware<SignInStandIn>();
            app.MapControllers();
            app.Run();
        }
    }
}

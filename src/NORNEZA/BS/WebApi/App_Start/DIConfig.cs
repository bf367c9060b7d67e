/*
 * Registers application services with an Autofac ContainerBuilder, binding each concrete service
 * class to the domain interface that consumers ask for. The public RegisterComponents extension
 * runs the shared registrations from BaseServiceRegister first, then the business services, then
 * the base-data services. When Autofac has more than one registration for an interface, the last
 * one becomes the default, so this order decides which implementation wins. Every registration
 * here uses InstancePerLifetimeScope, so one instance is shared within a lifetime scope and
 * disposed when that scope ends.
 */
using NORNEZA.BaseData.Services.DomainServices;
using NORNEZA.BaseData.Services.Services.BS;
using NORNEZA.BaseData.Services.Services.EX;
using NORNEZA.BaseData.Services.Services.FM;
using NORNEZA.BaseData.Services.Services.Platform;
using NORNEZA.BaseData.Services.Sys;
using NORNEZA.Utility;
using Autofac;

namespace NORNEZA.BS.WebApi.App_Start
{
    /// <summary>
    /// 服务注册
    /// </summary>
    public static class DIConfig
    {
        /// <summary>
        /// 服务注册
        /// </summary>
        /// <param name="builder"></param>
        public static void RegisterComponents(this ContainerBuilder builder)
        {
            //通用服务注册
            BaseServiceRegister.RegisterComponents(builder);
            //注册业务服务
            RegisterMesService(builder);
            //注册基础数据服务
            RegisterBaseService(builder);
        }

        #region 注册基础数据服务
        /// <summary>
        /// 注册基础数据服务
        /// </summary>
        /// <param name="builder"></param>
        static void RegisterBaseService(this ContainerBuilder builder)
        {
            // Each line binds one class to one interface. Because only As<> is used, the concrete
            // class is resolvable through that interface alone, not by its own type. A new service
            // needs a line of this form here before its interface can be injected.
            builder.RegisterType<PFCodeRuleSerialService>().As<NORNEZA.BaseData.Domain.IServices.IPFCodeRuleSerialService>().InstancePerLifetimeScope();
            builder.RegisterType<PFApproveCallBackMTService>().As<NORNEZA.BaseData.Domain.IServices.IPFApproveCallBackMTService>().InstancePerLifetimeScope();
            builder.RegisterType<PFApproveCallBackSEService>().As<NORNEZA.BaseData.Domain.IServices.IPFApproveCallBackSEService>().InstancePerLifetimeScope();
            builder.RegisterType<PFApproveCallBackService>().As<NORNEZA.BaseData.Domain.IServices.IPFApproveCallBackService>().InstancePerLifetimeScope();
            builder.RegisterType<PFCodeRuleService>().As<NORNEZA.BaseData.Domain.IServices.IPFCodeRuleService>().InstancePerLifetimeScope();
            builder.RegisterType<PFFormService>().As<NORNEZA.BaseData.Domain.IServices.IPFFormService>().InstancePerLifetimeScope();
            builder.RegisterType<PFLabelService>().As<NORNEZA.BaseData.Domain.IServices.IPFLabelService>().InstancePerLifetimeScope();
            builder.RegisterType<PFMenuService>().As<NORNEZA.BaseData.Domain.IServices.IPFMenuService>().InstancePerLifetimeScope();
            builder.RegisterType<PFAppMenuService>().As<NORNEZA.BaseData.Domain.IServices.IPFAppMenuService>().InstancePerLifetimeScope();
            builder.RegisterType<FMOrganizationService>().As<NORNEZA.BaseData.Domain.IServices.IFMOrganizationService>().InstancePerLifetimeScope();
            // This interface comes from the EX namespace rather than the root IServices namespace,
            // so the fully qualified name must match that location.
            builder.RegisterType<EntityOperateService>().As<NORNEZA.BaseData.Domain.IServices.EX.IEntityOperateService>().InstancePerLifetimeScope();
            // IMesLog is not namespace-qualified, so it resolves through one of the using
            // directives at the top. Removing or changing those imports would break this line.
            builder.RegisterType<MesLogService>().As<IMesLog>().InstancePerLifetimeScope();
            // This interface lives in the Platform namespace, unlike most base-data interfaces
            // above it.
            builder.RegisterType<PFLastVersionService>().As<NORNEZA.BaseData.Domain.IServices.Platform.IPFLastVersionService>().InstancePerLifetimeScope();
        }

        #endregion

        #region 注册业务服务
        /// <summary>
        /// 注册业务服务
        /// </summary>
        /// <param name="builder"></param>
        static void RegisterMesService(this ContainerBuilder builder)
        {
            // Business-service interfaces here come mostly from the FM namespace. A
            // lifetime-scoped service should not be injected into a single-instance component, or
            // that component would hold on to one scope's instance.
            builder.RegisterType<PFSysLogService>().As<NORNEZA.BaseData.Domain.IServices.FM.IPFSysLogService>().InstancePerLifetimeScope();
            builder.RegisterType<FMUserService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMUserService>().InstancePerLifetimeScope();
            builder.RegisterType<FMRoleService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMRoleService>().InstancePerLifetimeScope();
            // The class name differs from the interface name. When tracing IFMNotificationService,
            // look for NotificationService, not a class named after the interface.
            builder.RegisterType<NotificationService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMNotificationService>().InstancePerLifetimeScope();
            builder.RegisterType<FMImportService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMImportService>().InstancePerLifetimeScope();
            builder.RegisterType<PFFlowService>().As<NORNEZA.BaseData.Domain.IServices.FM.IPFFlowService>().InstancePerLifetimeScope();
            builder.RegisterType<FMFlowPermitService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMFlowPermitService>().InstancePerLifetimeScope();
            builder.RegisterType<FMDepartmentService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMDepartmentService>().InstancePerLifetimeScope();
            builder.RegisterType<FMAutoPrintRecordService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMAutoPrintRecordService>().InstancePerLifetimeScope();
            builder.RegisterType<ExtConnConfigService>().As<NORNEZA.BaseData.Domain.IServices.FM.IExtConnConfigService>().InstancePerLifetimeScope();
            builder.RegisterType<FMNotificationTaskService>().As<NORNEZA.BaseData.Domain.IServices.FM.IFMNotificationTaskService>().InstancePerLifetimeScope();
            // AsSelf keeps the concrete class resolvable alongside the interface. Since this is
            // one registration, both lookups within the same scope return the same instance.
            builder.RegisterType<BSSafeCheckService>().AsSelf().As<NORNEZA.BaseData.Domain.IServices.BS.IBSSafeCheckService>().InstancePerLifetimeScope();
            // The interface sits in the root IServices namespace even though it is registered with
            // the business services.
            builder.RegisterType<BSOperateLogService>().As<NORNEZA.BaseData.Domain.IServices.IBSOperateLogService>().InstancePerLifetimeScope();
        }
        #endregion
    }
}

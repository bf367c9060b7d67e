/*
 * Builds the list of result options for a safety supervision check and returns it through a POST
 * endpoint in paged form. The constructor stores the injected services in private properties, but
 * GetCheckResult uses none of them. It reads only the request's filter rules and CHECKRESULTEnum.
 * It then hands the three entries to SafeGetPagedData by filling the result object passed to its
 * callback.
 */
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全监督检查
    /// </summary>
    [Route("api/BS/BSSafeCheck")]
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 许可审批流程
        /// </summary>
        
        private IFMFlowPermitService MFlowPermitService { get; set; }
        /// <summary>
        /// 信息表服务
        /// </summary>
        
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        /// <summary>
        /// 编号规则
        /// </summary>
        
        private IPFCodeRuleService CodeRuleService { get; set; }
        /// <summary>
        /// 回调
        /// </summary>
        
        private IPFApproveCallBackService ApproveCallBackService { get; set; }
        /// <summary>
        /// 部门
        /// </summary>
        
        private IFMDepartmentService DepartmentService { get; set; }
        
        private IPFSysLogService SysLogService { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        private IFMUserService UserService { get; set; }

        private IBSOperateLogService OperateLogService { get; set; }


        /// <summary>
        /// 监督检查记录
        /// </summary>
        public BSSafeCheckController(IFMNotificationTaskService notificationTaskService,
                                        IFMFlowPermitService mFlowPermitService,
                                        IPFCodeRuleService codeRuleService,
                                        IPFApproveCallBackService approveCallBackService,
                                        IFMDepartmentService departmentService,
                                        IPFSysLogService sysLogService,
                                        IFMUserService userService,
                                        IBSOperateLogService operateLogService
            )
        {
            // Each constructor argument is kept in the matching private property for use by the
            // controller's actions.
            NotificationTaskService = notificationTaskService;
            MFlowPermitService = mFlowPermitService;

            this.CodeRuleService = codeRuleService;
            ApproveCallBackService = approveCallBackService;
            DepartmentService = departmentService;
            SysLogService = sysLogService;

            UserService = userService;
            OperateLogService = operateLogService;
        }

        /// <summary>
        /// Combined with the class route, this is reached as POST
        /// api/BS/BSSafeCheck/GetCheckResult.
        /// </summary>
        [HttpPost("GetCheckResult")]
        public PagedActionResult<ResultDESCREPTION> GetCheckResult([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<ResultDESCREPTION>(result =>
            {
                var listRule = pageFilter.FilterGroup.Rules.ToList();
                // If no rule carries the DESCREPTION field, this stays empty, so the problem entry
                // is returned with an empty NAME.
                string desc = "";//DESCREPTION


                // Rules for other fields are ignored. If several rules name DESCREPTION, the last
                // one wins.
                foreach (var item in listRule)
                {
                    switch (item.Field)
                    {
                        case "DESCREPTION":
                            desc = item.Value.ToString();
                            break;
                    }
                }



                List<ResultDESCREPTION> enumValues = new List<ResultDESCREPTION>();


                // The entries are added in a fixed order: no problem found, problem, other. Each
                // CODE is the enum member's integer value.
                enumValues.Add(new ResultDESCREPTION()
                {
                    NAME = CHECKRESULTEnum.未发现问题.GetDescription().ToString(),
                    CODE = (int)CHECKRESULTEnum.未发现问题
                });

                // Unlike the other two entries, this NAME comes from the caller's filter value
                // rather than the enum description.
                enumValues.Add(new ResultDESCREPTION()
                {
                    NAME = desc,
                    CODE =(int)CHECKRESULTEnum.问题
                });

                enumValues.Add(new ResultDESCREPTION()
                {
                    NAME = CHECKRESULTEnum.其他.GetDescription().ToString(),
                    CODE = (int)CHECKRESULTEnum.其他
                });

                // The count is fixed at 3 to match the three entries above. The filter's paging
                // settings are not applied here.
                result.TotalCount = 3;
                result.Data = enumValues;
            });
        }
    }
}

/*
 * Serves risk-submit-content records through two read endpoints that fill in the creator's display
 * name. GetDevlp loads one record and, if it has a creator ID, reads that user's NAME into
 * CREATE_NAME. OrderPagedDevlp pages through records whose linked submission is not of the
 * manual-report type. It then collects the distinct creator IDs, loads those users in one query
 * and sets each row's CREATE_NAME from them. The constructor stores four injected services in
 * private properties.
 */
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Domain.IServices;

using NORNEZA.Infrastructure.Core;

using NORNEZA.MS.Domain.Entities.BS;

using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 整改单
    /// </summary>
    [Route("api/BS/BSRiskSubmitContent")]
    public class BSRiskSubmitContentController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT>
    {
        private IFMFlowPermitService MFlowPermitService { get; set; }  //流程权限控制
        private IFMNotificationTaskService NotificationTaskService { get; set; }  //通知与任务服务

        private IPFCodeRuleService CodeRuleService { get; set; }//编码规则服务
        private IPFApproveCallBackService ApproveCallBackService { get; set; }  //审批流回调服务

        public BSRiskSubmitContentController(IFMNotificationTaskService notificationTaskService, IFMFlowPermitService mFlowPermitService, IPFCodeRuleService codeRuleService, IPFApproveCallBackService approveCallBackService)
        {
            NotificationTaskService = notificationTaskService;
            MFlowPermitService = mFlowPermitService;
            CodeRuleService = codeRuleService;
            ApproveCallBackService = approveCallBackService;
        }

        /// <summary>
        /// 获取开发相关（查询开发相关的时候才使用，不用于查询业务表格）
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns>单体实体项</returns>
        [HttpPost]
        [Route("GetDevlp")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT> GetDevlp([FromBody] KeywordFilter filter)
        {
            // SafeExecute runs the lookup and wraps the returned model in the JSON result.
            return SafeExecute(() =>
            {
                //获取主实体
                var model = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(null, filter, null);

                // If the record has no creator, CREATE_NAME is left as it was loaded.
                if (model.CREATER_ID.HasValue)
                {
                    model.CREATE_NAME = GetEntity<T_FM_USER>(model.CREATER_ID.Value).NAME;
                }

                return model;
            });
        }

        /// <summary>
        /// 查询排序分页
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedDevlp")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT> OrderPagedDevlp([FromBody] KeywordPageFilter pageFilter)
        {
            // SafeGetPagedData hands this callback a result object, and the callback fills its
            // Data and TotalCount at the end.
            return SafeGetPagedData(result =>
            {
                //分页查询
                var resultFirst = GetOrderPageEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.Nav_Submit.SUBMIT_TYPE != (int)MS.Domain.Enums.SUBMIT_TYPE.手动上报, pageFilter, null);
                //分页查询
                if (resultFirst.TotalCount > 0)
                {
                    // Creator IDs are collapsed to distinct values so users are fetched in one
                    // query; for example, ten rows written by three creators give one lookup over
                    // three IDs.
                    var listUserID = resultFirst.Data.Where(e => e.CREATER_ID.HasValue).Select(e => e.CREATER_ID.Value).Distinct();
                    var listUser = GetEntities<T_FM_USER>(e => listUserID.Contains(e.ID), null, null);
                    foreach (var item in resultFirst.Data)
                    {
                        // A row with no creator gets an empty name. A creator ID missing from the
                        // loaded users gives null through the ?. operator.
                        if (item.CREATER_ID.HasValue)
                            item.CREATE_NAME = listUser.FirstOrDefault(e => e.ID == item.CREATER_ID.Value)?.NAME;
                        else item.CREATE_NAME = "";
                    }
                }
                // The page data and count are copied over even when the count is zero.
                result.Data = resultFirst.Data;
                result.TotalCount = resultFirst.TotalCount;
            });
        }
    }
}

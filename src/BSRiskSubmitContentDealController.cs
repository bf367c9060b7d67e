/*
 * Returns one rectification-deal record with the signature files of each person on it attached.
 * GetAll first removes the signature navigation from the requested include paths. It loads the
 * record and gathers the deal user, the check user and each approval-detail user. All their
 * signature files, with image and file, are loaded in one query and split per user onto the
 * matching navigation user. Last, it attaches the delay-apply detail linked to the same risk
 * submit content ID.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Domain.IServices;

using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

using Microsoft.AspNetCore.Mvc;
using System;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using Autofac.Core;
using Newtonsoft.Json;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 整改单处理
    /// </summary>
    [Route("api/BS/BSRiskSubmitContentDeal")]
    public class BSRiskSubmitContentDealController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_DEAL>
    {
        private IFMFlowPermitService MFlowPermitService { get; set; }  //流程权限控制
        private IFMNotificationTaskService NotificationTaskService { get; set; }  //通知与任务服务

        private IPFCodeRuleService CodeRuleService { get; set; }//编码规则服务

        private IPFSysLogService SysLogService { get; set; }  //日志服务

        public BSRiskSubmitContentDealController(IFMNotificationTaskService notificationTaskService
           , IFMFlowPermitService mFlowPermitService, IPFCodeRuleService codeRuleService
            , IPFSysLogService sysLogService
            )
        {
            NotificationTaskService = notificationTaskService;
            MFlowPermitService = mFlowPermitService;
            CodeRuleService = codeRuleService;
            SysLogService = sysLogService;
        }

        /// <summary>
        /// 获取明细
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns>单体实体项</returns>
        [HttpPost]
        [Route("GetAll")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL> GetAll([FromBody] KeywordFilter filter)
        {
            // Failures, including the not-found exception below, are handled by SafeExecute.
            return SafeExecute(() =>
            {
                //过滤掉NavSign相关，特殊对待
                var listInclude = new List<string>();
                // Any include path containing ".Nav_UserSignFiles" is cut to the part before it,
                // e.g. "Nav_UserDeal.Nav_UserSignFiles.Nav_ImgFile" becomes "Nav_UserDeal". Other
                // paths pass through unchanged, and signatures are attached by hand further down.
                foreach (var item in filter.Include)
                {
                    if (item.Contains(".Nav_UserSignFiles"))
                    {
                        listInclude.Add(item.Split(".Nav_UserSignFiles")[0]);
                    }
                    else
                    {
                        listInclude.Add(item);
                    }
                }
                filter.Include = listInclude;

                //获取主实体
                var modelSubConDel = GetEntity<T_BS_RISK_SUBMIT_CONTENT_DEAL>(null, filter);
                // A filter that matches no record ends the request with this message.
                if (modelSubConDel == null)
                {
                    throw new Exception("获取整改单信息失败！");
                }

                //获取人员列表
                List<Guid> listUserID = new List<Guid>();
                // The same user can appear more than once here, for example as both dealer and
                // checker; duplicates are removed before the query.
                if (modelSubConDel.DEAL_USER_ID.HasValue) listUserID.Add(modelSubConDel.DEAL_USER_ID.Value);
                if (modelSubConDel.CHECK_USER_ID.HasValue) listUserID.Add(modelSubConDel.CHECK_USER_ID.Value);
                if (modelSubConDel.Nav_ApproveCheckAudit != null && modelSubConDel.Nav_ApproveCheckAudit.Nav_ApproveDetails != null
                    && modelSubConDel.Nav_ApproveCheckAudit.Nav_ApproveDetails.Any())
                {
                    foreach (var item in modelSubConDel.Nav_ApproveCheckAudit.Nav_ApproveDetails)
                    {
                        if (item.APPROVE_USER_ID.HasValue) listUserID.Add(item.APPROVE_USER_ID.Value);
                    }
                }

                //将签名装回
                IEnumerable<T_FM_USER_SIGN_FILE> lstUserSignFile;
                // With no user IDs, no signature query runs and the user navigations keep whatever
                // was loaded.
                if (listUserID.Count > 0)
                {
                    listUserID = listUserID.Distinct().ToList();
                    // A single query loads signature files for all gathered users, including the
                    // image file and its file record through the nameof-built include path.
                    lstUserSignFile = GetEntities<T_FM_USER_SIGN_FILE>(e => listUserID.Contains(e.USER_ID), null, new[] { $"{nameof(T_FM_USER_SIGN_FILE.Nav_ImgFile)}.{nameof(T_FM_USER_SIGN_FILE.Nav_ImgFile.Nav_File)}" });

                    // Each user's signatures are filtered in memory from the batch. This assumes
                    // Nav_UserDeal and Nav_UserCheck were loaded through the includes kept above.
                    if (modelSubConDel.DEAL_USER_ID.HasValue) modelSubConDel.Nav_UserDeal.Nav_UserSignFiles = lstUserSignFile.Where(e => e.USER_ID == modelSubConDel.DEAL_USER_ID.Value).ToList();
                    if (modelSubConDel.CHECK_USER_ID.HasValue) modelSubConDel.Nav_UserCheck.Nav_UserSignFiles = lstUserSignFile.Where(e => e.USER_ID == modelSubConDel.CHECK_USER_ID.Value).ToList();

                    if (modelSubConDel.Nav_ApproveCheckAudit != null && modelSubConDel.Nav_ApproveCheckAudit.Nav_ApproveDetails != null
                      && modelSubConDel.Nav_ApproveCheckAudit.Nav_ApproveDetails.Any())
                    {
                        foreach (var item in modelSubConDel.Nav_ApproveCheckAudit.Nav_ApproveDetails)
                        {
                            // Each approval-detail user receives only the signature files whose
                            // USER_ID matches that detail's approver.
                            if (item.APPROVE_USER_ID.HasValue) item.Nav_ApproveUser.Nav_UserSignFiles = lstUserSignFile.Where(e => e.USER_ID == item.APPROVE_USER_ID).ToList();
                        }
                    }
                }

                // The delay-apply detail is read by a separate query on the same content ID; if
                // the record has no content ID, Nav_ApplyDetail stays as loaded.
                if (modelSubConDel.RISK_SUBMIT_CONTENT_ID.HasValue)
                {
                    modelSubConDel.Nav_ApplyDetail = GetEntity<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => e.RISK_SUBMIT_CONTENT_ID == modelSubConDel.RISK_SUBMIT_CONTENT_ID.Value);
                }

                return modelSubConDel;
            });
        }
    }
}

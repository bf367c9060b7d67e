/*
 * Handles two parts of a safety-check record's workflow: a checker sending a registration task
 * back, and two rejection callbacks for approval flows. Save takes a notification task ID, checks
 * the caller, today's log and the check's month, then turns that task into an untreated BS057
 * task. The two NonAction methods load approval data through ApproveCallBackService.GetApproject,
 * reset the check's status and build rejection tasks prefixed with "(驳回)". Each method writes all
 * its changes in a single UnifiedCommit. Both rejection methods throw instead of returning false
 * when the approval data cannot be loaded.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Services;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore.Query.Internal;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        #region 保存安全检查信息

        /// <summary>
        /// 保存安全自查信息 
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        [HttpPost]
        public int Save(KeywordFilter filter)
        {
            // Every refusal path returns 0 and success returns 1, so the caller cannot tell which
            // check failed.
            var LoginID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
            if (!LoginID.HasValue)
                return 0;
            // The keyword must be a task ID; a non-empty value that is not a GUID makes the Guid
            // constructor throw a FormatException instead of returning 0.
            if (string.IsNullOrEmpty(filter.Keyword))
                return 0;
            var task = GetEntity<T_FM_NOTIFICATION_TASK>(new Guid(filter.Keyword));
            // Only the owner of a task still on form BS034_VIEW may return it. After success the
            // form code becomes BS057, so a second call with the same task falls through to the
            // final return 0.
            if (task != null && task.SOURCE_FORMCODE == "BS034_VIEW" && LoginID == task.USER_ID)
            {
                string Log_data = "SAFE_CHECK_ID:" + task.SOURCE_DATA_ID + " TaskID:" + task.ID;
                // Looks for a log of type 1 written today by the same user for this check and
                // task; if one is found, the request is treated as a repeat and refused.
                var modelResult = GetEntity<T_PF_SYS_LOG>(e => e.LOG_TYPE == 1 && e.USER_ID == LoginID && e.LOG_DATA == "ID:" + Log_data && e.CREATE_TIME.Value.Date == DateTime.Now.Date);
                if (modelResult != null)//防止重复点击
                    return 0;

                // Details are loaded with their users and questions because the loop below reads
                // both collections.
                var model = GetEntity<T_BS_SAFE_CHECK>(task.SOURCE_DATA_ID.Value, new[] {
                    nameof(T_BS_SAFE_CHECK.Nav_ListSafeCheckDetail) + "." + nameof(T_BS_SAFE_CHECK_DETAIL.Nav_ListCheckDetailUser),
                    nameof(T_BS_SAFE_CHECK.Nav_ListSafeCheckDetail) + "." + nameof(T_BS_SAFE_CHECK_DETAIL.Nav_ListCheckDetailQuestion)
                });

                // Both dates are reduced to the first of their month before comparing. A check
                // time on any day of the current month passes, while one from another month
                // returns 0, even if it is only a day earlier across a month boundary.
                if (!model.CHECKTIME.HasValue)
                    return 0;
                else if (model.CHECKTIME.Value.ToString("yyyy-MM-01") != DateTime.Now.ToString("yyyy-MM-01"))
                    return 0;

                T_BS_SAFE_CHECK_DETAIL_USER? CheckUser = null!;
                // If the login user is main checker on any detail that already has questions other
                // than the fixed "无" (no problem) answer, the whole request is refused. Details where
                // the user is not main checker are skipped, and so are their questions.
                foreach (var item in model.Nav_ListSafeCheckDetail)
                {
                    CheckUser = item.Nav_ListCheckDetailUser.FirstOrDefault(e => e.ISMAINCHECK && e.USER_ID == LoginID);
                    if (CheckUser == null)
                        continue;
                    else
                    {
                        //如果有问题数据需要整改
                        if (item.Nav_ListCheckDetailQuestion != null && item.Nav_ListCheckDetailQuestion.Any(e => e.SAFE_CHECK_QUESTION_ID != new Guid("55555555-5555-5555-5555-555555555555")))
                        {
                            return 0;
                        }
                    }
                }

                // The log records this check and task under form BS057 and is written before the
                // task is changed.
                SysLogService.AddAddLog(LoginID.Value, "BS057", "SAFE_CHECK_ID:" + task.SOURCE_DATA_ID +
                    " TaskID:" + task.ID, "自查返回记录：BS057", "");

                // Resetting the status and switching the form code turns the same task into the
                // pending BS057 item instead of creating a new one.
                task.NOTICE_STATUS = (int)FMNoticeStatusEnum.Untreated;
                task.SOURCE_FORMCODE = "BS057";
                UnifiedCommit(() =>
                {
                    if (task != null)
                        UpdateEntityNoCommit(task);
                });
                return 1;

            }
            return 0;
        }
        #endregion

        #region 驳回流程 - 检查状态是检查计划登记的流程


        /// <summary>
        ///  重写驳回方法-检查计划登记使用
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [NonAction]
        public bool BackApproveOverRideQJHCJH(T_PF_APPROVE entity)
        {

            T_PF_APPROVE? modelApp = null;
            List<T_PF_APPROVE_DETAIL> listAppDetail = null;
            T_FM_NOTIFICATION_TASK? taskFinish = null;
            string msg = string.Empty;

            // GetApproject fills the approval, its details, the task to finish and a message
            // through ref parameters; the message is not read here.
            bool rt = ApproveCallBackService.GetApproject(entity, ref modelApp, ref listAppDetail, ref taskFinish, ref msg);

            // A failed lookup throws, so the approval flow sees an exception instead of a false
            // return.
            if (!rt)
            {
                throw new Exception("驳回失败！");
            }
            if (modelApp == null || listAppDetail == null)
            {
                throw new Exception("获取驳回信息失败！");
            }

            //任务状态
            T_BS_SAFE_CHECK safeCheck = GetEntity<T_BS_SAFE_CHECK>(entity.DATA_ID);
            // The check plan is marked rejected; the check-state field stays as it is, unlike in
            // BackApproveOverRideQJH.
            safeCheck.STATUSPLAN = (int)BSStatusPlanEnum.驳回;

            //生成一条退回任务
            T_FM_NOTIFICATION_TASK taskBack = GetEntity<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == safeCheck.ID
                                  && e.NOTICE_STATUS != (int)FMNoticeStatusEnum.Untreated
                                  && e.USER_ID == safeCheck.USERID_DOPLAN
                                  && e.SOURCE_FORMCODE == "BS032_SHOWPRINT");

            if (taskBack == null)
            {
                string name = string.Empty;
                // If no planner is set, the task goes to the creator of the check.
                Guid userId = safeCheck.USERID_DOPLAN.HasValue ? safeCheck.USERID_DOPLAN.Value : safeCheck.CREATER_ID!.Value;
                T_FM_USER user = GetEntity<T_FM_USER>(userId);
                name = user.NAME;
                // Example: a check named "Q" gives the title "(驳回)Q", starting now, due one day
                // later, on form BS032.
                taskBack = NotificationTaskService.InsertUserNoticeTaskModel("(驳回)" + safeCheck.NAME, safeCheck.ID,
                    safeCheck.ORG_ID, userId, name, DateTime.Now, DateTime.Now.AddDays(1), 0,
                    "BS032");
            }
            else
            {
                // The new task copies the found task's title, user name and end date; the prefix
                // is added after creation, so "A" becomes "(驳回)A".
                taskBack = NotificationTaskService.InsertUserNoticeTaskModel(taskBack.NOTICE_TITLE, safeCheck!.ID,
                    safeCheck.ORG_ID, safeCheck.USERID_DOPLAN!.Value, taskBack.USER_NAME, DateTime.Now, taskBack.TASK_ENDDT, 0,
                    "BS032");
                taskBack.NOTICE_TITLE = "(驳回)" + taskBack.NOTICE_TITLE;
            }
            safeCheck.Nav_Approve = null;
            // The check, the approval, its details, the finished task and the rejection task all
            // go through one UnifiedCommit, so they are written together.
            UnifiedCommit(() =>
            {
                if (safeCheck != null)
                    UpdateEntityNoCommit(safeCheck);
                if (modelApp != null)
                    UpdateEntityNoCommit(modelApp);
                if (listAppDetail != null && listAppDetail.Count > 0)
                    BantchUpdateEntityNoCommit(listAppDetail);
                if (taskFinish != null)
                    UpdateEntityNoCommit(taskFinish);
                if (taskBack != null)
                {
                    UpdateEntityNoCommit(taskBack);
                }
            });
            return true;
        }

        #endregion

        #region 驳回流程-检查状态是检查登记的流程

        /// <summary>
        /// 重写驳回方法-检查登记使用
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [NonAction]
        public bool BackApproveOverRideQJH(T_PF_APPROVE entity)
        {

            T_PF_APPROVE? modelApp = null;
            List<T_PF_APPROVE_DETAIL> listAppDetail = null;
            T_FM_NOTIFICATION_TASK? taskFinish = null;
            string msg = string.Empty;

            bool rt = ApproveCallBackService.GetApproject(entity, ref modelApp, ref listAppDetail, ref taskFinish, ref msg);

            if (!rt)
            {
                throw new Exception("驳回失败！");
            }
            if (modelApp == null || listAppDetail == null)
            {
                throw new Exception("获取驳回信息失败！");
            }

            //任务状态
            T_BS_SAFE_CHECK safeCheck = GetEntity<T_BS_SAFE_CHECK>(entity.DATA_ID);
            // Rejecting the registration returns the whole check to draft so it can be registered
            // again.
            safeCheck.STATECHECK = STATECHECK.DRAFT;

            //处理检查人员的待检查
            IEnumerable<T_BS_SAFE_CHECK_DETAIL_USER> safeCheckDetailUser = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == entity.DATA_ID && !e.IS_DELETED);
            // Every checker's done flag is cleared; only non-main checkers also lose their
            // agreement with the main checker and their disagreement reason.
            foreach (T_BS_SAFE_CHECK_DETAIL_USER item in safeCheckDetailUser)
            {
                item.ISCHECK = false;
                if (!item.ISMAINCHECK)//不是主要检查人的不可重新检查
                {
                    item.ISSAMEMAINCHECKOK = null;
                    item.CHECKFALSEREASON = null;
                }
            }
            //生成一条退回任务
            List<T_FM_NOTIFICATION_TASK> listBack = new List<T_FM_NOTIFICATION_TASK>();
            // Selects the registration tasks already handled on this check; titles that already
            // carry "(驳回)" are left out so a rejected copy is not copied again.
            var listTaskCheckDJ = GetEntities<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == safeCheck.ID
                                     && e.NOTICE_STATUS != (int)FMNoticeStatusEnum.Untreated
                                     && e.NOTICE_TITLE.EndsWith("-检查登记")
                                     && !e.NOTICE_TITLE.StartsWith("(驳回)")
                                     && e.SOURCE_FORMCODE == "BS034_VIEW");

            if (listTaskCheckDJ != null && listTaskCheckDJ.Any())
            {
                foreach (var itemTaskCheckDJ in listTaskCheckDJ)
                {
                    // Each handled task gets a new BS057 task for the same user with the same
                    // deadline, starting now.
                    listBack.Add(NotificationTaskService.InsertUserNoticeTaskModel(itemTaskCheckDJ.NOTICE_TITLE, safeCheck.ID,
                    safeCheck.ORG_ID, itemTaskCheckDJ.USER_ID, itemTaskCheckDJ.USER_NAME, DateTime.Now, itemTaskCheckDJ.TASK_ENDDT, 0,
                    "BS057"));
                }

                foreach (var itemListBack in listBack)
                {
                    // The prefix is added after creation, so "X-检查登记" becomes "(驳回)X-检查登记".
                    itemListBack.NOTICE_TITLE = "(驳回)" + itemListBack.NOTICE_TITLE;
                }
            }

            safeCheck.Nav_Approve = null;
            // The check, the reset checker rows, the approval data and the new rejection tasks are
            // written in one UnifiedCommit; an empty rejection list is still passed to the batch
            // save.
            UnifiedCommit(() =>
            {
                if (safeCheck != null)
                    UpdateEntityNoCommit(safeCheck);
                if (safeCheckDetailUser != null)
                    BantchUpdateEntityNoCommit(safeCheckDetailUser);
                if (modelApp != null)
                    UpdateEntityNoCommit(modelApp);
                if (listAppDetail != null && listAppDetail.Count > 0)
                    BantchUpdateEntityNoCommit(listAppDetail);
                if (taskFinish != null)
                    UpdateEntityNoCommit(taskFinish);
                if (listBack != null)
                {
                    BantchSaveEntityNoCommit(listBack);
                }
            });
            return true;
        }

        #endregion
    }
}

/*
 * Handles the step where the person responsible for a hazard's rectification names who will
 * actually carry it out, and the later callback in which that implementer confirms it.
 * UpdateActualDeal checks the caller against the stored hazard content and copies the chosen
 * implementer onto it. Depending on the content's state, it either just saves the content or also
 * updates the linked deal record, attaches files, stamps the finish time and issues a to-do.
 * UpdateActualDealRecord picks up the deals under one notice-person record that still wait on the
 * caller, moves them to the acceptance state and issues acceptance to-dos with operation logs.
 * Each path writes its changes inside one UnifiedCommit.
 */
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Utility;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using System.Linq;
using NORNEZA.BaseData.Domain.Enums;
using System;
using System.Collections.Generic;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查模板填报控制器
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 实际整改落实保存
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateActualDeal")]
        public JsonActionResult<bool> UpdateActualDeal([FromBody] T_BS_RISK_SUBMIT_CONTENT entity)
        {
            return SafeExecute(() =>
            {
                var storedContent = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(e => e.ID == entity.ID);
                // A missing row and a caller who is not the stored DEAL_USER_ID are refused with
                // the same message, so nothing below runs unless the responsible person is acting.
                if (storedContent == null || AppContext.CurrentSession.UserID != storedContent.DEAL_USER_ID)
                {
                    throw new Exception("只有整改责任人才可以指定整改落实人！");
                }
                // The stored hazard decides the step and is what gets saved; the request names the
                // implementer, with the to-do, files and reasons.
                storedContent.ACTUAL_DEAL_USER_ID = entity.ACTUAL_DEAL_USER_ID;
                storedContent.TaskID = entity.TaskID;
                storedContent.Nav_UserActualDeal = entity.Nav_UserActualDeal;
                storedContent.Nav_Files = entity.Nav_Files;
                storedContent.Nav_ListRiskQuestionReason = entity.Nav_ListRiskQuestionReason;
                // From here entity is the stored row, so state, CHECK_USER_ID, LastDateUser,
                // ORG_ID and NAME come from the database, not from the request body.
                entity = storedContent;
                // This check runs after the copy, so it compares the requested implementer with
                // the stored acceptor.
                if (entity.ACTUAL_DEAL_USER_ID == entity.CHECK_USER_ID)
                {
                    ThrowError("010001", "整改落实人和验收人不能是同一个人！");
                }
                //去掉原因的导航属性。不然保存时错误
                var ListRiskQuestionReason = entity.Nav_ListRiskQuestionReason;
                // Only the navigation is cleared; the reason rows themselves are batch-saved in
                // whichever state branch runs.
                if (ListRiskQuestionReason != null && ListRiskQuestionReason.Any())
                {
                    foreach (var item in ListRiskQuestionReason)
                    {
                        item.Nav_RiskReason = null;
                    }
                }
                // RiskContentState must hold a value, since .Value on a null nullable throws. In
                // EXAMINE only the content row and its reasons are written; no deal, file, notice
                // or task is touched.
                if (entity.RiskContentState.Value == (int)RiskContentState.EXAMINE)
                {
                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit(entity);
                        if (ListRiskQuestionReason != null && ListRiskQuestionReason.Any()) BantchSaveEntityNoCommit(ListRiskQuestionReason);
                    });
                }
                else if (entity.RiskContentState.Value == (int)RiskContentState.YHQR)
                {
                    T_FM_NOTIFICATION_TASK task = null;
                    // task may stay null; each commit below updates it only when it was found.
                    GetEntityTask(entity.TaskID, ref task, "BS049_SHOWPRINT");
                    if (entity.ACTUAL_DEAL_USER_ID == null) throw new Exception("请填写整改落实人！");
                    // Reasons are required unless the request comes from the 两客一危企业端 client type
                    // in January or February. For example, an enterprise-side request in March
                    // with no reasons is rejected, while the same request in February passes.
                    if ((ListRiskQuestionReason == null || !ListRiskQuestionReason.Any())
                        && (DataHelper.GetRequestType(HttpContext.Request.Headers) != RequestTypeEnum.两客一危企业端 || DateTime.Now.Month > 2))
                    {
                        throw new Exception("请选择隐患原因！");
                    }
                    //修改整改单子信息
                    var deal = GetEntity<T_BS_RISK_SUBMIT_CONTENT_DEAL>(e => e.RISK_SUBMIT_CONTENT_ID == entity.ID);
                    deal.ACTUAL_DEAL_USER_ID = entity.ACTUAL_DEAL_USER_ID;
                    //增加整改附件
                    List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> listDealF = null;
                    // Each sent file becomes a new deal-file row with a fresh ID pointing at the
                    // deal. listDealF stays null when no files are sent, and the commit then skips
                    // it.
                    if (entity.Nav_Files != null && entity.Nav_Files.Any())
                    {
                        listDealF = new List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>();
                        foreach (var item in entity.Nav_Files)
                        {
                            listDealF.Add(new T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE
                            {
                                ID = Guid.NewGuid(),
                                RISK_SUBMIT_CONTENT_DEAL_ID = deal.ID,
                                IMG_FILE_ID = item.IMG_FILE_ID,
                                IS_DELETED = false,
                                ORG_ID = item.ORG_ID,
                                ENTITY_ORG_TPYE = item.ENTITY_ORG_TPYE,
                                FLOW_STATUS = item.FLOW_STATUS,
                                FLOW_SEND_STATUS = item.FLOW_SEND_STATUS
                            });
                        }
                    }
                    entity.SUBMITFINISHTIME = DateTime.Now;
                    // On time means finishing no later than LastDateUser. A submit at 10:00
                    // against an 18:00 deadline the same day sets true. If LastDateUser is null,
                    // the lifted comparison is false, so the flag is false.
                    if (entity.SUBMITFINISHTIME <= entity.LastDateUser) entity.ISSUBMITFINISHINTTIME = true; else entity.ISSUBMITFINISHINTTIME = false; //判断按时完成状态
                    // When someone other than the caller is named, a BS042_ACTUALCHECK to-do goes
                    // to that implementer, keyed by the deal's notice-person ID. That is the same
                    // value UpdateActualDealRecord filters deals by, and the content stays in YHQR
                    // until then.
                    if (entity.ACTUAL_DEAL_USER_ID.Value != AppContext.CurrentSession.UserID!)
                    {
                        //二.给整改落实人发任务
                        var endTime = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.查老板任务, entity.ORG_ID!.Value, DateTime.Now, null, null, null);
                        var notice = NotificationTaskService.InsertUserNoticeTaskModel(entity.NAME!, deal.RISK_SUBMIT_NOTICE_PERSON_ID!.Value, entity.ORG_ID!, entity.ACTUAL_DEAL_USER_ID.Value, entity.Nav_UserActualDeal.NAME,
                            DateTime.Now, endTime, 0, "BS042_ACTUALCHECK");
                        entity.RiskContentState = (int)RiskContentState.YHQR;//修改详情状态
                        UnifiedCommit(() =>
                        {
                            if (listDealF != null && listDealF.Any()) BantchSaveEntityNoCommit(listDealF);
                            UpdateEntityNoCommit(deal);
                            UpdateEntityNoCommit(entity);
                            if (ListRiskQuestionReason != null && ListRiskQuestionReason.Any()) BantchSaveEntityNoCommit(ListRiskQuestionReason);
                            UpdateEntityNoCommit(notice);
                            // Only the listed task columns are written, so its other fields keep
                            // their loaded values.
                            if (task != null) UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID", "SOURCE_FORMCODE" });
                        });
                    }
                    else
                    {
                        Guid LoginID = AppContext.CurrentSession.UserID!.Value;
                        // When the caller names themselves, the confirm step is skipped. The
                        // content goes straight to EXAMINE, and a BS044 to-do for the implementer
                        // is created at once, keyed by the deal ID and due at LastDateUser.
                        entity.RiskContentState = (int)RiskContentState.EXAMINE;//修改详情状态
                                                                                            //二.给整改验收人发任务
                        var notice = NotificationTaskService.InsertUserNoticeTaskModel("隐患整改单：" + entity.NAME.Replace("隐患整改通知：", ""), deal.ID, entity.ORG_ID!, entity.ACTUAL_DEAL_USER_ID.Value,
                                            entity.Nav_UserActualDeal.NAME,
                                            DateTime.Now, entity.LastDateUser.Value, 0, "BS044");
                        UnifiedCommit(() =>
                        {
                            if (listDealF != null && listDealF.Any()) BantchSaveEntityNoCommit(listDealF);
                            UpdateEntityNoCommit(deal);
                            UpdateEntityNoCommit(entity);
                            if (ListRiskQuestionReason != null && ListRiskQuestionReason.Any()) BantchSaveEntityNoCommit(ListRiskQuestionReason);
                            UpdateEntityNoCommit(notice);
                            if (task != null) UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID", "SOURCE_FORMCODE" });
                        });
                    }
                }
                else { throw new Exception("未找到此操作！"); }
                return true;
            });
        }
        /// <summary>
        /// 回调实际整改落实
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateActualDealRecord")]
        public JsonActionResult<bool> UpdateActualDealRecord([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // Keyword carries the notice-person record ID and Parameter1 the to-do ID; both
                // must parse as GUIDs, or the Guid constructor throws.
                Guid LoginID = AppContext.CurrentSession.UserID!.Value;
                Guid DataID = new Guid(filter.Keyword);
                Guid TaskID = new Guid(filter.Parameter1);
                T_FM_NOTIFICATION_TASK task = null;
                // An empty form code is passed here, unlike the BS049_SHOWPRINT code used when
                // saving the implementer.
                GetEntityTask(TaskID, ref task, "");
                int riskContentState = (int)RiskContentState.YHQR;
                // Only deals whose content still waits in YHQR and names the caller as implementer
                // are picked up, so a repeated call finds nothing left to move.
                var listDeal = GetEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL>(e => e.RISK_SUBMIT_NOTICE_PERSON_ID == DataID && e.Nav_SubmitContent.ACTUAL_DEAL_USER_ID == LoginID
                    && e.Nav_SubmitContent.RiskContentState == riskContentState, null, "Nav_SubmitContent");
                List<T_FM_NOTIFICATION_TASK> listTask = new List<T_FM_NOTIFICATION_TASK>();
                List<T_BS_RISK_SUBMIT_CONTENT> listContents = new List<T_BS_RISK_SUBMIT_CONTENT>();
                IEnumerable<T_FM_USER> listUsers = null;
                if (listDeal != null && listDeal.Any())
                {
                    // Implementer names are loaded in one query for the distinct IDs, then looked
                    // up per deal inside the loop.
                    var listUserID = listDeal.Where(e => e.ACTUAL_DEAL_USER_ID.HasValue)
                        .Select(e => e.ACTUAL_DEAL_USER_ID.Value).Distinct();
                    if (listUserID != null && listUserID.Any())
                    {
                        listUsers = GetEntities<T_FM_USER>(e => listUserID.Contains(e.ID));
                    }
                }
                // The incoming to-do's end time is passed into each operation log.
                DateTime? taskEndTime = null;
                if (task != null)
                {
                    taskEndTime = task.TASK_ENDDT;
                }
                List<T_BS_OPERATE_LOG> listLog = new List<T_BS_OPERATE_LOG>();
                // Each matched content moves to EXAMINE and gets one BS044 to-do plus its
                // operation logs, the same result the self-assigned branch of UpdateActualDeal
                // reaches in one step.
                foreach (var itemDeal in listDeal)
                {
                    var entity = itemDeal.Nav_SubmitContent;
                    listContents.Add(entity);
                    entity.RiskContentState = (int)RiskContentState.EXAMINE;
                    //为整改落实人发待办任务
                    listTask.Add(NotificationTaskService.InsertUserNoticeTaskModel("隐患整改单：" + entity.NAME.Replace("隐患整改通知：", ""), itemDeal.ID, entity.ORG_ID!, entity.ACTUAL_DEAL_USER_ID.Value,
                                    listUsers.FirstOrDefault(e => e.ID == entity.ACTUAL_DEAL_USER_ID.Value)?.NAME,
                                    DateTime.Now, itemDeal.Nav_SubmitContent.LastDateUser.Value, 0, "BS044"));//待验收
                                                                                                               //需要记录操作日志 开始整改落实
                    listLog.AddRange(OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.隐患整改落实_确认提交, entity.RISK_SUBMIT_ID.Value, AppContext.CurrentSession.UserID!.Value, null, new List<Guid> { entity.ACTUAL_DEAL_USER_ID!.Value },
                        new List<string> { listUsers.FirstOrDefault(e => e.ID == entity.ACTUAL_DEAL_USER_ID.Value)?.NAME }, entity.ORG_ID!, itemDeal.RISK_SUBMIT_CONTENT_ID,
                                null, false, taskEndTime));
                }
                // Contents, new to-dos and logs are written together with the task's status
                // columns, without SOURCE_FORMCODE here. When no deal matched, only the task
                // update remains.
                UnifiedCommit(() =>
                {
                    if (listContents != null && listContents.Any()) BantchSaveEntityNoCommit(listContents);
                    if (listTask != null && listTask.Any()) BantchSaveEntityNoCommit(listTask);
                    if (listLog != null && listLog.Any()) BantchSaveEntityNoCommit(listLog);
                    if (task != null) UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });
                });
                return true;
            });
        }
        /// <summary>
        /// 记录填报
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("Record"), HttpGet]
        public JsonActionResult<bool> Record(string id)
        {
            // Returns true without reading id or writing anything.
            return SafeExecute(() =>
            {
                return true;
            });
        }
    }
}

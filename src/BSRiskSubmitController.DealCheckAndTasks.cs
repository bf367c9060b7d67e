/*
 * Handles the acceptance step of a hazard rectification record and its notification tasks.
 * CheckDeal validates the posted completion situation and opinion, loads the record with its
 * content, and stamps the current task through GetEntityTask. The content's state then decides who
 * may act. A full completion by the responsible user passes the record to the check user. A full
 * completion by the check user closes it and starts an approval flow. Any other completion sends
 * it back to the actual rectifier. Each path queues its writes inside one UnifiedCommit or inside
 * the approval callback, so nothing is saved until all lookups and checks have passed.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services.Sys;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 隐患整改
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 验证提交是否合理
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("CheckDeal")]
        public JsonActionResult<bool> CheckDeal([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // Parameter2 carries the completion situation; int.Parse throws on null, empty,
                // non-numeric or overflowing text, and the catch replaces that error with a
                // generic message.
                int DEALSITUATION = 0;
                try
                {
                    DEALSITUATION = int.Parse(filter.Parameter2);
                }
                catch (Exception)
                {
                    throw new Exception("传参有误！");
                }
                // Only the three DealSituation values below are accepted; any other integer is
                // rejected before anything is loaded.
                if (DEALSITUATION != (int)MS.Domain.Enums.DealSituation.Not_Completed &&
                    DEALSITUATION != (int)MS.Domain.Enums.DealSituation.Part_Completed &&
                    DEALSITUATION != (int)MS.Domain.Enums.DealSituation.This_Completed)
                    throw new Exception("请选择完成情况【未完成、部分完成、已完成】!");
                // An opinion is required unless the work is fully completed; for example
                // Part_Completed with an empty Parameter3 fails with a message naming that
                // situation's description.
                if (string.IsNullOrEmpty(filter.Parameter3) && DEALSITUATION != (int)MS.Domain.Enums.DealSituation.This_Completed)
                    throw new Exception("请填写【" + ((MS.Domain.Enums.DealSituation)DEALSITUATION).GetDescription() + "】验收意见!");
                // Keyword is the rectification record ID and Parameter1 the task ID; new Guid
                // throws on null or malformed text, so an empty task must be sent as an all-zero
                // Guid string.
                Guid RecordID = new Guid(filter.Keyword);
                Guid TaskId = new Guid(filter.Parameter1);
                // The included navigations supply the names used for the notices below and the
                // submission used by the closing branch.
                var entity = GetEntity<T_BS_RISK_SUBMIT_CONTENT_DEAL>(RecordID, "Nav_SubmitContent.Nav_UserActualDeal", "Nav_SubmitContent.Nav_UserCheck", "Nav_UserCheck", nameof(T_BS_RISK_SUBMIT_CONTENT_DEAL.Nav_Submit));
                entity.DEALSITUATION = DEALSITUATION;
                // This default survives only in the check-user branch; the responsible-user branch
                // overwrites DEALOPINION with Parameter3 even when that is empty.
                if (string.IsNullOrEmpty(entity.DEALOPINION))
                {
                    entity.DEALOPINION = "同意";
                }
                // The task stays null when TaskId is Guid.Empty, which is why every later task
                // update is guarded.
                T_FM_NOTIFICATION_TASK task = null;
                //更新任务状态为已办
                GetEntityTask(TaskId, ref task);

                var content = entity.Nav_SubmitContent;
                var LoginUserId = AppContext.CurrentSession.UserID;
                // The state picks the role: WaittingVerification needs the responsible user
                // (DEAL_USER_ID) and stores DEALOPINION, while WaittingVerify needs the check user
                // and stores CHECKOPINION. Changes made so far are only in memory, so a throw here
                // saves nothing.
                if (content.RiskContentState == (int)(MS.Domain.Enums.RiskContentState.WaittingVerification))
                {
                    entity.DEALOPINION = filter.Parameter3;
                    if (content.DEAL_USER_ID != LoginUserId)
                        throw new Exception("只有整改责任人才能验收！");
                }
                else if (content.RiskContentState == (int)(MS.Domain.Enums.RiskContentState.WaittingVerify))
                {
                    entity.CHECKOPINION = filter.Parameter3;
                    if (content.CHECK_USER_ID != LoginUserId)
                        throw new Exception("只有验收人才能验收！");
                }
                else
                    throw new Exception("整改记录状态为【" + ((MS.Domain.Enums.RiskContentState)content.RiskContentState.Value).GetDescription() + "】操作失败！");
                // The task's end date is kept to pass to the operate log as the previous deadline.
                DateTime? oldLASTDATEUSER = null;
                if (task != null)
                    oldLASTDATEUSER = task.TASK_ENDDT;
                //处理隐患整改单
                if (entity.DEALSITUATION == (int)MS.Domain.Enums.DealSituation.This_Completed)
                {
                    // The accepting user signs the record with their signature image.
                    T_FM_USER modelUser = null;
                    // The signature row is built for both completion branches; GetDign takes the
                    // login user's first signature file, so that user must have one.
                    var sign = GetDign(LoginUserId.Value, entity.ID, LoginUserId.Value, entity.ORG_ID.Value, ref modelUser);
                    if (content.RiskContentState == (int)(MS.Domain.Enums.RiskContentState.WaittingVerification))
                    {
                        // Moving to WaittingVerify makes the check user's next call take the
                        // second branch below.
                        content.RiskContentState = (int)(MS.Domain.Enums.RiskContentState.WaittingVerify);
                        entity.ISDEALSIGN = true;
                        entity.DATETIME_DEALSIGN = DateTime.Now;
                        //发送验收人任务
                        var LASTDATEUSER = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.CompleteOffsprintNotice, entity.ORG_ID.Value, DateTime.Now, null, content.LastDateUser, null);
                        var notice = NotificationTaskService.InsertUserNoticeTaskModel("验收人确认整改：" + entity.NAME, entity.ID, entity.ORG_ID, entity.CHECK_USER_ID.Value, entity.Nav_UserCheck.NAME, DateTime.Now, LASTDATEUSER, 0, "BS044_CHECK");
                        //插入操作记录
                        var listLog = OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.BS_RiskSubmit_DealComplete, entity.RISK_SUBMIT_ID.Value, AppContext.CurrentSession.UserID.Value, null, new List<Guid>() { entity.CHECK_USER_ID.Value }, new List<string>() { entity.Nav_UserCheck.NAME }, entity.ORG_ID, content.ID, null, false, oldLASTDATEUSER);
                        //统一提交
                        UnifiedCommit(() =>
                        {
                            UpdateEntityNoCommit(entity);
                            UpdateEntityNoCommit(content);
                            UpdateEntityNoCommit(notice);
                            UpdateEntityNoCommit(sign);
                            if (task != null)
                                UpdateEntityNoCommit(task, nameof(T_FM_NOTIFICATION_TASK.NOTICE_STATUS), nameof(T_FM_NOTIFICATION_TASK.TASK_DT), nameof(T_FM_NOTIFICATION_TASK.MODIFIER_ID));
                            if (listLog != null && listLog.Any())
                                BantchSaveEntityNoCommit(listLog);
                        });
                    }
                    else if (content.RiskContentState == (int)(MS.Domain.Enums.RiskContentState.WaittingVerify))
                    {
                        entity.ISCHECKSIGN = true;
                        entity.DATETIME_CHECKSIGN = DateTime.Now;
                        entity.CHCECKTIME = DateTime.Now;
                        content.CHECKDATE = DateTime.Now;
                        entity.ENDDATE = DateTime.Now;
                        string STATUSSTR = string.Empty;
                        // For BigRisk the status string wraps that level's own number in
                        // underscores, and every other level gets a fixed list of four numbers;
                        // the string is passed to InsertApprove.
                        if (entity.QUESTION_LEVEL == (int)MS.Domain.Enums.BSQuestionLevelEnum.BigRisk)//一级隐患关注安全员
                        {
                            STATUSSTR = "_" + entity.QUESTION_LEVEL + "_";
                        }
                        else//其他发起人关注安全员
                        {
                            STATUSSTR = "_20_30_40_50_";
                        }
                        // A new approval ID is issued on every close and handed to InsertApprove.
                        entity.APPROVE_ID = Guid.NewGuid();
                        //审核状态
                        content.CHECKDATE = entity.CHCECKTIME;
                        content.RiskContentState = (int)MS.Domain.Enums.RiskContentState.CheckOver;
                        // The submission is fetched when the include did not fill it, because its
                        // creator and type are read next.
                        if (entity.Nav_Submit == null)
                            entity.Nav_Submit = GetEntity<T_BS_RISK_SUBMIT>(entity.RISK_SUBMIT_ID.Value);
                        // Both codes share a minute-resolution timestamp with suffixes 1 and 2, so
                        // two closes within the same minute produce the same pair.
                        string oldCode = DateTime.Now.ToString("yyyyMMddHHmm");
                        var OldCodes = new List<string>() { oldCode + "1", oldCode + "2" };
                        //同步给发起人或火焊审批流程
                        var SUSER_ID = entity.Nav_Submit.CREATER_ID.Value;
                        if (entity.Nav_Submit.SUBMIT_TYPE != (int)MS.Domain.Enums.SUBMIT_TYPE.BSWDA)
                            SUSER_ID = entity.DEAL_USER_ID.Value;
                        // The callback only queues the record, content and signature updates; in
                        // this branch the task is not queued, and only its ID is passed.
                        MFlowPermitService.InsertApprove(OldCodes[0], "BS043", STATUSSTR, entity.ID, "BS044_SHOWPRINT", TaskId, true, () =>
                        {
                            if (entity != null)
                                UpdateEntityNoCommit(entity);
                            UpdateEntityNoCommit(content);
                            UpdateEntityNoCommit(sign);
                        }, entity.APPROVE_ID, SUSER_ID, null, null, OldCodes[1], "", null, "", FMTASKTYPE.CompleteOffsprintNoticeApprove, null, null, 200, content.RISK_SUBMIT_ID, content.ID, null, null);
                    }
                    else
                        throw new Exception("整改记录状态为【" + ((MS.Domain.Enums.RiskContentState)content.RiskContentState.Value).GetDescription() + "】操作失败！");
                }
                else//处理隐患整改单2
                {
                    // On anything less than full completion, the after-rectification files are
                    // turned back into ordinary rectification files.
                    var listFilesAfter = GetEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == entity.ID);
                    var ids = listFilesAfter.Select(e => e.ID).ToList();
                    //变成企业上传图片
                    List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> listFiles = new List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>();
                    if (listFilesAfter != null && listFilesAfter.Any())
                    {
                        foreach (var item in listFilesAfter)
                        {
                            // Each new file row reuses the after-file's ID, which works because
                            // the after-file rows with those IDs are deleted in the same commit.
                            listFiles.Add(new T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE
                            {
                                ID = item.ID,
                                ORG_ID = item.ORG_ID,
                                RISK_SUBMIT_CONTENT_DEAL_ID = item.RISK_SUBMIT_CONTENT_DEAL_ID,
                                IMG_FILE_ID = item.IMG_FILE_ID,
                                CREATER_ID = AppContext.CurrentSession.UserID,
                                CREATE_TIME = DateTime.Now,
                            });
                        }
                    }
                    // Both signatures are cleared so the record has to be signed again after
                    // rework.
                    entity.ISCHECKSIGN = false;
                    entity.ISDEALSIGN = false;
                    //发送整改人任务
                    var noticeActualDeal = NotificationTaskService.InsertUserNoticeTaskModel("【驳回】隐患整改单：" + content.NAME.Replace("隐患整改通知：", ""), entity.ID, entity.ORG_ID, content.ACTUAL_DEAL_USER_ID.Value, content.Nav_UserActualDeal.NAME, DateTime.Now, content.LastDateUser.Value, 0, "BS044");

                    content.RiskContentState = (int)MS.Domain.Enums.RiskContentState.ReturnToRectify;
                    List<T_BS_OPERATE_LOG> listLog = null;
                    //插入操作记录
                    if (AppContext.CurrentSession.UserID != null && AppContext.CurrentSession.UserID == content.DEAL_USER_ID)
                    {
                        listLog = OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.RELEASE_RISK_INSPECT_NO, entity.RISK_SUBMIT_ID.Value, AppContext.CurrentSession.UserID.Value, null, new List<Guid>() { content.ACTUAL_DEAL_USER_ID.Value }, new List<string>() { content.Nav_UserActualDeal.NAME }, entity.ORG_ID, entity.RISK_SUBMIT_CONTENT_ID, null, false, content.LastDateUser.Value);
                    }
                    else
                    {
                        listLog = OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.CHECK_REJECT, entity.RISK_SUBMIT_ID.Value, AppContext.CurrentSession.UserID.Value, null, new List<Guid>() { content.ACTUAL_DEAL_USER_ID.Value }, new List<string>() { content.Nav_UserActualDeal.NAME }, entity.ORG_ID, entity.RISK_SUBMIT_CONTENT_ID, null, false, content.LastDateUser.Value);
                    }
                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit(entity);
                        UpdateEntityNoCommit(content);
                        UpdateEntityNoCommit(noticeActualDeal);
                        if (task != null)
                            UpdateEntityNoCommit(task, nameof(T_FM_NOTIFICATION_TASK.NOTICE_STATUS), nameof(T_FM_NOTIFICATION_TASK.TASK_DT), nameof(T_FM_NOTIFICATION_TASK.MODIFIER_ID));
                        //删除原文件
                        if (listFilesAfter != null && listFilesAfter.Any())
                            BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>(ids);
                        //企业上传文件
                        if (listFiles != null && listFiles.Any())
                            BantchSaveEntityNoCommit<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>(listFiles);
                        if (listLog != null && listLog.Any())
                            BantchSaveEntityNoCommit<T_BS_OPERATE_LOG>(listLog);
                    });
                }
                // True is returned only when every branch above finished without throwing.
                return true;
            });
        }

        /// <summary>
        /// NonAction keeps this public helper out of routing. It returns an unsaved signature row
        /// for the given record, and the loaded user is handed back through modelUser.
        /// </summary>
        [NonAction]
        public T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN GetDign(Guid USER_ID, Guid DEAL_ID, Guid LoginID, Guid ORG_ID, ref T_FM_USER modelUser)
        {
            modelUser = GetEntity<T_FM_USER>(USER_ID, nameof(T_FM_USER.Nav_UserSignFiles) + ".Nav_ImgFile.Nav_File");
            return new T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN
            {
                ID = Guid.NewGuid(),
                SUBMIT_CONTENT_DEAL_ID = DEAL_ID,
                SIGNTYPE = 10,
                SUSER_ID = LoginID,
                IMG_FILE_ID = modelUser.Nav_UserSignFiles[0].Nav_ImgFile.Nav_File.ID,
                ORG_ID = ORG_ID,
            };
        }


        #region 完成工期提交审核时验证

        /// <summary>
        /// 验证提交是否合理
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("DealEnd")]
        public JsonActionResult<bool> DealEnd(string id)
        {
            return SafeExecute(() =>
            {
                // The route key and ID are passed straight to the approval callback service, whose
                // boolean result is returned.
                return ApproveCallBackService.CallBack("BS/BSRiskSubmit/DealEnd", id);
            });
        }

        /// <summary>
        /// Walks up the PARENTID chain, adding each parent from the nearest upward, and stops at a
        /// null PARENTID or a parent that cannot be loaded.
        /// </summary>
        private void GetConnects(Guid? PARENTID, ref List<T_BS_RISK_SUBMIT_CONTENT> listResult)
        {
            if (PARENTID != null)
            {
                var model = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(PARENTID.Value);
                if (model != null)
                {
                    listResult.Add(model);
                    GetConnects(model.PARENTID, ref listResult);
                }
            }
        }

        #endregion
        /// <summary>
        /// 获取任务信息
        /// </summary>
        /// <param name="TaskID"></param>
        /// <param name="task"></param>
        [NonAction]
        public void GetEntityTask(Guid TaskID, ref T_FM_NOTIFICATION_TASK task, string SOURCE_FORMCODE = "")
        {
            // With Guid.Empty the caller's task reference is left as it was.
            if (TaskID != Guid.Empty)
            {
                task = GetEntity<T_FM_NOTIFICATION_TASK>(TaskID);
                task.TASK_DT = DateTime.Now;
                task.MODIFIER_ID = AppContext.CurrentSession.UserID;
                if (!string.IsNullOrEmpty(SOURCE_FORMCODE))
                {
                    // The source form code is replaced only when a non-empty one is given.
                    task.SOURCE_FORMCODE = SOURCE_FORMCODE;
                }
                // Status is judged against the handling time just set: with an end time of 18:00,
                // handling at 17:00 gives Normal and handling at 19:00 gives Overdue.
                if (task.TASK_ENDDT >= task.TASK_DT)
                    task.NOTICE_STATUS = DataHelper.GetInt(FMNoticeStatusEnum.Normal);
                else
                    task.NOTICE_STATUS = DataHelper.GetInt(FMNoticeStatusEnum.Overdue);
            }
        }
    }
}

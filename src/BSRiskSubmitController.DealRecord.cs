/*
 * Handles the rectification step for one content row of a risk submission. The posted deal record
 * is first tied to its stored content row. Only the Save and Submit operation types change data,
 * and both require the current user to be the assigned actual deal user. Save marks the content as
 * waiting for the warning sign and the record as dealt, then commits the record, the content and
 * the attachments together. Submit checks the required fields and attachments, moves the content
 * to waiting verification, builds a notice task, looks up an existing task and operate logs, and
 * commits everything in one unit.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Autofac.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Update.Internal;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 操作（整改）
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>是否成功</returns>
        [HttpPost]
        [Route("UpdateDeal")]
        public JsonActionResult<bool> UpdateDeal([FromBody] T_BS_RISK_SUBMIT_CONTENT_DEAL entity)
        {
            return SafeExecute(() =>
            {
                // The foreign key is preferred and the navigation ID is the fallback; if both are
                // null, the `!.Value` on the next line throws before any lookup.
                var contentId = entity.RISK_SUBMIT_CONTENT_ID ?? entity.Nav_SubmitContent?.ID;
                var content = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(contentId!.Value, "Nav_UserDeal");
                if (null == content)
                {
                    throw new Exception("未找到对应的整改记录!");
                }
                // The key is overwritten with the loaded row's ID and the posted navigation object
                // is cleared, so the record is updated through its key alone.
                entity.RISK_SUBMIT_CONTENT_ID = content.ID;
                entity.Nav_SubmitContent = null;
                var userId = AppContext.CurrentSession.UserID!.Value;
                // 整改上报 修改子表数据
                if (entity.OPERARTETYPE == (int)WOPerateTypeEnum.Save || entity.OPERARTETYPE == (int)WOPerateTypeEnum.Submit)
                {
                    if (null == content.ACTUAL_DEAL_USER_ID)
                    {
                        throw new Exception("请先指定整改落实人后再操作！");
                    }

                    // 只有整改落实人才能操作该单据上报
                    if (content.ACTUAL_DEAL_USER_ID != userId)
                    {
                        throw new Exception("只有整改落实人才有权限操整改记录单！");
                    }

                    // Both attachment lists are taken off the entity and saved separately with
                    // BantchSaveEntityNoCommit inside the commit, and only when they are
                    // non-empty.
                    var files = entity.Nav_Files;
                    entity.Nav_Files = null;
                    var filesAfter = entity.Nav_FilesAfter;
                    entity.Nav_FilesAfter = null;

                    if ((int)WOPerateTypeEnum.Save == entity.OPERARTETYPE)
                    {
                        // States compare by their integer value, so Save works only while the
                        // state is at or below WAITWARNINGSIGN; any later state is rejected and
                        // its description is shown.
                        if ((int)RiskContentState.WAITWARNINGSIGN < content.RiskContentState)
                        {
                            throw new Exception("该隐患已经进入之后流程【" + ((RiskContentState)content.RiskContentState!).GetDescription() + "】，操作失败!");
                        }

                        content.RiskContentState = (int)RiskContentState.WAITWARNINGSIGN;
                        entity.Nav_SubmitContent = null;
                        entity.DEALSITUATION = (int)DealSituation.Dealed;
                        // The record, the content state and the attachments are written in one
                        // UnifiedCommit, so a failure in any write leaves none of them half-saved.
                        this.UnifiedCommit(() =>
                        {
                            this.UpdateEntityNoCommit(entity);
                            this.UpdateEntityNoCommit(content);
                            if (files != null && files.Any())
                                this.BantchSaveEntityNoCommit(files);
                            if (filesAfter != null && filesAfter.Any())
                                this.BantchSaveEntityNoCommit(filesAfter);
                        }); // 需要统一提交事务
                    }
                    else
                    {
                        // Status and actual deal time are set before validation, but every failed
                        // check below throws before UnifiedCommit, so these in-memory values are
                        // not saved.
                        entity.DEALSITUATION = (int)DealSituation.Uploaded;
                        entity.DATETIME_ACTUAL_DEAL = DateTime.Now;
                        if (!entity.ENDDATE.HasValue)
                        {
                            throw new Exception("请填写【整改截止时间】!");
                        }
                        if (files == null || files.Count < 1)
                        {
                            throw new Exception("请上传【附件（整改前）】!");
                        }
                        if (string.IsNullOrEmpty(entity.DEALDESCRIBE))
                        {
                            throw new Exception("请填写【整改情况描述】!");
                        }
                        if (filesAfter == null || filesAfter.Count < 1)
                        {
                            throw new Exception("请上传【附件（整改后）】!");
                        }

                        // 只有整改落实人才能操作上报
                        if (content.ACTUAL_DEAL_USER_ID is null || content.ACTUAL_DEAL_USER_ID != userId)
                        {
                            throw new Exception("只有【整改落实人】才能填写隐患整改单！");
                        }

                        // 修改状态
                        NORNEZA.BaseData.Domain.Entities.T_FM_NOTIFICATION_TASK? notice = null;
                        // Only an exact WaittingVerification state is rejected here; any other
                        // current state is replaced by WaittingVerification.
                        if ((int)RiskContentState.WaittingVerification == content.RiskContentState)
                        {
                            throw new Exception("该整改单已经在签字阶段，操作失败!");
                        }
                        content.RiskContentState = (int)RiskContentState.WaittingVerification;

                        if (entity.Nav_UserCheck == null)
                        {
                            // CHECK_USER_ID is cast with `!`, so a null check user ID with no
                            // navigation object throws here.
                            entity.Nav_UserCheck = GetEntity<T_FM_USER>((Guid)entity.CHECK_USER_ID!);
                        }


                        var userDealNmae = string.Empty;
                        // The deal user's name comes from the posted navigation object or is
                        // loaded by DEAL_USER_ID; it is used for both the notice task and the
                        // operate log.
                        if (entity.Nav_UserDeal == null)
                        {
                            userDealNmae = GetEntity<T_FM_USER>((Guid)entity.DEAL_USER_ID!).NAME!;
                        }
                        else
                        {
                            userDealNmae = entity.Nav_UserDeal.NAME!;
                        }
                        entity.ISDEALSIGN = false;
                        /***待办***/
                        var endTime = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.BS044_UPLOAD, (Guid)entity.ORG_ID!, DateTime.Now, null, content.LastDateUser);
                        // The notice goes to DEAL_USER_ID with form code BS044_CHECK and is linked
                        // to this record's ID; it is persisted in the commit below.
                        notice = NotificationTaskService.InsertUserNoticeTaskModel("责任人确认整改：" + entity.NAME, entity.ID, entity.ORG_ID, (Guid)entity.DEAL_USER_ID!, userDealNmae, DateTime.Now, endTime, 0, "BS044_CHECK");

                        NORNEZA.BaseData.Domain.Entities.T_FM_NOTIFICATION_TASK? task = null;

                        // GetEntityTask fills `task` through `ref` from the client-supplied TaskID
                        // with form code BS044_SHOWPRINT; when a task is found, its TASK_ENDDT
                        // becomes the completion time passed to the log.
                        GetEntityTask(entity.TaskID, ref task, "BS044_SHOWPRINT");

                        DateTime? taskCompDt = null;
                        if (null != task)
                        {
                            taskCompDt = task.TASK_ENDDT;
                        }

                        /***操作日志***/
                        var listLog = OperateLogService.GetListOperateLog(NORNEZA.MS.Domain.Enums.OPERATEPOINT_Enums.BS_RISK_Upload, entity.RISK_SUBMIT_ID!.Value, AppContext.CurrentSession.UserID!.Value, submitUser: new List<Guid>() { (Guid)entity.DEAL_USER_ID! }, submitUserName: new List<string>() { userDealNmae }, orgId: entity.ORG_ID, OperateBillID: entity.RISK_SUBMIT_CONTENT_ID, taskCompDt: taskCompDt);

                        this.UnifiedCommit(() =>
                        {
                            this.UpdateEntityNoCommit(entity);
                            this.UpdateEntityNoCommit(content);
                            if (notice != null)
                                this.UpdateEntityNoCommit(notice);
                            if (task != null)
                                this.UpdateEntityNoCommit(task, nameof(task.NOTICE_STATUS), nameof(task.TASK_DT), nameof(task.MODIFIER_ID), nameof(task.SOURCE_FORMCODE));
                            if (files != null && files.Any())
                                this.BantchSaveEntityNoCommit(files);
                            if (filesAfter != null && filesAfter.Any())
                                this.BantchSaveEntityNoCommit(filesAfter);
                            if (listLog != null && listLog.Any())
                                this.BantchSaveEntityNoCommit(listLog);
                        }); // 需要统一提交事务
                    }

                }
                // True is returned for every operation type that reaches this line, including
                // types other than Save and Submit, which change nothing.
                return true;
            });
        }
    }
}

/*
 * Serves two endpoints for temporary hazard records: a save that first enforces who may edit the
 * record, and a callback for the approval flow that save can start. The editor is taken from the
 * stored record when one exists, and any other user except "admin" is rejected. For orders that
 * aren't drafts, the hazard's demand and description are checked against its linked check
 * question, and a check item matching both the content and that question is looked up. With no
 * match, a serial code is generated and an approval flow is inserted. With a match, the hazard is
 * marked inserted, and the question fix, the hazard save and any pending task completion go into
 * one commit.
 */
using System;
using NORNEZA.Infrastructure.Api;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 临时隐患 Controller
    /// </summary>
    [Route("api/BS/BSRiskSubmitContentTemp")]
    public class BSRiskSubmitContentTempController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_TEMP>
    {
        #region 属性
        /// <summary>
        /// 流程授权服务
        /// </summary>
        private IFMFlowPermitService MFlowPermitService { get; set; }

        /// <summary>
        /// 任务提醒服务
        /// </summary>
        private IFMNotificationTaskService NotificationTaskService { get; set; }

        /// <summary>
        /// 编码规则服务
        /// </summary>
        private IPFCodeRuleService CodeRuleService { get; set; }

        /// <summary>
        /// 流程审批结果回调服务
        /// </summary>
        private IPFApproveCallBackService ApproveCallBackService { get; set; }
        #endregion

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public BSRiskSubmitContentTempController(
            IFMNotificationTaskService notificationTaskService,
            IFMFlowPermitService mFlowPermitService,
            IPFCodeRuleService codeRuleService,
            IPFApproveCallBackService approveCallBackService)
        {
            // The four services arrive through the constructor and are only read afterwards; the
            // code-rule, flow-permit and task services are used by FullUpdate, and the callback
            // service by ApproveBackBS048.
            NotificationTaskService = notificationTaskService;
            MFlowPermitService = mFlowPermitService;
            CodeRuleService = codeRuleService;
            ApproveCallBackService = approveCallBackService;
        }
        #endregion

        #region 新增、编辑临时隐患
        /// <summary>
        /// 完整更新
        /// </summary>
        /// <param name="entity">实体类</param>
        /// <returns></returns>
        [Route("FullUpdate")]
        [HttpPost]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_RISK_SUBMIT_CONTENT_TEMP entity)
        {
            return SafeExecute(() =>
            {
                #region 判断数据更改人是否有权限
                //1、获取当前用户信息
                Guid UserID = AppContext.CurrentSession.UserID.Value;
                //2、判断当前操作数据是否有修改责任人（以库中已保存的数据为准）
                Guid? editUserId = entity.USER_ID_EDIT;
                // The stored editor wins over the one sent in the body, so a client can't claim
                // ownership by posting its own USER_ID_EDIT.
                T_BS_RISK_SUBMIT_CONTENT_TEMP storedEntity = GetEntity<T_BS_RISK_SUBMIT_CONTENT_TEMP>(entity.ID);
                if (storedEntity != null)
                {
                    editUserId = storedEntity.USER_ID_EDIT;
                }
                if (editUserId != null)
                {
                    // Example: the record is stored with editor A and user B posts; unless B's
                    // user name is "admin", the lookup below runs and the request fails with A's
                    // name in the message.
                    if (editUserId != UserID)
                    {
                        //3、判断当前操作数据是否是admin
                        if (AppContext.CurrentSession.UserName != "admin")
                        {
                            //4、获取数据修改人
                            T_FM_USER tuser = GetEntity<T_FM_USER>(editUserId.Value);
                            throw new Exception("您没有权限处理此隐患，请联系【" + tuser.NAME + "】（安环部负责人）处理!");
                        }
                    }
                    else
                    {
                        entity.USER_ID_EDIT = editUserId;
                    }
                    // This is reached both on the owner path and on the admin path; an admin keeps
                    // whatever editor the body sent, unless that was null, in which case the
                    // stored editor is kept.
                    if (entity.USER_ID_EDIT == null)
                    {
                        entity.USER_ID_EDIT = editUserId;
                    }
                }
                else
                {
                    // Neither the stored record nor the body named an editor, so the current user
                    // becomes the owner of the record.
                    entity.USER_ID_EDIT = UserID;
                }
                #endregion

                // Drafts (OrderType.Temp) are only saved, with no question matching, approval or
                // task handling.
                if (entity.ORDERTYPE == OrderType.Temp)
                {
                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit(entity);
                    });
                }
                else
                {
                    //是否需要审批
                    bool isNeedApprove = false;
                    //是否需要新增问题
                    bool IsAdd = true;
                    //问题数据库匹配
                    T_BS_CHECK_QUESTION ques = null;
                    if (entity.CHECK_QUESTION_ID.HasValue)
                    {
                        // When an ID is present the question is reloaded from storage, so the text
                        // comparison below uses stored values rather than any navigation object
                        // sent by the client.
                        entity.Nav_CheckQuestion = GetEntity<T_BS_CHECK_QUESTION>(entity.CHECK_QUESTION_ID.Value);
                    }
                    //描述或检查项不一致 需要新增问题表
                    if (entity.Nav_CheckQuestion != null && (entity.DEMAND != entity.Nav_CheckQuestion.DEMAND
                        || entity.DESCREPTION != entity.Nav_CheckQuestion.DESCREPTION))
                    {
                        // Example: the stored question has DEMAND "B" and the hazard now says "A";
                        // a question with demand "A" and the same description is searched for, and
                        // if none exists IsAdd stays true and approval is required.
                        ques = GetEntity<T_BS_CHECK_QUESTION>(e => e.DEMAND == entity.DEMAND && e.DESCREPTION == entity.DESCREPTION);
                        if (ques != null)
                        {
                            IsAdd = false;
                        }
                    }
                    else
                    {
                        // Reached when there is no linked question or its text is unchanged; ques
                        // stays null, so the lookup below uses the hazard's own CHECK_QUESTION_ID.
                        IsAdd = false;
                    }
                    //无需新增问题时，判断检查库中是否已存在
                    if (!IsAdd)
                    {
                        // An approval is needed only when no check item matches this content and
                        // question (the matched question when the text was changed); an existing
                        // match lets the hazard be recorded directly.
                        Guid? questionId = ques != null ? ques.ID : entity.CHECK_QUESTION_ID;
                        T_BS_CHECK_MAIN checkMain = GetEntity<T_BS_CHECK_MAIN>(e => e.CHECKCONTENT == entity.CHECKCONTENT && e.CHECK_QUESTION_ID == questionId);
                        if (checkMain == null)
                        {
                            isNeedApprove = true;
                        }
                    }
                    else
                    {
                        isNeedApprove = true;
                    }
                    if (isNeedApprove)
                    {
                        SystemCodeFilter filterCode = new SystemCodeFilter();
                        filterCode.CodeType = 1;
                        filterCode.Count = 1;
                        filterCode.OrgId = AppContext.CurrentSession.OrgId;
                        // One serial number is drawn for the current organisation to label the
                        // approval record.
                        string serialCode = CodeRuleService.NewGenSerial(filterCode);
                        // The new approval ID is set on the entity before InsertApprove, so the
                        // entity saved by the callback carries the same ID the flow is registered
                        // under.
                        entity.APPROVE_ID = Guid.NewGuid();
                        // "BS048" is the same code that names the ApproveBackBS048 route below.
                        // The lambda saves the entity through UpdateEntityNoCommit; when it runs
                        // is decided by InsertApprove.
                        MFlowPermitService.InsertApprove(serialCode, "BS048", null,
                            entity.ID,
                            "BS048_SHOWPRINT",
                            entity.TaskID,
                            true, () =>
                            {
                                if (entity != null)
                                    UpdateEntityNoCommit(entity);
                            }, entity.APPROVE_ID.Value, null, null, null, "", "",
                            null, "");
                    }
                    else
                    {
                        entity.ISINSERT = true;
                        //获取任务数据-刷新右侧提醒数量
                        T_FM_NOTIFICATION_TASK finishNotice = null;
                        // Guid.Empty means the request came without a task, so there is no
                        // reminder to close.
                        if (entity.TaskID != Guid.Empty)
                        {
                            // The task is read before the commit, and only its status, task time
                            // and modifier columns are written inside the commit below.
                            finishNotice = NotificationTaskService.GetTaskFinishModel(entity.TaskID);
                        }
                        // The question restore, the hazard save and the task completion share one
                        // commit.
                        UnifiedCommit(() =>
                        {
                            if (ques != null)
                            {
                                // The matched question is linked; a deleted one is restored.
                                entity.CHECK_QUESTION_ID = ques.ID;
                                if (ques.IS_DELETED)
                                {
                                    ques.IS_DELETED = false;
                                    UpdateEntityNoCommit(ques);
                                }
                            }
                            UpdateEntityNoCommit(entity);
                            //完成待办任务
                            if (finishNotice != null)
                                UpdateEntityNoCommit(finishNotice, "NOTICE_STATUS", "TASK_DT","MODIFIER_ID");
                        });
                    }
                }
                // True is returned both when the hazard is recorded directly and when it is sent
                // for approval; permission failures and service errors end the call as exceptions
                // inside SafeExecute.
                return true;
            });
        }
        #endregion

        #region 流程回调-作废临时隐患
        /// <summary>
        /// 流程审批作废回调
        /// </summary>
        /// <param name="id">临时隐患ID</param>
        /// <returns></returns>
        [HttpGet]
        [Route("ApproveBackBS048")]
        public JsonActionResult<bool> ApproveBackBS048(string id)
        {
            return SafeExecute(() =>
            {
                // The route string and the record ID are passed unchanged, and the callback
                // service's result is returned as the response value.
                return ApproveCallBackService.CallBack("BS/BSRiskSubmitContentTemp/ApproveBackBS048", id);
            });
        }
        #endregion
    }
}

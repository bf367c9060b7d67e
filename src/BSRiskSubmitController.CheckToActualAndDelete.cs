/*
 * Runs two actions of the risk-report controller. CheckerCheckToActual lets the assigned checker
 * accept the rectification of a notice-person record: it checks that the current user is the
 * checker and sets the check flags. It then builds one deal record per content item, with copies
 * of the file links, and at most one confirmation task and log batch per actual deal user. Items
 * whose actual deal user is also their deal user get their confirmation task stamped and a review
 * task added at once. RiskDel ends a content item through its untreated task, which must belong to
 * the current user, and ends the parent submit. Each action builds all of its changes first and
 * writes them in a single UnifiedCommit call.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险上报
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {

        #region  验收

        /// <summary>
        /// 验收问题整改
        /// </summary>
        /// <param name="filter">参数</param>
        /// <returns></returns>
        [HttpPost("CheckerCheckToActual")]
        public JsonActionResult<bool> CheckerCheckToActual([FromBody] KeywordFilter filter)
        {
            // Every validation below throws before UnifiedCommit is reached, so a rejected request
            // makes no save call.
            return SafeExecute<bool>(() =>
            {
                #region 参数
                // Keyword carries the notice-person row ID and Parameter1 the notice ID; new Guid
                // throws on a null or malformed string.
                var id = new Guid(filter.Keyword);//行主键

                DateTime nowTime = DateTime.Now;

                Guid? LoginID = AppContext.CurrentSession.UserID;

                //通知ID
                Guid noticeId = new Guid(filter.Parameter1);
                #endregion

                //获取上报通用信息
                var entity = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(id, "Nav_ListRiskSubmitContent.Nav_UserActualDeal", "Nav_ListRiskSubmitContent.Nav_Files");
                // The user rule depends on the item count: with several items the list is narrowed
                // to those whose checker is the current user, and with zero or one item that
                // single item's checker must match. For example, three items with two checked by
                // the current user leave those two. FindAll returns a new list, so
                // entity.Nav_ListRiskSubmitContent itself keeps every item.
                var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;
                if (listRiskSubminContentl != null && listRiskSubminContentl.Count() > 1)
                {
                    //如果同一个人填报多条只查询验收人为本人的
                    listRiskSubminContentl = listRiskSubminContentl.FindAll(e => e.CHECK_USER_ID == LoginID);
                    if (listRiskSubminContentl == null || !listRiskSubminContentl.Any())
                    {
                        throw new Exception("只有验收人才能验收！");
                    }
                }
                else
                {
                    //查询验收人是否是本人
                    if (listRiskSubminContentl == null || !listRiskSubminContentl.Any() || listRiskSubminContentl[0].CHECK_USER_ID != LoginID)
                    {
                        throw new Exception("只有验收人才能验收！");
                    }
                }

                // i numbers the new deal records from 1 within the narrowed list, so an item coded
                // R1 gives deal codes R1_1, R1_2 and so on.
                int i = 0;
                List<T_BS_RISK_SUBMIT_CONTENT_DEAL> listContentDeal = new List<T_BS_RISK_SUBMIT_CONTENT_DEAL>();
                List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> listDealF = new List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>();
                List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new List<T_FM_NOTIFICATION_TASK>();
                T_BS_RISK_SUBMIT_CONTENT_DEAL dealTemp = null;

                List<T_BS_OPERATE_LOG> listLog = new List<T_BS_OPERATE_LOG>();

                //验收通过状态
                listRiskSubminContentl.ForEach(item =>
                {
                    // After the check above, every remaining item has the current user as checker,
                    // so ISCHECKERCHECK always becomes true. The state becomes YHQR only when the
                    // deal-user flag was already set or the current user is also the deal user.
                    if (item.CHECK_USER_ID == LoginID) item.ISCHECKERCHECK = true;
                    //验收人，实施人都验收才能完整数据
                    if (item.DEAL_USER_ID == LoginID) item.ISDEALUSERCHECK = true;
                    //验收/实施都验收
                    if (item.ISDEALUSERCHECK && item.ISCHECKERCHECK)
                    {
                        item.RiskContentState = (int)NORNEZA.MS.Domain.Enums.RiskContentState.YHQR;
                    }
                });

                #region 工作流程生成通知
                NORNEZA.BaseData.Domain.Entities.T_FM_NOTIFICATION_TASK task = null;
                // GetEntityTask fills task by reference from the notice ID. Its end time, when
                // found, is passed to every operate log as time, and the task is saved at the end.
                GetEntityTask(noticeId, ref task, "");
                DateTime? time = null;
                if (task != null)
                {
                    time = task.TASK_ENDDT;
                }
                // This due time for the new confirmation tasks comes from the RiskSystemCheck task
                // type, the record's organization and now. entity.ORG_ID must have a value.
                DateTime TASK_ENDDT = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.RiskSystemCheck, entity.ORG_ID.Value, DateTime.Now, null);
                #endregion


                // Deal records are added in list order, so listContentDeal[k] is the deal record
                // of listRiskSubminContentl[k] in the loop that follows.
                foreach (var item in listRiskSubminContentl)
                {
                    i++;
                    dealTemp = new T_BS_RISK_SUBMIT_CONTENT_DEAL();
                    dealTemp.ID = Guid.NewGuid();
                    dealTemp.ORG_ID = item.ORG_ID;
                    dealTemp.RISK_SUBMIT_ID = item.RISK_SUBMIT_ID;
                    dealTemp.RISK_SUBMIT_NOTICE_ID = item.RISK_SUBMIT_NOTICE_ID;
                    dealTemp.RISK_SUBMIT_NOTICE_PERSON_ID = item.RISK_SUBMIT_NOTICE_PERSON_ID;
                    dealTemp.RISK_SUBMIT_CONTENT_ID = item.ID;
                    dealTemp.CODE = item.CODE + "_" + i.ToString();
                    dealTemp.NAME = item.NAME.Replace("隐患整改通知：", "");
                    dealTemp.QUESTION_LEVEL = item.QUESTION_LEVEL;

                    // Every new deal record starts with the situation 整改未落实, whatever the item's
                    // own state.
                    dealTemp.DEALSITUATION = (int)NORNEZA.MS.Domain.Enums.DealSituation.整改未落实;

                    dealTemp.DEAL_USER_ID = item.DEAL_USER_ID;
                    dealTemp.ACTUAL_DEAL_USER_ID = item.ACTUAL_DEAL_USER_ID;
                    dealTemp.CHECK_USER_ID = item.CHECK_USER_ID;

                    dealTemp.REMARK = item.REMARK;

                    listContentDeal.Add(dealTemp);
                    // Each file of the item becomes a new file row that points at the new deal
                    // record and reuses the same IMG_FILE_ID.
                    if (item.Nav_Files != null && item.Nav_Files.Any())
                    {
                        foreach (var itemFile in item.Nav_Files)
                        {
                            var dealFile = new T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE
                            {
                                ID = Guid.NewGuid(),
                                RISK_SUBMIT_CONTENT_DEAL_ID = dealTemp.ID,
                                IMG_FILE_ID = itemFile.IMG_FILE_ID,
                                IS_DELETED = false,
                                ORG_ID = item.ORG_ID,
                                ENTITY_ORG_TPYE = item.ENTITY_ORG_TPYE,
                                FLOW_STATUS = item.FLOW_STATUS,
                                FLOW_SEND_STATUS = item.FLOW_SEND_STATUS,
                            };
                            listDealF.Add(dealFile);
                        }
                    }

                    #region 通知
                    // Tasks are de-duplicated by USER_ID. If items A and B share actual deal user
                    // U, only A creates U's confirmation task and log entries, and that task is
                    // linked to A's notice-person ID. ACTUAL_DEAL_USER_ID must have a value here.
                    var nodeDeal = listNoticeDeal.FirstOrDefault(e => e.USER_ID == dealTemp.ACTUAL_DEAL_USER_ID.Value);
                    if (nodeDeal == null)
                    {
                        // 验收整改落实人
                        string taskName = "整改落实人确认：" + entity.NAME.Replace("隐患整改通知：", "");
                        T_FM_NOTIFICATION_TASK norneZaNoticeDeal = NotificationTaskService.InsertUserNoticeTaskModel(taskName, dealTemp.RISK_SUBMIT_NOTICE_PERSON_ID.Value, entity.ORG_ID, dealTemp.ACTUAL_DEAL_USER_ID.Value
                            , item.Nav_UserActualDeal.NAME, DateTime.Now, TASK_ENDDT, 0, "BS042_ACTUALCHECK");
                        // All confirmation tasks from this request share the single timestamp
                        // taken at the start.
                        norneZaNoticeDeal.CREATE_TIME = nowTime;

                        listNoticeDeal.Add(norneZaNoticeDeal);
                        //发送操作日志
                        listLog.AddRange(OperateLogService.GetListOperateLog(
                        NORNEZA.MS.Domain.Enums.OPERATEPOINT_Enums.风险上报实施_确认, entity.RISK_SUBMIT_ID.Value
                        , AppContext.CurrentSession.UserID.Value
                        , null
                        , new List<Guid> { dealTemp.ACTUAL_DEAL_USER_ID.Value }
                        , new List<string> { item.Nav_UserActualDeal.NAME }
                        , entity.ORG_ID
                        , item.ID
                        , null
                        , false
                        , time));
                    }
                    #endregion
                }

                //验收与实施一致
                for (int k = 0; k < listRiskSubminContentl.Count; k++)
                if (listRiskSubminContentl[k].ACTUAL_DEAL_USER_ID != null && listRiskSubminContentl[k].DEAL_USER_ID != null && listRiskSubminContentl[k].ACTUAL_DEAL_USER_ID == listRiskSubminContentl[k].DEAL_USER_ID)
                {
                    #region 通知

                    //修改通知状态
                    var noticeDealSelf = listNoticeDeal.First(e => e.USER_ID == listRiskSubminContentl[k].ACTUAL_DEAL_USER_ID && e.SOURCE_FORMCODE == "BS042_ACTUALCHECK");
                    // The lookup filters on SOURCE_FORMCODE so that review tasks added in earlier
                    // rounds of this loop are skipped. First finds a match because the previous
                    // loop created a confirmation task for every actual deal user. TASK_DT records
                    // now as the handling time used in the status comparison below.
                    noticeDealSelf.TASK_DT = DateTime.Now;
                    // Each such item closes its own confirmation task and gets its own review task.
                    // The status is Normal if the confirmation task's end time has not passed now,
                    // otherwise Overdue.
                    if (noticeDealSelf.TASK_ENDDT >= noticeDealSelf.TASK_DT) noticeDealSelf.NOTICE_STATUS = DataHelper.GetInt(NORNEZA.MS.Domain.Enums.FMNoticeStatusEnum.Normal); else noticeDealSelf.NOTICE_STATUS = DataHelper.GetInt(NORNEZA.MS.Domain.Enums.FMNoticeStatusEnum.Overdue);

                    // 隐患单整改复查待办
                    listRiskSubminContentl[k].RiskContentState = (int)NORNEZA.MS.Domain.Enums.RiskContentState.EXAMINE;
                    // The review task is linked to the item's own deal record and is due at the
                    // item's LastDateUser, which must not be null because of the cast.
                    listNoticeDeal.Add(NotificationTaskService.InsertUserNoticeTaskModel("隐患整改单：" + listRiskSubminContentl[k].NAME.Replace("隐患整改通知：", ""), listContentDeal[k].ID, listRiskSubminContentl[k].ORG_ID, listRiskSubminContentl[k].ACTUAL_DEAL_USER_ID.Value
                                              , listRiskSubminContentl[k].Nav_UserActualDeal.NAME, DateTime.Now, (DateTime)listRiskSubminContentl[k].LastDateUser, 0, "BS044"));

                    #endregion
                }


                // The writes run inside one UnifiedCommit call in this order: the notice-person
                // record, deal records, deal files, content items, tasks, logs, and finally the
                // original notice task.
                UnifiedCommit(() =>
                {
                    UpdateEntityNoCommit(entity);

                    if (listContentDeal.Count > 0) BantchSaveEntity(listContentDeal);

                    if (listDealF != null && listDealF.Any()) BantchSaveEntity(listDealF);

                    // Only the narrowed list is saved, so items assigned to other checkers keep
                    // their stored flags and state.
                    if (listRiskSubminContentl != null && listRiskSubminContentl.Any()) BantchSaveEntity(listRiskSubminContentl);

                    if (listNoticeDeal != null && listNoticeDeal.Any()) BantchSaveEntity(listNoticeDeal);

                    //保存操作日志
                    if (listLog != null && listLog.Any()) BantchSaveEntity(listLog);

                    // Only NOTICE_STATUS, TASK_DT and MODIFIER_ID of the original notice task are
                    // written.
                    if (task != null) UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });
                });

                // true is returned once the commit call has returned without throwing.
                return true;
            });
        }

        /// <summary>
        /// 删除风险
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet("RiskDel")]
        public JsonActionResult<bool> RiskDel(Guid ID)
        {
            // Four checks must pass before anything changes: the item exists, it is not already in
            // the DELETE state, an untreated task has this item's ID as SOURCE_DATA_ID, and that
            // task belongs to the current user.
            return SafeExecute<bool>(() =>
            {
                T_BS_RISK_SUBMIT_CONTENT entityContent = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(ID);
                if (entityContent == null)
                {
                    throw new Exception("获取操作信息失败！");
                }
                if (entityContent.RiskContentState == (int)NORNEZA.MS.Domain.Enums.RiskContentState.DELETE)
                {
                    // A repeat call on an item this action has already ended stops here, because
                    // the action itself sets the DELETE state.
                    throw new Exception("该单已删除，点击右上角[X]按钮关闭该页面！");
                }
                //找信息待办
                var task = GetEntity<T_FM_NOTIFICATION_TASK>(it => it.SOURCE_DATA_ID.HasValue && it.SOURCE_DATA_ID.Value == ID && it.NOTICE_STATUS == (int)NORNEZA.MS.Domain.Enums.FMNoticeStatusEnum.Untreated);

                if (task == null)
                {
                    throw new Exception("获取待办信息失败！");
                }
                //判断是否是该待办管理员
                if (task.USER_ID != AppContext.CurrentSession.UserID)
                {
                    // Only the user who holds the untreated task may end the item. No role or
                    // admin check is made.
                    throw new Exception("您不是该单的信息完善人员，操作失败！");
                }
                // Status 9 (Terminated) closes the task.
                task.NOTICE_STATUS = (int)NORNEZA.MS.Domain.Enums.FMNoticeStatusEnum.Terminated;
                // The modification time and modifier are stamped from the current session.
                task.MODIFY_TIME = DateTime.Now;
                task.MODIFIER_ID = AppContext.CurrentSession.UserID;

                // The note is appended only when the description is shorter than 480 characters.
                // A longer description is left as it is. DESCRIBE must not be null, or Length
                // throws.
                if (entityContent.DESCRIBE.Length < 480)
                {
                    // The note is added with no separator: the task holder's USER_NAME followed by
                    // the fixed text.
                    entityContent.DESCRIBE += task.USER_NAME + ":终止上报信息完善";

                }
                // Setting DELETE is what makes the check near the start reject any later call for
                // the same item.
                entityContent.RiskContentState = (int)NORNEZA.MS.Domain.Enums.RiskContentState.DELETE;

                //修改隐患上报单() 
                T_BS_RISK_SUBMIT sub = null;

                if (entityContent.RISK_SUBMIT_ID != null)
                {
                    // The parent submit is loaded and ended only when the item has a
                    // RISK_SUBMIT_ID. The loaded entity is used directly.
                    sub = GetEntity<T_BS_RISK_SUBMIT>(entityContent.RISK_SUBMIT_ID.Value);
                    sub.SUBMIT_STATUS = (int)NORNEZA.MS.Domain.Enums.BS_RISK_SubmitStatus.END;
                }


                // The parent submit, the content item and the task are updated together in one
                // commit call. The content and task null checks always pass, because earlier
                // checks throw when either is missing.
                UnifiedCommit(() =>
                {
                    if (sub != null) UpdateEntityNoCommit(sub);

                    if (entityContent != null) UpdateEntityNoCommit(entityContent);

                    if (task != null) UpdateEntityNoCommit(task);

                });
                // true is returned after the commit call completes.
                return true;
            });
        }
        #endregion
    }
}

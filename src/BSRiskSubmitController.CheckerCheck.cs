/*
 * Two POST endpoints let the assigned checker accept or reject the rectification contents under
 * one risk-submit notice-person record. Each endpoint first confirms that the caller is the
 * checker. Parameter2 "10" means accept; any other value means reject, which needs a reason in
 * Parameter3. Both build notification tasks whose due time is the earlier of the task type's end
 * time and the item's own deadline, then load the task keyed by Parameter1 and persist everything
 * inside one UnifiedCommit call. CheckerCheck can narrow a multi-item record to the caller's items
 * and adds deal records; CheckerCheckOld sends one task per distinct handler.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 危险源提交接口
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        #region 验收 CheckerCheck
        /// <summary>
        /// 验收
        /// </summary>
        /// <param name="filter">参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("CheckerCheck")]
        public JsonActionResult<bool> CheckerCheck([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // Keyword is the notice-person ID and Parameter1 is the key passed to
                // GetEntityTask; a null or malformed value makes the Guid constructor throw before
                // anything changes.
                var id = new Guid(filter.Keyword);
                var dtNow = DateTime.Now;
                var LoginID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                var NoticePersonId = new Guid(filter.Parameter1);
                // Handler and user navigations are loaded eagerly because the accept branch reads
                // Nav_UserDeal.NAME for each new task.
                var entity = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.ID == id, e => e.Nav_ListRiskSubmitContent, e => e.Nav_ListRiskSubmitContent.Select(r => r.Nav_UserDeal), e => e.Nav_ListRiskSubmitContent.Select(r => r.Nav_User));
                var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;

                // With several items, the list narrows to those whose checker is the caller; for
                // example, 3 items with 2 of them the caller's leaves those 2. With 0 or 1 item,
                // that single item must belong to the caller. From here on, every item in the list
                // has the caller as checker.
                if (listRiskSubminContentl != null && listRiskSubminContentl.Count() > 1)
                {
                    listRiskSubminContentl = listRiskSubminContentl.FindAll(e => e.CHECK_USER_ID == LoginID);
                    if (listRiskSubminContentl == null || listRiskSubminContentl.Any() == false)
                    {
                        throw new Exception("只有验收人才能验收！");
                    }
                }
                else
                {
                    if (listRiskSubminContentl == null || !listRiskSubminContentl.Any() || listRiskSubminContentl[0].CHECK_USER_ID != LoginID)
                    {
                        throw new Exception("只有验收人才能验收！");
                    }
                }

                // Only the exact string "10" accepts; null or any other value goes to the
                // rejection branch.
                if (filter.Parameter2 == "10")
                {
                    int iCount = 0;
                    List<T_BS_RISK_SUBMIT_CONTENT_DEAL> listContentDeal = new List<T_BS_RISK_SUBMIT_CONTENT_DEAL>();
                    List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new List<T_FM_NOTIFICATION_TASK>();

                    T_BS_RISK_SUBMIT_CONTENT_DEAL addDeal = null;
                    // Because every item here has the caller as checker, each one gets
                    // ISCHECKERCHECK. An item reaches YHQR only if ISDEALUSERCHECK was already
                    // true when it was loaded. ACTUAL_DEAL_USER_ID is copied from the planned
                    // handler for every item, confirmed or not.
                    listRiskSubminContentl.ForEach(item =>
                    {
                        item.ACTUAL_DEAL_USER_ID = item.DEAL_USER_ID;
                        if (item.CHECK_USER_ID == LoginID)
                        {
                            item.ISCHECKERCHECK = true;
                        }
                        else if (item.DEAL_USER_ID == LoginID)
                        {
                            item.ISDEALUSERCHECK = true;
                        }
                        if (item.ISDEALUSERCHECK && item.ISCHECKERCHECK)
                        {
                            item.RiskContentState = (int)RiskContentState.YHQR;
                        }
                    });
                    // Deal records and follow-up tasks are created for the items that reached 22.
                    if (listRiskSubminContentl.Any(e => e.RiskContentState == (int)RiskContentState.YHQR))
                    {
                        // The end time is computed once for all items, and entity.ORG_ID must have
                        // a value.
                        var dtEnd = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.TypeAPIBSRISK_SUBMIT_10, entity.ORG_ID.Value, DateTime.Now, null, null, null);

                        foreach (var item in listRiskSubminContentl.Where(e => e.RiskContentState == (int)RiskContentState.YHQR))
                        {
                            // The counter is shared across items, so items coded "A" and "B"
                            // produce deal codes "A_1" and "B_2".
                            iCount++;
                            addDeal = new T_BS_RISK_SUBMIT_CONTENT_DEAL();
                            addDeal.ID = Guid.NewGuid();
                            addDeal.ORG_ID = item.ORG_ID;
                            addDeal.RISK_SUBMIT_ID = item.RISK_SUBMIT_ID;
                            addDeal.RISK_SUBMIT_NOTICE_ID = item.RISK_SUBMIT_NOTICE_ID;
                            addDeal.RISK_SUBMIT_NOTICE_PERSON_ID = item.RISK_SUBMIT_NOTICE_PERSON_ID;
                            addDeal.RISK_SUBMIT_CONTENT_ID = item.ID;
                            addDeal.CODE = item.CODE + "_" + iCount.ToString();
                            // The notice-title prefix is removed so the deal name and the task
                            // title show only the hazard text.
                            addDeal.NAME = item.NAME.Replace("隐患整改通知：", "");
                            addDeal.QUESTION_LEVEL = item.QUESTION_LEVEL;
                            addDeal.DEALSITUATION = (int)DealSituation.整改未落实;
                            addDeal.DEAL_USER_ID = item.DEAL_USER_ID;
                            addDeal.ACTUAL_DEAL_USER_ID = item.ACTUAL_DEAL_USER_ID;
                            addDeal.CHECK_USER_ID = item.CHECK_USER_ID;
                            addDeal.REMARK = item.REMARK;

                            listContentDeal.Add(addDeal);

                            // The task is due at the earlier of the two times; if dtEnd is five
                            // days away and LastDateUser is two days away, the task uses
                            // LastDateUser.
                            var dtEndItem = (item.LastDateUser.HasValue && dtEnd > item.LastDateUser.Value) ? item.LastDateUser.Value : dtEnd;
                            // DEAL_USER_ID must be set and Nav_UserDeal loaded, otherwise this
                            // line throws and nothing is committed.
                            T_FM_NOTIFICATION_TASK noticeTask = NotificationTaskService.InsertUserNoticeTaskModel("指定整改落实人：" + addDeal.NAME, item.ID, entity.ORG_ID, item.DEAL_USER_ID.Value, item.Nav_UserDeal.NAME, dtNow, dtEndItem, 0, "BS049");

                            noticeTask.CREATE_TIME = dtNow;
                            listNoticeDeal.Add(noticeTask);

                        }
                    }

                    T_FM_NOTIFICATION_TASK task = null;
                    // The caller's own task is looked up by NoticePersonId; when it is found, only
                    // its status, task time and modifier columns are written.
                    GetEntityTask(NoticePersonId, ref task);

                    // The notice-person record, the new deal records, every item in the narrowed
                    // list (including those whose flag changed but which did not reach YHQR) and
                    // the new tasks are all saved in this single commit call.
                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit(entity);
                        if (listContentDeal.Count > 0)
                            BantchSaveEntity(listContentDeal);
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                            BantchSaveEntity(listRiskSubminContentl);
                        if (listNoticeDeal != null && listNoticeDeal.Any())
                            BantchSaveEntity(listNoticeDeal);
                        if (task != null)
                            UpdateEntityNoCommit(task, e => e.NOTICE_STATUS, e => e.TASK_DT, e => e.MODIFIER_ID);
                    }
                        );
                }
                else
                {
                    // The reason is checked before any item is modified.
                    if (string.IsNullOrEmpty(filter.Parameter3))
                    {
                        throw new Exception("请填写驳回意见！");
                    }

                    // This filter runs on the full loaded list. It selects the caller's items that
                    // the handler has confirmed and the checker has not, so an item already
                    // accepted by the checker is never reopened.
                    var listContent = entity.Nav_ListRiskSubmitContent.FindAll(e => e.CHECK_USER_ID == LoginID && e.ISDEALUSERCHECK && !e.ISCHECKERCHECK);
                    List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new List<T_FM_NOTIFICATION_TASK>();

                    T_FM_NOTIFICATION_TASK addNotice = null;
                    int iCount = 0;

                    // The organization comes from filter.OrgId, not from the record, and must be
                    // non-null.
                    var endDt1 = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.Default, filter.OrgId.Value, DateTime.Now, null, null, null);

                    Guid? dealUserId = default(Guid?);
                    var dealUserName = string.Empty;
                    listContent.ForEach(item =>
                    {
                        item.ISCHECKERCHECK = false;
                        item.CHECK_USER_REFUSED_REASON = filter.Parameter3;
                        item.RiskContentState = (int)RiskContentState.已开启;
                        // The rejection goes back to the item's creator, or to the handler when no
                        // creator is recorded; in that case DEAL_USER_ID must be set.
                        dealUserId = item.CREATER_ID == null ? item.DEAL_USER_ID.Value : item.CREATER_ID.Value;
                        // The user is looked up separately for each item; if no user is found, the
                        // task is created with a null name.
                        dealUserName = GetEntity<T_FM_USER>(dealUserId.Value)?.NAME;
                        addNotice = NotificationTaskService.InsertUserNoticeTaskModel(entity.NAME, item.ID, entity.ORG_ID, dealUserId.Value, dealUserName, DateTime.Now, endDt1, 0, "BS042");
                        listNoticeDeal.Add(addNotice);

                        iCount++;
                    });

                    T_FM_NOTIFICATION_TASK task = null;
                    GetEntityTask(NoticePersonId, ref task);

                    UnifiedCommit(() =>
                    {
                        // If no item matched, no content is updated and no task is added, but the
                        // caller's task is still updated.
                        if (listContent != null)
                            BantchUpdateEntityNoCommit(listContent);
                        if (listNoticeDeal.Count > 0)
                            BantchSaveEntityNoCommit(listNoticeDeal);
                        if (task != null)
                            UpdateEntityNoCommit(task, e => e.NOTICE_STATUS, e => e.TASK_DT, e => e.MODIFIER_ID);
                    }
                        );
                }
                return true;
            });
        }
        #endregion

        #region 验收（老） CheckerCheckOld
        /// <summary>
        /// 验收
        /// </summary>
        /// <param name="filter">参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("CheckerCheckOld")]
        public JsonActionResult<bool> CheckerCheckOld([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                var id = new Guid(filter.Keyword);
                var dtNow = DateTime.Now;
                // Only handler navigations are loaded here, because the accept branch needs
                // handler names and the reject branch loads its own content.
                var entity = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.ID == id, e => e.Nav_ListRiskSubmitContent, e => e.Nav_ListRiskSubmitContent.Select(r => r.Nav_UserDeal));
                var LoginID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                // Only the first item is checked here; later items are checked inside the loop
                // below.
                if (!entity.Nav_ListRiskSubmitContent.Any() || entity.Nav_ListRiskSubmitContent[0].CHECK_USER_ID != LoginID)
                {
                    throw new Exception("只有验收人才能验收！");
                }
                var NoticePersonId = new Guid(filter.Parameter1);


                if (filter.Parameter2 == "10")
                {
                    entity.OPERATETYPE = OperateType.Accept;
                    List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new List<T_FM_NOTIFICATION_TASK>();
                    var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;

                    List<Guid> ListNoticeAll = new List<Guid>();
                    List<string> ListNoticeAllNAME = new List<string>();
                    // This uses a different task type from CheckerCheck, so the due time can
                    // differ.
                    var dtEnd = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.TypeAPIBSRISK_SUBMIT_11, entity.ORG_ID.Value, DateTime.Now, null, null, null);

                    listRiskSubminContentl.ForEach(item =>
                    {
                        item.RiskContentState = (int)RiskContentState.AwaitingVerification;
                        // On accept the reason is optional, and an empty one clears any previous
                        // reason.
                        if (!string.IsNullOrEmpty(filter.Parameter3))
                        {
                            item.CHECK_USER_REFUSED_REASON = filter.Parameter3;
                        }
                        else
                        {
                            item.CHECK_USER_REFUSED_REASON = null;
                        }

                        if (item.CHECK_USER_ID == LoginID)
                        {
                            item.ISCHECKERCHECK = true;
                        }
                        else
                        {
                            // Throwing here aborts the whole request before UnifiedCommit, so the
                            // state changes already made to earlier items are not saved.
                            throw new Exception("只有验收人才能验收！");
                        }

                        // Each distinct handler is added once, with a task due by the item that
                        // added him.
                        if (!ListNoticeAll.Contains(item.DEAL_USER_ID.Value))
                        {
                            ListNoticeAll.Add(item.DEAL_USER_ID.Value);
                            ListNoticeAllNAME.Add(item.Nav_UserDeal.NAME);


                            // The task points at the notice-person record rather than the item,
                            // and its due time is the earlier of LastDateUser and dtEnd.
                            listNoticeDeal.Add(NotificationTaskService.InsertUserNoticeTaskModel(
                                 "整改责任人确认：" + entity.NAME.Replace("隐患整改通知：", ""),
                            entity.ID,
                            entity.ORG_ID,
                            item.DEAL_USER_ID.Value,
                            item.Nav_UserDeal.NAME,
                               dtNow,
                            (item.LastDateUser.HasValue && item.LastDateUser.Value < dtEnd) ? item.LastDateUser.Value : dtEnd, 0, "BS042_SHOWPRINT"));
                        }
                    });

                    T_FM_NOTIFICATION_TASK task = null;
                    GetEntityTask(NoticePersonId, ref task);

                    // The record, all items and the handler tasks are saved together with the
                    // caller's task update.
                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit(entity);
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                            BantchSaveEntity(listRiskSubminContentl);
                        if (listNoticeDeal != null && listNoticeDeal.Any())
                            BantchSaveEntity(listNoticeDeal);
                        if (task != null)
                            UpdateEntityNoCommit(task, e => e.NOTICE_STATUS, e => e.TASK_DT, e => e.MODIFIER_ID);
                    }
                    );
                }
                else
                {
                    if (string.IsNullOrEmpty(filter.Parameter3))
                    {
                        throw new Exception("请填写驳回意见！");
                    }
                    // One new serial of code type 5 is requested for the record's organization,
                    // and the result is split on commas.
                    SystemCodeFilter codefilter = new SystemCodeFilter();
                    codefilter.CodeType = 5;
                    codefilter.Count = 1;
                    codefilter.OrgId = entity.ORG_ID;
                    string strCode = CodeRuleService.NewGenSerial(codefilter);
                    string[] aryCode = strCode.Split(',');

                    // A single content row of this notice person is loaded with its user. On
                    // rejection only its reason changes; its state and check flags stay as they
                    // were.
                    var content = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_NOTICE_PERSON_ID == entity.ID, e => e.Nav_User);
                    content.CHECK_USER_REFUSED_REASON = filter.Parameter3;

                    var dtEnd1 = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.Default, entity.ORG_ID.Value, DateTime.Now, null, null, null);

                    // The rejection task goes to the content's USER_ID, not to the handler, and is
                    // due at the default task type's end time.
                    T_FM_NOTIFICATION_TASK taskAdd = NotificationTaskService.InsertUserNoticeTaskModel(entity.NAME, content.ID, entity.ORG_ID, content.USER_ID.Value, content.Nav_User.NAME, DateTime.Now, dtEnd1, 0, "BS042");

                    T_FM_NOTIFICATION_TASK task = null;
                    GetEntityTask(NoticePersonId, ref task);
                    // The content's reason, the new task and the caller's task update are written
                    // in one commit call.
                    UnifiedCommit(() =>
                    {
                        if (content != null)
                            UpdateEntityNoCommit(content);
                        if (taskAdd != null)
                            UpdateEntityNoCommit(taskAdd);
                        if (task != null)
                            UpdateEntityNoCommit(task, e => e.NOTICE_STATUS, e => e.TASK_DT, e => e.MODIFIER_ID);

                    }
                       );
                }
                return true;
            });
        }
        #endregion
    }
}

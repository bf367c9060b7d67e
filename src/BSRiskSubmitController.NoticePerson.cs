/*
 * Handles the two POST actions for a hazard rectification notice and its content rows.
 * FullUpdateNoticePerson either saves a draft or, on submit, validates every row, moves deadlines
 * to the end of their day, builds one notice per distinct checker and updates the originating
 * task. UserCheckAndSend lets the rectification owner confirm, which marks the rows as awaiting
 * verification and notifies each distinct checker, or reject, which records a reason and sends a
 * new task back. Each path gathers its changes in memory first and then writes them all inside one
 * UnifiedCommit call.
 */
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Transactions;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using System.Collections.Generic;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险辨识与隐患排查提交API
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 隐患整改通知左侧树左侧区域-全量接口
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost("FullUpdateNoticePerson")]
        public JsonActionResult<bool> FullUpdateNoticePerson([FromBody] T_BS_RISK_SUBMIT_NOTICE_PERSON entity)
        {
            // Every validation failure below throws an exception whose message is the text shown
            // for that failure, and nothing is written before the commit.
            return SafeExecute(() =>
            {
                //处理子表信息
                var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;
                // The child rows are detached from the header so that the header and the rows are
                // written separately, the rows through BantchSaveEntity.
                entity.Nav_ListRiskSubmitContent = null;
                if(listRiskSubminContentl == null || listRiskSubminContentl.Count < 1)
                {
                    throw new Exception("隐患通知明细不能为空!");
                }
                // Only the first row's state is checked; if it is already YHQR, the deadlines and
                // notices count as already sent and the call is refused.
                if(listRiskSubminContentl[0].RiskContentState == (int)RiskContentState.YHQR)
                {
                    throw new Exception("该整改信息已经设置过整改期限，并通知相关整改、验收人员，操作失败!");
                }

                // A draft skips all row checks, notices and task updates; it only stores the
                // header and the rows as they are.
                if (entity.OPERATETYPE == OperateType.暂存)
                {
                    //启动数据库事务，确保原子性
                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit(entity);
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                            BantchSaveEntity(listRiskSubminContentl);
                    });
                }
                else
                {

                    //判断是整改明细信息是否都填写完整
                    List<Guid> ListNoticeAll = new();
                    // Kept in step with ListNoticeAll, so the name at each index belongs to the
                    // user ID at the same index.
                    List<string> ListNoticeAllNAME = new();

                    DateTime dtNow = DateTime.Now;
                    // A 1-based row counter, used only in error messages, so the first row is
                    // reported as row 1.
                    int intRecord = 1;
                    foreach (var p in listRiskSubminContentl)
                    {
                        // Check project and project category are required only for rows that have
                        // no CHECK_MAIN_ID.
                        if (p.CHECK_MAIN_ID == null)
                        {
                            if (p.CHECK_PROJECT_ID == null)
                                throw new Exception("请填写行【" + intRecord.ToString() + "】检查项目!");
                            if (p.CHECK_PROJECT_CATEGORY_ID == null)
                                throw new Exception("请填写行【" + intRecord.ToString() + "】检查项目分类!");
                        }
                        if (String.IsNullOrEmpty(p.DEMAND))
                            throw new Exception("请填写行【" + intRecord.ToString() + "】整改建议与措施!");
                        if (p.LastDateUser == null)
                            throw new Exception("请填写行【" + intRecord.ToString() + "】整改期限!");
                        if (p.DEAL_USER_ID == null)
                            throw new Exception("请填写行【" + intRecord.ToString() + "】整改责任人!");
                        if (p.CHECK_USER_ID == null)
                            throw new Exception("请填写行【" + intRecord.ToString() + "】验收人!");
                        // The user deadline is compared with the system deadline before either is
                        // moved to the end of its day.
                        if (p.LastDateUser > p.LastDateSystem)
                            throw new Exception("整改期限【" + p.LastDateUser.ToString() + "】不能大于系统整改期限【" + p.LastDateSystem.ToString() + "】!");
                        // The comparison is against midnight today, so a deadline on today's date
                        // passes and yesterday's fails.
                        if(p.LastDateUser < DateTime.Now.Date)
                            throw new Exception("整改期限【" + p.LastDateUser.ToString() + "】不能小于当天!");
                        // Both IDs are known to be non-null here, so this rejects only the same
                        // person in both roles.
                        if (p.DEAL_USER_ID == p.CHECK_USER_ID)
                        {
                            throw new Exception("行【" + intRecord.ToString() + "】整改责任人和验收人不能同一个人!");
                        }

                        // Each checker is added once, so a checker named on several rows gets a
                        // single notice and their user record is loaded only once.
                        if (p.CHECK_USER_ID != null && !ListNoticeAll.Contains(p.CHECK_USER_ID.Value))
                        {
                            ListNoticeAll.Add(p.CHECK_USER_ID.Value);
                            ListNoticeAllNAME.Add(GetEntity<T_FM_USER>(
                                p.CHECK_USER_ID.Value).NAME);
                        }


                        //修改整改期限
                        p.LastDateUser = p.LastDateUser.Value.Date.AddDays(1).AddSeconds(-1);
                        // Together with the line above, this moves both deadlines to the last
                        // second of their day, e.g. any time on a given day becomes 23:59:59 that
                        // day, after the checks have used the original values.
                        p.LastDateSystem = p.LastDateSystem.Value.Date.AddDays(1).AddSeconds(-1);

                        ++intRecord;
                    }

                    //发出系统通知
                    T_FM_NOTIFICATION_TASK task = null;
                    // GetEntityTask fills task by reference using entity.TaskID and the
                    // BS042_SHOWPRINT code; the commit updates task only if it is non-null
                    // afterwards.
                    GetEntityTask(entity.TaskID, ref task, "BS042_SHOWPRINT");
                    // Builds the notices for the distinct checkers, each starting now and ending
                    // 24 hours later, e.g. sent at 09:00 means due at 09:00 the next day.
                    List<T_FM_NOTIFICATION_TASK> listNotice = NotificationTaskService.InsertUserNoticeTaskModels(entity.NAME, entity.ID, entity.ORG_ID, ListNoticeAll, ListNoticeAllNAME, 
                        dtNow, dtNow.AddHours(24),0,"BS042_SHOWPRINT");

                    listNotice.ForEach(item =>
                    {
                        item.CREATE_TIME = dtNow;//这些消息是同时发出，用同一个时间
                     });

                    //启动数据库事务，确保原子性
                    UnifiedCommit(() =>
                    {
                        // The header, the rows, the new notices and the task status are written in
                        // one unit, so a failure leaves none of them saved.
                        UpdateEntityNoCommit(entity);
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                            BantchSaveEntity(listRiskSubminContentl);
                        if (listNotice != null && listNotice.Any())
                            BantchSaveEntity(listNotice);
                        if (task != null)
                            UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });
                    });
                }

                // Reaching this point means the draft or the submission was committed.
                return true;
            });
        }

        /// <summary>
        /// 验收人确认，风险管控卡和整改通知
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost("UserCheckAndSend")]
        public JsonActionResult<bool> UserCheckAndSend([FromBody] KeywordFilter filter)
        {
            // Keyword carries the notice-person ID, Parameter1 the task ID, Parameter3 a reason
            // and Parameter4 the choice; a malformed GUID string makes new Guid throw.
            return SafeExecute(() =>
            {
                //验收
                Guid RiskSubmitNoticePersonId = new Guid(filter.Keyword);
                //验收人
                var LoginID = AppContext.CurrentSession.UserID;
                Guid taskId = new Guid(filter.Parameter1);

                T_BS_RISK_SUBMIT_NOTICE_PERSON entity = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(RiskSubmitNoticePersonId, "Nav_ListRiskSubmitContent.Nav_UserCheck");
                // This first check looks only at row 0; the loop below repeats it for every row.
                if(!entity.Nav_ListRiskSubmitContent.Any() || entity.Nav_ListRiskSubmitContent[0].DEAL_USER_ID != LoginID)
                {
                    throw new Exception("只有整改责任人才能确认！");
                }
                // Any value other than "1" is handled as a rejection.
                if (filter.Parameter4 == "1")//确认
                {
                    entity.OPERATETYPE = OperateType.提交;
                    List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new();
                    var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;
                    List<Guid> ListNoticeAll = new();
                    List<string> ListNoticeAllNAME = new();

                    // The latest due time for the checkers' notices comes from the settings of the
                    // result publicity task type for this organisation.
                    DateTime dtEnd = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.隐患整改结果公示, entity.ORG_ID.Value, DateTime.Now);
                    //发出系统通知
                    listRiskSubminContentl.ForEach(item =>
                    {
                        // Every row moves to AwaitingVerification, whether or not Parameter3 holds
                        // a reason.
                        item.RiskContentState = (int)RiskContentState.AwaitingVerification;//公示
                        if (!String.IsNullOrEmpty(filter.Parameter3))//验收人驳回整改
                        {
                            item.CHECK_USER_REFUSED_REASON = filter.Parameter3;
                        }
                        else//验收人确认整改
                        {
                            item.CHECK_USER_REFUSED_REASON = null;
                        }
                        // One row owned by another user aborts the whole action, and because
                        // nothing is saved before the commit, the edits already made to earlier
                        // rows are discarded.
                        if (item.DEAL_USER_ID == LoginID)
                        {
                            item.ISDEALUSERCHECK = true;
                        }
                        else
                        {
                            throw new Exception("只有整改责任人才能确认！");
                        }
                        // Deduplicates by checker, so each checker gets one notice even when they
                        // check several rows.
                        if (!ListNoticeAll.Contains(item.CHECK_USER_ID.Value))
                        {
                            ListNoticeAll.Add(item.CHECK_USER_ID.Value);
                            ListNoticeAllNAME.Add(item.Nav_UserCheck.NAME);

                            // The title drops the notice prefix, and the due time is the earlier
                            // of the row deadline and dtEnd, e.g. a deadline two days out against
                            // a dtEnd one day out gives dtEnd.
                            listNoticeDeal.Add(NotificationTaskService.InsertUserNoticeTaskModel("验收人确认：" + entity.NAME.Replace("隐患整改通知：", ""), entity.ID, entity.ORG_ID, item.CHECK_USER_ID.Value, item.Nav_UserCheck.NAME, DateTime.Now, item.LastDateUser.HasValue && item.LastDateUser.Value < dtEnd ? item.LastDateUser.Value : dtEnd, 0, "BS042_SHOWPRINT"));
                        }
                    });

                    //更新事任务状态
                    T_FM_NOTIFICATION_TASK? task = null;
                    // Unlike in FullUpdateNoticePerson, no code is passed here; the commit updates
                    // the task only if this leaves it non-null.
                    GetEntityTask(taskId, ref task);

                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit(entity);
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                            BantchSaveEntity(listRiskSubminContentl);
                        if (listNoticeDeal != null && listNoticeDeal.Any())
                            BantchSaveEntity(listNoticeDeal);
                        if (task != null)
                            UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });
                    });
                }
                else //驳回
                {
                    // A rejection is refused unless a reason is given in Parameter3.
                    if (String.IsNullOrEmpty(filter.Parameter3))
                    {
                        throw new Exception("请填写驳回意见！");
                    }
                    // Loads the content row linked to this notice, with its user, to store the
                    // reason and to pick who receives the returned task.
                    T_BS_RISK_SUBMIT_CONTENT content = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_NOTICE_PERSON_ID == entity.ID, "Nav_User");

                    content.DEAL_USER_REFUSED_REASON = filter.Parameter3;

                    // The returned task's due time comes from the settings of the basic task type.
                    DateTime dtNotice = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.基本任务类型, entity.ORG_ID.Value, DateTime.Now);

                    //更新事任务状态
                    T_FM_NOTIFICATION_TASK? task = null;
                    GetEntityTask(taskId, ref task);
                    T_FM_NOTIFICATION_TASK? taskAdd = null;
                    var mainTable = GetEntity<T_BS_RISK_SUBMIT>(entity.RISK_SUBMIT_ID.Value, "Nav_User");
                    //如果是补充信息完善，通知的是集客户
                    if (mainTable.SUBMIT_TYPE == (int)SUBMIT_TYPE.手动上报)
                    {
                        taskAdd = NotificationTaskService.InsertUserNoticeTaskModel("信息完善", entity.RISK_SUBMIT_ID.Value, entity.ORG_ID, mainTable.USER_ID.Value, mainTable.Nav_User.NAME, DateTime.Now, dtNotice,0,"BS061");
                    }
                    else
                    {
                        taskAdd = NotificationTaskService.InsertUserNoticeTaskModel(entity.NAME, content.ID, entity.ORG_ID, content.USER_ID.Value, content.Nav_User.NAME, DateTime.Now, dtNotice,0, "BS042");
                    }

                    // A rejection leaves the notice and the row states unchanged; it saves only
                    // the reason, the new task and the closed task.
                    UnifiedCommit(() =>
                    {
                        if (content != null)
                            UpdateEntityNoCommit(content);
                        if (taskAdd != null)
                            UpdateEntityNoCommit(taskAdd);
                        if (task != null)
                            UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });
                    });
                }
                // Reaching this point means the confirmation or the rejection was committed.
                return true;
            });
        }


    }
}

/*
 * Handles sending a safety check detail result back to its registrant and the registrant's
 * resubmission. GetRejectModel only builds an unsaved reject record keyed to a detail ID. Reject
 * checks the request, flags the detail as being rejected, records who rejected it, builds a notice
 * task for the detail's main check user and writes everything in one UnifiedCommit.
 * GetDetailRejectModel turns a reject record ID into a detail query and returns the detail with
 * that reject record attached. RejectUpdate needs a reject record to exist for the detail, so
 * Reject has to run first; it records whether the result was kept or changed, builds the matching
 * notices, clears the reject flags and updates the task.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices.BS;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 用于封装返回值的类，有代码和错误信息两个属性。
    /// </summary>
    public class ResultDESCREPTION
    {
        public int CODE { set; get; }
        public string NAME { set; get; }
    }

    /// <summary>
    /// 安全检查明细退回
    /// </summary>
    [Route("api/BS/BSSafeCheckDetailReject")]
    public class BSSafeCheckDetailRejectController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_REJECT>
    {
        /// <summary>
        /// Builds notice task entities and looks up tasks; the entities it returns are written by
        /// this controller's own UnifiedCommit calls.
        /// </summary>
        private IFMNotificationTaskService NotificationTaskService { get; set; }

        public BSSafeCheckDetailRejectController(IFMNotificationTaskService notificationTaskService)
        {
            NotificationTaskService = notificationTaskService;
        }

        /// <summary>
        /// Nothing is stored here; the model only gets a fresh ID and the detail ID taken from the
        /// filter.
        /// </summary>
        [HttpPost]
        [Route("GetRejectModel")]
        public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_REJECT> GetRejectModel([FromBody] KeywordFilter filiter)
        {
            return this.SafeExecute(() =>
            {
                T_BS_SAFE_CHECK_DETAIL_REJECT model = new T_BS_SAFE_CHECK_DETAIL_REJECT();

                Guid safeCheckDetailId = System.Guid.Empty;
                // Only the first rule whose Field is "ID" is used and any later rules are ignored;
                // a value that is not GUID text makes the Guid constructor throw.
                foreach (var rule in filiter.FilterGroup.Rules)
                {
                    if (rule.Field == "ID")
                    {
                        safeCheckDetailId = new Guid($"{rule.Value}");
                        break;
                    }
                }

                // Reached when no rule is named "ID" or when the parsed ID is the all-zero GUID.
                if (safeCheckDetailId == System.Guid.Empty)
                {
                    throw new Exception("获取信息失败！");
                }

                model.ID = Guid.NewGuid();
                model.SAFE_CHECK_DETAIL_ID = safeCheckDetailId;

                return model;
            });
        }

        /// <summary>
        ///  退回
        /// </summary>
        [HttpPost]
        [Route("Reject")]
        public JsonActionResult<bool> Reject([FromBody] T_BS_SAFE_CHECK_DETAIL_REJECT entity)
        {
            return this.SafeExecute(() =>
            {
                // Checks run in order (detail ID, reason, attachments, detail exists, not already
                // rejected), so the first failing one decides the error message.
                if (entity.SAFE_CHECK_DETAIL_ID == System.Guid.Empty)
                {
                    throw new Exception("获取传参失败！");
                }
                if (String.IsNullOrEmpty(entity.REASON))
                {
                    throw new Exception("退回原因不能未空！");
                }

                if (entity.Nav_Files == null || !entity.Nav_Files.Any())
                {
                    throw new Exception("请上传退回附件！");
                }

                // 获取检查结果
                T_BS_SAFE_CHECK_DETAIL SafeCheckDetail = GetEntity<T_BS_SAFE_CHECK_DETAIL>(entity.SAFE_CHECK_DETAIL_ID);
                if (SafeCheckDetail == null)
                {
                    throw new Exception("获取退回信息失败！");
                }
                // IS_REJECTING stays true until RejectUpdate clears it, so a detail can have only
                // one open rejection at a time.
                if (SafeCheckDetail.IS_REJECTING)
                {
                    throw new Exception("该检查明细结果已被退回给了登记人，请先直接确认！");
                }

                // The rejecting user is stored on the detail as well as on the reject record;
                // GetDetailRejectModel falls back to this value when the record has no creator.
                SafeCheckDetail.IS_REJECTING = true;
                SafeCheckDetail.USERID_REJECT = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;

                // The parent check ID is copied from the stored detail, not taken from the request
                // body.
                entity.SAFE_CHECK_ID = SafeCheckDetail.SAFE_CHECK_ID;

                // The attachments are detached so the reject record update does not carry the file
                // collection; they are batch saved on their own in the commit below.
                var files = entity.Nav_Files;
                entity.Nav_Files = null;

                entity.CREATER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;

                // 获取检查登记人对象
                T_BS_SAFE_CHECK_DETAIL_USER mainUser = GetEntity<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_DETAIL_ID == entity.SAFE_CHECK_DETAIL_ID && !e.IS_DELETED && e.ISMAINCHECK, "Nav_User");
                // Only the non-deleted row marked ISMAINCHECK counts as the registrant; Nav_User
                // is loaded because the task needs that user's name.
                if (mainUser == null || mainUser.USER_ID == Guid.Empty)
                {
                    throw new Exception("获取检查登记人信息失败！");
                }

                // 待办
                var TaskReject = NotificationTaskService.InsertUserNoticeTaskModel(
                    "检查记录确认退回",
                    entity.ID,
                    entity.ORG_ID,
                    mainUser.USER_ID,
                    mainUser.Nav_User.NAME,
                    DateTime.Now,
                    0,
                    "BS069"
                    );

                // 提交
                UnifiedCommit(() =>
                {
                    // The reject record, the flagged detail, the attachments and the new task are
                    // all queued as no-commit writes inside one UnifiedCommit call.
                    if (entity != null) UpdateEntityNoCommit(entity);
                    if (SafeCheckDetail != null) UpdateEntityNoCommit(SafeCheckDetail);
                    if (files != null && files.Any()) BantchSaveEntityNoCommit(files);
                    if (TaskReject != null) UpdateEntityNoCommit(TaskReject);
                });

                return true;
            });
        }

        /// <summary>
        /// The incoming "ID" rule holds a reject record ID, not a detail ID.
        /// </summary>
        [HttpPost]
        [Route("GetDetailRejectModel")]
        public JsonActionResult<T_BS_SAFE_CHECK_DETAIL> GetDetailRejectModel([FromBody] KeywordFilter filiter)
        {
            return this.SafeExecute(() =>
            {
                T_BS_SAFE_CHECK_DETAIL safeCheckDetail = null;
                T_BS_SAFE_CHECK_DETAIL_REJECT modelReject = null;
                Guid ID = Guid.Empty;
                foreach (var rule in filiter.FilterGroup.Rules)
                {
                    if (rule.Field == "ID")
                    {
                        // For example, if reject record R points to detail D, the rule value is
                        // changed from R to D, so the same filter then loads detail D. Unlike
                        // GetRejectModel this loop does not stop, so every "ID" rule is rewritten.
                        ID = new Guid($"{rule.Value}");
                        if (ID == Guid.Empty)
                        {
                            throw new Exception("获取信息失败！");
                        }

                        // 获取退回对象
                        modelReject = GetEntity<T_BS_SAFE_CHECK_DETAIL_REJECT>(ID, "Nav_Files.Nav_ImgFile.Nav_File");
                        if (modelReject == null)
                        {
                            throw new Exception("获取退回信息失败！");
                        }

                        // 替换到检查明细ID
                        rule.Value = modelReject.SAFE_CHECK_DETAIL_ID;
                    }
                }

                // 不加载退回对象
                var include = filiter.Include.ToList();
                // Includes starting with "Nav_Reject" are removed so the detail query does not
                // load its reject navigation; the reject record already loaded with its file chain
                // is attached by hand below. The i-- keeps the index on the item that moved into
                // the removed slot; for ["Nav_Reject", "Nav_RejectX", "Nav_User"] both reject
                // entries are removed and "Nav_User" is kept.
                for (int i = 0; i < include.Count; i++)
                {
                    if (include[i].StartsWith("Nav_Reject"))
                    {
                        include.Remove(include[i]);
                        i--;
                    }
                }
                filiter.Include = include;

                // 获取检查结果对象
                safeCheckDetail = GetEntity<T_BS_SAFE_CHECK_DETAIL>(null, filiter);
                if (safeCheckDetail == null)
                {
                    throw new Exception("获取检查结果信息失败！");
                }

                // 重新排序登记人员
                if (safeCheckDetail != null && safeCheckDetail.Nav_ListCheckDetailUser != null)
                {
                    // Sorting a bool in descending order puts the main check user (true) first,
                    // and the order among the others is kept.
                    safeCheckDetail.Nav_ListCheckDetailUser = safeCheckDetail.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                }

                // 赋值退回人、申请退回人
                safeCheckDetail.Nav_Reject = modelReject;
                // The person shown is the record's creator, or else the detail's stored rejecting
                // user; if neither is set, Nav_User is left as loaded.
                var CreaterID = modelReject.CREATER_ID;
                if (!CreaterID.HasValue) CreaterID = safeCheckDetail.USERID_REJECT;
                if (CreaterID.HasValue)
                {
                    modelReject.Nav_User = GetEntity<NORNEZA.BaseData.Domain.Entities.FM.T_FM_USER>(CreaterID.Value);
                }

                // Display text for question levels is filled in only for web requests; a level of
                // zero or below gets empty text instead of an enum description.
                if (DataHelper.GetRequestType(Request.Headers) == RequestType.Web)
                {
                    if (safeCheckDetail.Nav_ListCheckDetailQuestion != null && safeCheckDetail.Nav_ListCheckDetailQuestion.Any())
                    {
                        safeCheckDetail.Nav_ListCheckDetailQuestion.ForEach(e =>
                        {
                            if (e.Nav_Question != null)
                            {
                                if (e.Nav_Question.QUESTION_LEVEL > 0)
                                {
                                    e.Nav_Question.QUESTION_LEVEL_SHOW = e.Nav_Question.QUESTION_LEVEL.GetDescription();
                                }
                                else
                                {
                                    e.Nav_Question.QUESTION_LEVEL_SHOW = "";
                                }
                            }
                        });
                    }
                }

                return safeCheckDetail;
            });
        }

        /// <summary>
        ///  重新提交
        /// </summary>
        [HttpPost]
        [Route("RejectUpdate")]
        public JsonActionResult<bool> RejectUpdate([FromBody] T_BS_SAFE_CHECK_DETAIL entity)
        {
            // TaskID identifies the notice task being handled and is needed both when the task is
            // closed off and on the early exit below.
            return this.SafeExecute(() =>
            {
                if (entity.TaskID == Guid.Empty)
                {
                    throw new Exception("获取待办信息失败，请刷新后再试！");
                }

                // 获取退回对象
                var Reject = GetEntity<T_BS_SAFE_CHECK_DETAIL_REJECT>(e => e.SAFE_CHECK_DETAIL_ID == entity.ID);
                T_FM_NOTIFICATION_TASK Task = null;

                // 判断当前待办是否已处理，或无权限处理
                if (Reject.RESULT != 0)
                {
                    // A reject record with a non-zero RESULT has already been answered; the task
                    // is fetched and committed on its own before the exception, so that task
                    // update is saved even though the resubmission is refused.
                    Task = NotificationTaskService.GetEntityTask(entity.TaskID, "BS069_SHOWPRINT", 1);
                    UnifiedCommit(() =>
                    {
                        if (Task != null) UpdateEntityNoCommit(Task);
                    });
                    throw new Exception("该退回单已处理【处理结果：" + Reject.RESULT.GetDescription() + "】，请勿重新操作！");
                }

                // 修改明细检查本质原因
                var listCheckDetailReason = entity.Nav_ListCheckDetailReason;
                // The posted reasons are detached so the detail update does not carry them; they
                // are batch saved separately in the final commit.
                entity.Nav_ListCheckDetailReason = null;

                // 获取之前的检查结果
                var listQuestionOld = GetEntities<T_BS_SAFE_CHECK_DETAIL_QUESTION>(e => e.SAFE_CHECK_DETAIL_ID == entity.ID && !e.IS_DELETED);
                // Only one stored question row and one posted non-deleted question row are
                // supported; more than one on either side is refused.
                if (listQuestionOld == null || !listQuestionOld.Any())
                {
                    throw new Exception("获取之前的检查结果失败！");
                }
                if (listQuestionOld.Count() > 1)
                {
                    throw new Exception("此功能只支持单一检查结果！");
                }
                var ResultOld = listQuestionOld.ToList()[0];

                if (entity.Nav_ListCheckDetailQuestion == null || !entity.Nav_ListCheckDetailQuestion.Any())
                {
                    throw new Exception("请选择检查结果！");
                }
                var listResult = entity.Nav_ListCheckDetailQuestion.Where(e => !e.IS_DELETED);
                if (listResult.Count() > 1)
                {
                    throw new Exception("检查结果只能1个！");
                }
                var Result = listResult.ToList()[0];

                // The code treats this fixed question ID as the result with no problem found, and
                // any other question ID as a problem result.
                if (Result.SAFE_CHECK_QUESTION_ID == new Guid("55555555-5555-5555-5555-555555555555"))
                {
                    // 检查明细结果类型：合格（未勾选【隐患问题】的任何问题）
                    entity.CHECKRESULT = (int)MS.Domain.Enums.CHECKRESULTEnum.未发现问题;
                }
                else
                {
                    // 检查明细结果类型：不合格（已勾选【隐患问题】的任一问题
                    entity.CHECKRESULT = (int)MS.Domain.Enums.CHECKRESULTEnum.问题;
                }
                if (entity.CHECKRESULT == 0) throw new Exception("请选择问题描述！");
                // A problem result needs a location; a no-problem result does not.
                if (entity.CHECKRESULT == (int)MS.Domain.Enums.CHECKRESULTEnum.问题 && string.IsNullOrEmpty(entity.ADDRESS)) throw new Exception("请输入隐患地点！");

                // 保持原样
                if (ResultOld.SAFE_CHECK_QUESTION_ID == Result.SAFE_CHECK_QUESTION_ID)
                {
                    // The same question ID as before means the result is kept, and a different ID
                    // means it changed; this RESULT value then selects both the notices and
                    // whether the old question row is rewritten.
                    Reject.RESULT = MS.Domain.Enums.RejectResult.OutletKeepGoing;
                }
                else
                {
                    Reject.RESULT = MS.Domain.Enums.RejectResult.Change;
                }

                List<T_FM_NOTIFICATION_TASK> listTaskToday = new List<T_FM_NOTIFICATION_TASK>();
                // The parent check is loaded only for its CODE, which goes into the notice titles
                // together with the detail's ROW_NO.
                var safeCheckObj = GetEntity<T_BS_SAFE_CHECK>(entity.SAFE_CHECK_ID);
                if (Reject.RESULT == MS.Domain.Enums.RejectResult.OutletKeepGoing)
                {
                    // When the result is kept, only the user stored as USERID_REJECT on the posted
                    // detail is notified.
                    var userIDReject = entity.USERID_REJECT;
                    var userReject = GetEntity<NORNEZA.BaseData.Domain.Entities.FM.T_FM_USER>(userIDReject.Value);
                    // 单次待办
                    listTaskToday.Add(NotificationTaskService.InsertUserNoticeTaskModel(
                        "检查退回结果保持不变【编号：" + safeCheckObj.CODE + "，序号：" + entity.ROW_NO + "】",
                        entity.ID,
                        entity.ORG_ID,
                        userReject.ID,
                        userReject.NAME,
                        DateTime.Now,
                        2,
                        "")
                        );
                }
                else
                {
                    // 获取本人以外的检查人
                    var listMain = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_DETAIL_ID == Reject.SAFE_CHECK_DETAIL_ID && !e.IS_DELETED && e.SAFECHECKSTATE == (int)SafeCheckDetailUserState.检查结束 && e.ISMAINCHECK == false && e.USER_ID != entity.CREATER_ID, null, "Nav_User");
                    // When the result changes, the other check users on this detail are notified:
                    // those who finished checking, are not the main check user and are not the
                    // posted detail's creator.
                    if (listMain != null && listMain.Any())
                    {
                        List<Guid> listUserID = new List<Guid>();
                        List<string> listUserName = new List<string>();
                        listMain.ForEach(e =>
                        {
                            // Duplicates are dropped by user ID, so the ID and name lists stay
                            // aligned index for index; rows for users A, B, A give IDs [A, B] and
                            // names [A's name, B's name].
                            if (listUserID.Contains(e.USER_ID)) return;
                            listUserID.Add(e.USER_ID);
                            listUserName.Add(e.Nav_User.NAME);
                        });

                        // 创建变更任务
                        listTaskToday.AddRange(NotificationTaskService.InsertUserNoticeTaskModels(
                            "检查明细结果修改【编号：" + safeCheckObj.CODE + "，序号：" + entity.ROW_NO + "】",
                            entity.ID,
                            entity.ORG_ID,
                            listUserID,
                            listUserName,
                            DateTime.Now,
                            2,
                            "")
                            );
                    }
                }

                // Clearing the flags set by Reject lets this detail be rejected again later.
                entity.IS_REJECTING = false;
                entity.USERID_REJECT = null;

                // 修改检查结果
                if (Reject.RESULT == MS.Domain.Enums.RejectResult.Change) ResultOld.SAFE_CHECK_QUESTION_ID = Result.SAFE_CHECK_QUESTION_ID;
                // The posted question rows are detached and never saved. On a change the stored
                // row is updated in place, so an old row pointing to question Q1 now points to Q2.
                entity.Nav_ListCheckDetailQuestion = null;

                // The task fetched here is written in the same commit as the resubmission.
                Task = NotificationTaskService.GetEntityTask(entity.TaskID, "BS069_SHOWPRINT", -1);

                // 提交
                UnifiedCommit(() =>
                {
                    if (entity != null) UpdateEntityNoCommit(entity);

                    // The reject record is always updated, because its RESULT was set above; the
                    // old question row is only written when the result changed.
                    UpdateEntityNoCommit(Reject);

                    if (Reject.RESULT == MS.Domain.Enums.RejectResult.Change) UpdateEntityNoCommit(ResultOld);

                    if (listTaskToday != null && listTaskToday.Any()) BantchSaveEntityNoCommit(listTaskToday);

                    if (listCheckDetailReason != null && listCheckDetailReason.Any())
                    {
                        BantchSaveEntityNoCommit(listCheckDetailReason);
                    }

                    if (Task != null) UpdateEntityNoCommit(Task);
                });

                return true;
            });
        }
    }
}

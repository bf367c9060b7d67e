/*
 * Moves an approval forward one node per decision. The approval is found by its own ID or by its
 * business record. The current node is marked agreed or rejected and that approver's open task is
 * closed. Then the approval goes to the next waiting node with a new task, is returned, or passes.
 * All writes for one decision are queued inside one UnifiedCommit call. When the approval passes,
 * the business step chosen by the callback route runs inside that same call. GetApproject records
 * a return the same way but leaves saving to its caller.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services.Services.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Domain.Enums.BS;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BaseData.Services.DomainServices
{
    /// <summary>
    /// 审批回调：记录审批人的决定，完成其待办，交给下一审批人；审批通过时执行回调路由的业务步骤（与审批在同一提交中）
    /// </summary>
    public class PFApproveCallBackService : IPFApproveCallBackService
    {
        private readonly BaseSqlRepository repository;
        private readonly IFMNotificationTaskService notificationTaskService;
        private readonly IBSOperateLogService operateLogService;
        private readonly Dictionary<string, Action<T_PF_APPROVE>> steps;

        public PFApproveCallBackService(BaseSqlRepository repository, IFMNotificationTaskService notificationTaskService, IBSOperateLogService operateLogService)
        {
            this.repository = repository;
            this.notificationTaskService = notificationTaskService;
            this.operateLogService = operateLogService;
            // Maps a callback route to the business step run once the approval has passed. Several
            // route variants share one step. A route missing here still records the decision but
            // runs no step. Lookup uses the dictionary's default case-sensitive string comparison,
            // so the route must match exactly.
            steps = new Dictionary<string, Action<T_PF_APPROVE>>
            {
                ["BS/BSSafeCheck/CheckPlanAuditEnd"] = CheckPlanApproved,
                ["BS/BSSafeCheck/CheckPlanAuditEndNew"] = CheckPlanApproved,
                ["BS/BSSafeCheck/CheckAuditEnd"] = CheckAudited,
                ["BS/BSSafeCheck/CheckAuditEndNew"] = CheckAudited,
                ["BS/BSRiskSubmit/Notice"] = NoticeApproved,
                ["BS/BSRiskSubmit/NoticeNew"] = NoticeApproved,
                ["BS/BSRiskSubmit/NoticeBack"] = NoticeApproved,
                ["BS/BSRiskSubmit/DealEnd"] = DealApproved,
                ["BS/BSRiskSubmit/DealEndNew"] = DealApproved,
                ["BS/BSRiskSubmit/DealBack"] = DealApproved,
                ["BS/BSRiskSubmitContentTemp/ApproveBackBS048"] = TempApproved,
                ["BS/BSRiskSubmitDelayApply/DealEnd"] = DelayApproved,
                ["BS/BSRiskSubmitDelayApply/DealEndNew"] = DelayApproved,
            };
        }

        public bool CallBack(string route, string id)
        {
            // This path always records agreement. The id may be the approval ID or its business
            // record's ID, and new Guid throws FormatException for text that is not a GUID.
            // Failures surface as exceptions, so whenever the method returns, it returns true.
            Decide(route, Find(new Guid(id)), true);
            return true;
        }

        public bool CallBackNew(string route, T_PF_APPROVE entity, bool isSendNext, Action<T_PF_APPROVE, object> action = null)
        {
            // Find already falls back to the business record, so entity.ID may match an approving
            // approval by DATA_ID before entity.DATA_ID is tried.
            var approve = Find(entity.ID) ?? Find(entity.DATA_ID);
            // Only a STATUS equal to Returned (0) counts as a return. Any other value, for example
            // Approving (10) or Passed (20), is treated as agreement.
            Decide(route, approve, entity.STATUS != FMFlowPermitService.Returned);
            // Runs after Decide's commit call, outside it, and receives the approval with its
            // updated STATUS. The second argument is always null.
            action?.Invoke(approve, null);
            return true;
        }

        public bool GetApproject(T_PF_APPROVE entity, ref T_PF_APPROVE modelApp, ref List<T_PF_APPROVE_DETAIL> listAppDetail, ref T_FM_NOTIFICATION_TASK taskFinish, ref string msg)
        {
            var approve = Find(entity.ID) ?? Find(entity.DATA_ID);
            // Unlike Decide, a missing or non-approving approval is reported through msg and false
            // rather than an exception. Record can still throw when there is no current node or
            // the current user is not its approver.
            if (approve == null || approve.STATUS != FMFlowPermitService.Approving)
            {
                msg = "未找到审批中的审批信息";
                return false;
            }
            var details = Details(approve);
            // taskFinish is null when the approver has no open task. The current node becomes
            // rejected and no next node is made current, so saving modelApp and listAppDetail ends
            // the flow at this node.
            taskFinish = Record(approve, details, false);
            approve.STATUS = FMFlowPermitService.Returned;
            modelApp = approve;
            listAppDetail = details;
            return true;
        }

        /// <summary>
        /// 审批：按审批 ID，否则按业务单据找审批中的（最新一条）
        /// </summary>
        private T_PF_APPROVE Find(Guid id)
        {
            // A match on ID wins whatever its status. Only the DATA_ID fallback is limited to
            // approvals still Approving, and it takes the newest by CREATE_TIME when a record was
            // submitted more than once.
            return repository.Query<T_PF_APPROVE>(e => e.ID == id, null, null).FirstOrDefault()
                ?? repository.Query<T_PF_APPROVE>(e => e.DATA_ID == id && e.STATUS == FMFlowPermitService.Approving, null, null).OrderByDescending(e => e.CREATE_TIME).FirstOrDefault();
        }

        private List<T_PF_APPROVE_DETAIL> Details(T_PF_APPROVE approve)
        {
            // Ordered by NUM so that Decide's search for the next waiting node picks the
            // lowest-numbered one.
            return repository.Query<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == approve.ID, null, null).OrderBy(e => e.NUM).ToList();
        }

        /// <summary>
        /// 记录当前节点的决定并完成当前审批人的待办；只有当前节点的审批人能决定
        /// </summary>
        private T_FM_NOTIFICATION_TASK Record(T_PF_APPROVE approve, List<T_PF_APPROVE_DETAIL> details, bool agree)
        {
            // Both checks throw before anything is saved, so a refused decision leaves the
            // approval unchanged.
            var current = details.FirstOrDefault(e => e.IS_CURRENT) ?? throw new Exception("审批没有当前节点");
            if (current.APPROVE_USER_ID != AppContext.CurrentSession.UserID)
                throw new Exception("当前用户不是该节点的审批人");
            current.IS_CURRENT = false;
            current.NODE_APPROVE_STATUS = (int)(agree ? EnumApproveNodeStatus.Agree : EnumApproveNodeStatus.Reject);
            current.NODE_APPROVE_TIME = DateTime.Now;
            // Only an open task (NOTICE_STATUS 0) of this approval for this approver is taken. The
            // entity GetEntityTask returns is what the caller saves, and null means there was
            // nothing to close.
            var task = repository.Query<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == approve.ID && e.USER_ID == current.APPROVE_USER_ID && e.NOTICE_STATUS == 0, null, null).FirstOrDefault();
            return task == null ? null : notificationTaskService.GetEntityTask(task.ID);
        }

        private void Decide(string route, T_PF_APPROVE approve, bool agree)
        {
            if (approve == null || approve.STATUS != FMFlowPermitService.Approving)
                throw new Exception("未找到审批中的审批信息");
            var details = Details(approve);
            var tasks = new List<T_FM_NOTIFICATION_TASK> { Record(approve, details, agree) };
            // Record has already marked the current node Agree, so it is not picked again.
            // Example: nodes NUM 1 (current), 2 and 3 are waiting. Agreement at node 1 makes node
            // 2 current. Agreement at node 3 finds no waiting node, and the approval passes.
            var next = agree ? details.FirstOrDefault(e => e.NODE_APPROVE_STATUS == (int)EnumApproveNodeStatus.Wait) : null;
            if (!agree)
                approve.STATUS = FMFlowPermitService.Returned;
            else if (next != null)
            {
                next.IS_CURRENT = true;
                // First throws when the next node's approver no longer exists, which aborts the
                // decision before the commit call.
                var user = repository.Query<T_FM_USER>(e => e.ID == next.APPROVE_USER_ID, null, null).First();
                // The next approver's deadline uses the default task type, counted from now, for
                // the approval's organisation.
                tasks.Add(FMFlowPermitService.ApproverTask(notificationTaskService, approve, user, notificationTaskService.GetTaskEndTime(FMTASKTYPE.Default, approve.ORG_ID ?? Guid.Empty, DateTime.Now)));
            }
            else
                approve.STATUS = FMFlowPermitService.Passed;
            repository.UnifiedCommit(() =>
            {
                repository.Save(new[] { approve });
                repository.Save(details);
                // Record returns null when the approver had no open task, so nulls are dropped
                // before saving.
                repository.Save(tasks.Where(e => e != null));
                // The business step runs only on the final agreement, never on a return or on a
                // hand-off to the next node.
                if (approve.STATUS == FMFlowPermitService.Passed && steps.TryGetValue(route, out var step))
                    step(approve);
            });
        }

        #region 审批通过后的业务步骤

        /// <summary>
        /// 检查计划审批通过：计划归档，每个检查人收到下发确认的待办（BS032_SHOWPRINT，sendCheck 完成），
        /// 主检查人另收到检查登记的待办（BS057，登记结果时完成）
        /// </summary>
        private void CheckPlanApproved(T_PF_APPROVE approve)
        {
            var check = repository.Query<T_BS_SAFE_CHECK>(e => e.ID == approve.DATA_ID, null, null).First();
            check.STATUSPLAN = (int)BSStatusPlanEnum.已归档;
            check.IS_AUDITED = true;
            repository.Save(new[] { check });
            // Rows are made distinct by USER_ID, so a person listed on several detail rows gets
            // one task of each kind. DistinctBy keeps the first row per user, so ISMAINCHECK below
            // is read from that row.
            var users = repository.Query<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == check.ID && !e.IS_DELETED, null, new[] { "Nav_User" })
                .ToList().DistinctBy(e => e.USER_ID).ToList();
            var now = DateTime.Now;
            // The deadline is computed for the safety check table task type and also takes the
            // plan's LIMITDATETIME.
            var endTime = notificationTaskService.GetTaskEndTime(FMTASKTYPE.安全检查表, check.ORG_ID ?? Guid.Empty, now, null, check.LIMITDATETIME);
            repository.Save(users.Select(e => notificationTaskService.InsertUserNoticeTaskModel(check.NAME, check.ID, check.ORG_ID, e.USER_ID, e.Nav_User?.NAME, now, endTime, 0, "BS032_SHOWPRINT")));
            // The register task's title comes from the plan name by a text substitution plus a
            // suffix. Only users flagged ISMAINCHECK receive it.
            var register = check.NAME.Replace("任务表", "记录表") + "-检查登记";
            repository.Save(users.Where(e => e.ISMAINCHECK).Select(e => notificationTaskService.InsertUserNoticeTaskModel(register, check.ID, check.ORG_ID, e.USER_ID, e.Nav_User?.NAME, now, endTime, 0, "BS057")));
        }

        /// <summary>
        /// 检查审核通过：有问题（检查结果高于"未发现问题"）的检查为不符合，否则为符合；记检查结束
        /// </summary>
        private void CheckAudited(T_PF_APPROVE approve)
        {
            var check = repository.Query<T_BS_SAFE_CHECK>(e => e.ID == approve.DATA_ID, null, null).First();
            // Example: one detail above 未发现问题 is enough for 不符合. Details all at or below it, or no
            // details at all, give 符合.
            var problem = repository.Query<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == check.ID && !e.IS_DELETED && e.CHECKRESULT > (int)CHECKRESULTEnum.未发现问题, null, null).Any();
            check.STATECHECK = problem ? STATECHECK.不符合 : STATECHECK.符合;
            check.IS_AUDITED = true;
            repository.Save(new[] { check });
            // The end-of-check log gets no receivers, so it is a single row created by the current
            // user. UserID.Value throws when the session has no user.
            repository.Save(operateLogService.GetListOperateLog(OPERATEPOINT_Enums.SAFECHECK_END, check.ID, AppContext.CurrentSession.UserID.Value, orgId: check.ORG_ID));
        }

        /// <summary>
        /// 隐患上报审批（BS006，审批的业务单据是整改通知）通过：整改通知告知（告知时间为现在），其隐患按通知责任人（USER_ID，没有时为整改责任人）
        /// 各建一条整改通知人员（OPERATETYPE 暂存），隐患为"已开启"并挂到该人员下，每人收到填写整改通知的待办（BS042，FullUpdateNoticePerson 完成）；
        /// 上报第一次有通知告知时记隐患上报结束
        /// </summary>
        private void NoticeApproved(T_PF_APPROVE approve)
        {
            var notice = repository.Query<T_BS_RISK_SUBMIT_NOTICE>(e => e.ID == approve.DATA_ID, null, null).First();
            var now = DateTime.Now;
            notice.RiskContentState = (int)RiskContentState.已开启;
            notice.NOTICETIME = now;
            var contents = repository.Query<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_NOTICE_ID == notice.ID && !e.IS_DELETED, null, null).ToList();
            var persons = new List<T_BS_RISK_SUBMIT_NOTICE_PERSON>();
            var tasks = new List<T_FM_NOTIFICATION_TASK>();
            var endTime = notificationTaskService.GetTaskEndTime(FMTASKTYPE.Default, notice.ORG_ID ?? Guid.Empty, now);
            // Hazards with neither USER_ID nor DEAL_USER_ID get no person or task and keep their
            // state, though they are still saved below. The rest are grouped so each responsible
            // user gets exactly one person row and one task.
            foreach (var group in contents.Where(e => (e.USER_ID ?? e.DEAL_USER_ID).HasValue).GroupBy(e => (e.USER_ID ?? e.DEAL_USER_ID).Value))
            {
                // CODE numbers persons from 1 in group order. Example: notice code N gives N_1 and
                // N_2 for two users.
                var person = new T_BS_RISK_SUBMIT_NOTICE_PERSON
                {
                    ID = Guid.NewGuid(),
                    CODE = notice.CODE + "_" + (persons.Count + 1),
                    NAME = "隐患整改通知：" + notice.NAME,
                    RISK_SUBMIT_ID = notice.RISK_SUBMIT_ID,
                    USER_ID = group.Key,
                    QUESTION_LEVEL = notice.QUESTION_LEVEL,
                    OPERATETYPE = OperateType.暂存,
                    ORG_ID = notice.ORG_ID,
                };
                persons.Add(person);
                foreach (var content in group)
                {
                    content.RISK_SUBMIT_NOTICE_PERSON_ID = person.ID;
                    content.RiskContentState = (int)RiskContentState.已开启;
                }
                var user = repository.Query<T_FM_USER>(e => e.ID == group.Key, null, null).FirstOrDefault();
                // The task is created from the person row's ID and name, not the notice's.
                tasks.Add(notificationTaskService.InsertUserNoticeTaskModel(person.NAME, person.ID, notice.ORG_ID, group.Key, user?.NAME, now, endTime, 0, "BS042"));
            }
            repository.Save(new[] { notice });
            repository.Save(persons);
            repository.Save(contents);
            repository.Save(tasks);
            // The existence check makes the end-of-submission log a one-time entry, even when
            // further notices of the same submission are approved.
            if (notice.RISK_SUBMIT_ID.HasValue && !repository.Query<T_BS_OPERATE_LOG>(e => e.DATA_ID == notice.RISK_SUBMIT_ID && e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_END, null, null).Any())
                repository.Save(operateLogService.GetListOperateLog(OPERATEPOINT_Enums.RISKSUBMIT_END, notice.RISK_SUBMIT_ID.Value, AppContext.CurrentSession.UserID.Value, orgId: notice.ORG_ID));
        }

        /// <summary>
        /// 整改验收审批（BS043，审批的业务单据是整改记录）通过：隐患整改结束并记隐患整改结束；上报的隐患都已结束（或已终止）时上报归档（ISORDEREND，SUBMIT_STATUS 已归档）
        /// </summary>
        private void DealApproved(T_PF_APPROVE approve)
        {
            var deal = repository.Query<T_BS_RISK_SUBMIT_CONTENT_DEAL>(e => e.ID == approve.DATA_ID, null, null).First();
            var content = repository.Query<T_BS_RISK_SUBMIT_CONTENT>(e => e.ID == deal.RISK_SUBMIT_CONTENT_ID, null, null).First();
            content.RiskContentState = (int)RiskContentState.整改结束;
            repository.Save(new[] { content });
            // A hazard without a submission stops here, with only its own state saved.
            if (!content.RISK_SUBMIT_ID.HasValue)
                return;
            repository.Save(operateLogService.GetListOperateLog(OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_END, content.RISK_SUBMIT_ID.Value, AppContext.CurrentSession.UserID.Value, orgId: content.ORG_ID, OperateBillID: content.ID));
            // The current hazard is excluded by ID because its new state is only queued, not yet
            // stored. Hazards in 整改结束 or DELETE count as closed.
            var open = repository.Query<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == content.RISK_SUBMIT_ID && e.ID != content.ID && !e.IS_DELETED
                && e.RiskContentState != (int)RiskContentState.整改结束 && e.RiskContentState != (int)RiskContentState.DELETE, null, null).Any();
            var submit = repository.Query<T_BS_RISK_SUBMIT>(e => e.ID == content.RISK_SUBMIT_ID, null, null).FirstOrDefault();
            // The submission is archived only when no other hazard is open and the submission row
            // exists.
            if (open || submit == null)
                return;
            submit.ISORDEREND = true;
            submit.SUBMIT_STATUS = (int)BS_RISK_SubmitStatus.END;
            repository.Save(new[] { submit });
        }

        /// <summary>
        /// 临时隐患审批（BS048）通过：问题与检查项收入检查库——整改建议或描述与所选问题不同时，取同整改建议同描述的问题（已删除的恢复）或新建，
        /// 没有同检查内容同问题的检查项时新建；临时隐患记为已录入（ISINSERT）
        /// </summary>
        private void TempApproved(T_PF_APPROVE approve)
        {
            var temp = repository.Query<T_BS_RISK_SUBMIT_CONTENT_TEMP>(e => e.ID == approve.DATA_ID, null, new[] { "Nav_CheckQuestion" }).First();
            var question = temp.Nav_CheckQuestion;
            // A question is looked up again only when the temp entry has none, or its DEMAND or
            // DESCREPTION differs from the chosen one.
            if (question == null || question.DEMAND != temp.DEMAND || question.DESCREPTION != temp.DESCREPTION)
            {
                // This search also matches deleted rows, which is why IS_DELETED is reset next. A
                // new question takes the temp entry's organisation.
                question = repository.Query<T_BS_CHECK_QUESTION>(e => e.DEMAND == temp.DEMAND && e.DESCREPTION == temp.DESCREPTION, null, null).FirstOrDefault()
                    ?? new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DEMAND = temp.DEMAND, DESCREPTION = temp.DESCREPTION, ORG_ID = temp.ORG_ID };
                question.IS_DELETED = false;
                repository.Save(new[] { question });
                temp.CHECK_QUESTION_ID = question.ID;
            }
            // Uses CHECK_QUESTION_ID after the possible reassignment above, so the check item
            // links to the question actually kept.
            if (!repository.Query<T_BS_CHECK_MAIN>(e => e.CHECKCONTENT == temp.CHECKCONTENT && e.CHECK_QUESTION_ID == temp.CHECK_QUESTION_ID && !e.IS_DELETED, null, null).Any())
                repository.Save(new[] { new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), CHECKCONTENT = temp.CHECKCONTENT, CHECK_QUESTION_ID = temp.CHECK_QUESTION_ID, ENABLE_STATUS = (int)BSEnableStatusEnum.Enable, ORG_ID = temp.ORG_ID } });
            temp.ISINSERT = true;
            repository.Save(new[] { temp });
        }

        /// <summary>
        /// 延期申请审批（BS046）通过：申请为延期，各明细的隐患整改期限改为申请的期限、回到整改中，明细由隐患的验收人确认（CHCEKUSERID），
        /// 每个验收人收到确认的待办（BS046_CHECK，CheckDetail 完成）
        /// </summary>
        private void DelayApproved(T_PF_APPROVE approve)
        {
            var apply = repository.Query<T_BS_RISK_SUBMIT_DELAY_APPLY>(e => e.ID == approve.DATA_ID, null, null).First();
            apply.OPERARTETYPE = (int)WOPerateTypeEnum.Delay;
            var details = repository.Query<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => e.RISK_SUBMIT_DELAY_APPLY_ID == apply.ID && !e.IS_DELETED, null, new[] { "Nav_SubmitContent.Nav_UserCheck" }).ToList();
            var now = DateTime.Now;
            var endTime = notificationTaskService.GetTaskEndTime(FMTASKTYPE.BSRISKSUBMITDELAY, apply.ORG_ID ?? Guid.Empty, now);
            var tasks = new List<T_FM_NOTIFICATION_TASK>();
            foreach (var detail in details)
            {
                var content = detail.Nav_SubmitContent;
                // A detail without an applied date keeps the hazard's existing deadline.
                content.LastDateUser = detail.LastDateApply ?? content.LastDateUser;
                content.RiskContentState = (int)RiskContentState.EXAMINE;
                detail.CHCEKUSERID = content.CHECK_USER_ID;
                // There is one task per distinct checker, so a checker on several details is
                // notified once. Details whose hazard has no CHECK_USER_ID add no task.
                if (content.CHECK_USER_ID.HasValue && !tasks.Any(e => e.USER_ID == content.CHECK_USER_ID))
                    tasks.Add(notificationTaskService.InsertUserNoticeTaskModel(apply.NAME, apply.ID, apply.ORG_ID, content.CHECK_USER_ID.Value, content.Nav_UserCheck?.NAME, now, endTime, 0, "BS046_CHECK"));
            }
            repository.Save(new[] { apply });
            repository.Save(details);
            // The hazards are reached through the loaded navigation and saved here with their new
            // deadline and state.
            repository.Save(details.Select(e => e.Nav_SubmitContent));
            repository.Save(tasks);
        }

        #endregion
    }
}

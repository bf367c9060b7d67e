/*
 * Starts approvals. Approvers come from explicit users or from the flow's template nodes. Each
 * approval is built with its nodes and a task for the first approver. Then, inside one
 * UnifiedCommit call, the caller's action runs, the approvals are saved and the caller's open task
 * is closed. Approver lookup happens before the commit call, so a missing approver throws before
 * the caller's action runs. PFApproveCallBackService later moves these approvals forward using the
 * same status constants and ApproverTask.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums.BS;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 审批流服务：审批为 T_PF_APPROVE，审批节点为 T_PF_APPROVE_DETAIL，审批人收到待办
    /// </summary>
    public class FMFlowPermitService : IFMFlowPermitService, ICommonService
    {
        /// <summary>审批状态：退回</summary>
        public const int Returned = 0;

        /// <summary>审批状态：审批中</summary>
        public const int Approving = 10;

        /// <summary>审批状态：通过</summary>
        public const int Passed = 20;

        private readonly BaseSqlRepository repository;
        private readonly IFMNotificationTaskService notificationTaskService;

        public FMFlowPermitService(BaseSqlRepository repository, IFMNotificationTaskService notificationTaskService)
        {
            this.repository = repository;
            this.notificationTaskService = notificationTaskService;
        }

        /// <summary>
        /// Returns the repository itself as the unit of work.
        /// </summary>
        public object UnitWork()
        {
            return repository;
        }

        public void InsertApprove(string code, string flowCode, string flowType, Guid dataId, string formCode, Guid? taskId, bool isNew, Action action,
            Guid? approveId, Guid? applyUserId, Dictionary<int, T_FM_USER> approveUsers, Dictionary<int, Guid> approveUserIds, string remark, string taskFormCode,
            Guid? departmentUserId, string title, FMTASKTYPE taskType = FMTASKTYPE.Default, string taskCode = null, DateTime? businessTime = null,
            int taskDays = 0, Guid? billId = null, Guid? taskUserId = null, DateTime? taskEndTime = null, List<Guid> copyUserIds = null)
        {
            // Approvers and the queued approval are built before the commit call, so their
            // failures throw before the action runs.
            var approvers = Approvers(flowCode, departmentUserId, approveUsers, approveUserIds);
            var approval = NewApprove(flowCode, dataId, formCode, taskFormCode, approveId, title, billId, approvers, taskEndTime, taskType);
            // The originating task is closed only if it is still open (NOTICE_STATUS 0).
            // GetEntityTask supplies the entity, and SaveFields writes only its status, time and
            // modifier fields.
            var task = repository.Query<T_FM_NOTIFICATION_TASK>(e => e.ID == taskId && e.NOTICE_STATUS == 0, null, null).Any() ? notificationTaskService.GetEntityTask(taskId.Value) : null;
            repository.UnifiedCommit(() =>
            {
                // The caller's action runs first within the same commit call, so its business
                // changes are saved together with the new approval.
                action?.Invoke();
                approval();
                if (task != null)
                    repository.SaveFields(task, new[] { nameof(task.NOTICE_STATUS), nameof(task.TASK_DT), nameof(task.MODIFIER_ID) });
            });
        }

        public void InsertApproveRisk(List<string> codes, string flowCode, List<Guid> dataIds, string formCode, Guid? taskId, bool isNew, Action action,
            List<string> flowTypes, List<Guid> approveIds, Guid? departmentUserId, string taskFormCode, string remark, List<Guid> departmentIds,
            FMTASKTYPE taskType = FMTASKTYPE.Default, string taskCode = null, DateTime? businessTime = null, int taskDays = 0,
            Guid? NoticeID = null, List<int> QuestionLevel = null, Dictionary<int, List<Guid>> NoticeQuestionLeve = null)
        {
            var approvers = Approvers(flowCode, departmentUserId, null, null);
            // All records share one approver list, resolved once. Each takes the approve ID at its
            // index when approveIds is long enough, otherwise a new one, plus a title with the
            // code at its index. NoticeID, when given, becomes THIRDBILLID of every approval.
            var approvals = dataIds.Select((dataId, i) => NewApprove(flowCode, dataId, formCode, taskFormCode, i < approveIds?.Count ? approveIds[i] : null,
                "隐患上报：" + codes?.ElementAtOrDefault(i), NoticeID, approvers, null, taskType)).ToList();
            var task = repository.Query<T_FM_NOTIFICATION_TASK>(e => e.ID == taskId && e.NOTICE_STATUS == 0, null, null).Any() ? notificationTaskService.GetEntityTask(taskId.Value) : null;
            repository.UnifiedCommit(() =>
            {
                action?.Invoke();
                approvals.ForEach(approval => approval());
                if (task != null)
                    repository.SaveFields(task, new[] { nameof(task.NOTICE_STATUS), nameof(task.TASK_DT), nameof(task.MODIFIER_ID) });
            });
        }

        /// <summary>
        /// 新的审批：审批、各审批节点（按序号，第一个为当前节点）与第一个审批人的待办；返回的操作把它们排队保存（同一审批 ID 的旧节点删除）
        /// </summary>
        private Action NewApprove(string flowCode, Guid dataId, string formCode, string taskFormCode, Guid? approveId, string title, Guid? billId,
            List<T_FM_USER> approvers, DateTime? taskEndTime, FMTASKTYPE taskType)
        {
            var approve = new T_PF_APPROVE
            {
                ID = approveId ?? Guid.NewGuid(),
                NAME = title,
                APPROVE_CODE = formCode,
                FLOW_CODE = flowCode,
                DATA_ID = dataId,
                THIRDBILLID = billId ?? dataId,
                STATUS = Approving,
                TASK_FORMCODE = string.IsNullOrEmpty(taskFormCode) ? formCode : taskFormCode,
            };
            var details = approvers.Select((user, i) => new T_PF_APPROVE_DETAIL
            {
                ID = Guid.NewGuid(),
                APPROVE_ID = approve.ID,
                NUM = i + 1,
                APPROVE_USER_ID = user.ID,
                IS_CURRENT = i == 0,
                NODE_APPROVE_STATUS = (int)EnumApproveNodeStatus.Wait,
            }).ToList();
            // Existing nodes of a reused approval ID are read now and deleted in the queued
            // action, so resubmitting with the same ID replaces the old nodes.
            var oldDetails = repository.Query<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == approve.ID, null, null).Select(e => e.ID).ToList();
            var now = DateTime.Now;
            // approvers[0] is the first node's approver. An explicit taskEndTime wins; otherwise
            // the deadline for the task type is computed from now for the session's organisation.
            var task = ApproverTask(notificationTaskService, approve, approvers[0], taskEndTime ?? notificationTaskService.GetTaskEndTime(taskType, AppContext.CurrentSession?.OrgId ?? Guid.Empty, now));
            // Nothing is written until the returned action runs inside the caller's commit call.
            return () =>
            {
                repository.Delete<T_PF_APPROVE_DETAIL>(oldDetails);
                repository.Save(new[] { approve });
                repository.Save(details);
                repository.Save(new[] { task });
            };
        }

        /// <summary>
        /// 审批人的待办：来源为审批，主单据为审批的业务单据
        /// </summary>
        public static T_FM_NOTIFICATION_TASK ApproverTask(IFMNotificationTaskService notificationTaskService, T_PF_APPROVE approve, T_FM_USER user, DateTime endTime)
        {
            // The organisation falls back to the session's when the approval has none. MASTER_ID
            // and CODE are set afterwards so the task also carries the business record and the
            // flow code.
            var task = notificationTaskService.InsertUserNoticeTaskModel(approve.NAME, approve.ID, approve.ORG_ID ?? AppContext.CurrentSession?.OrgId, user.ID, user.NAME, DateTime.Now, endTime, 0, approve.TASK_FORMCODE);
            task.MASTER_ID = approve.DATA_ID;
            task.CODE = approve.FLOW_CODE;
            return task;
        }

        /// <summary>
        /// 审批人：给定的按序号排；否则按审批流编码的审批模板节点（序号顺序），节点有默认审批人就用他，
        /// 否则在发起部门（departmentUserId 所在部门，否则当前用户的部门）及其上级部门中找该审批角色的用户（不含当前用户）
        /// </summary>
        private List<T_FM_USER> Approvers(string flowCode, Guid? departmentUserId, Dictionary<int, T_FM_USER> approveUsers, Dictionary<int, Guid> approveUserIds)
        {
            // Explicit approvers take precedence, in ascending key order; for example, keys 2 and
            // 1 put the approver for 1 first. approveUsers is used over approveUserIds when both
            // are given.
            if (approveUsers != null && approveUsers.Count > 0)
                return approveUsers.OrderBy(e => e.Key).Select(e => e.Value).ToList();
            if (approveUserIds != null && approveUserIds.Count > 0)
                return approveUserIds.OrderBy(e => e.Key).Select(e => repository.Query<T_FM_USER>(u => u.ID == e.Value, null, null).FirstOrDefault()
                    ?? throw new Exception("审批人不存在")).ToList();
            // Only enabled (ENABLE_STATUS 0), non-deleted template nodes count, in NUM order.
            var nodes = repository.Query<T_PF_APPROVE_TEMP_DETAIL>(e => e.CODE == flowCode && !e.IS_DELETED && e.ENABLE_STATUS == 0, null, null).OrderBy(e => e.NUM).ToList();
            if (nodes.Count == 0)
                throw new Exception("审批流【" + flowCode + "】未配置审批节点");
            var session = AppContext.CurrentSession;
            // Without departmentUserId, the search starts from the session's department.
            var departmentId = departmentUserId.HasValue
                ? repository.Query<T_FM_USER>(e => e.ID == departmentUserId, null, null).Select(e => e.DEPARTMENT_ID).FirstOrDefault()
                : session?.DepartmentID;
            var approvers = new List<T_FM_USER>();
            foreach (var node in nodes)
            {
                T_FM_USER user = null;
                if (node.DEFAULT_APPROVE_USER_ID.HasValue)
                    user = repository.Query<T_FM_USER>(e => e.ID == node.DEFAULT_APPROVE_USER_ID, null, null).FirstOrDefault();
                // Walks up the department chain until a user is found or a department has no
                // parent. Example: D3 under D2 under D1 is searched D3, then D2, then D1. A
                // default approver ID that matches no user also falls back to this search.
                for (var dept = departmentId; user == null && dept.HasValue;)
                {
                    var id = dept;
                    // The current session user is excluded from the role search.
                    user = repository.Query<T_FM_USER>(e => !e.IS_DELETED && e.DEPARTMENT_ID == id && e.APPROVE_ROLE_ID == node.APPROVE_ROLE_ID && e.ID != session.UserID, null, null).FirstOrDefault();
                    dept = repository.Query<T_FM_DEPARTMENT>(e => e.ID == id, null, null).Select(e => e.PARENT_ID).FirstOrDefault();
                }
                // One missing approver fails the whole list, and the message names the node's NUM
                // and NAME.
                approvers.Add(user ?? throw new Exception("审批流【" + node.NUM + node.NAME + "】未获取到审批人员"));
            }
            return approvers;
        }
    }
}

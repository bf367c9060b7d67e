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
            steps = new Dictionary<string, Action<T_PF_APPROVE>>
            {
                ["BS/BSSafeCheck/CheckPlanAuditEnd"] = CheckPlanApproved,
                ["BS/BSSafeCheck/CheckPlanAuditEndNew"] = CheckPlanApproved,
                ["BS/BSSafeCheck/CheckAuditEnd"] = CheckAudited,
                ["BS/BSSafeCheck/CheckAuditEndNew"] = CheckAudited,
            };
        }

        public bool CallBack(string route, string id)
        {
            Decide(route, Find(new Guid(id)), true);
            return true;
        }

        public bool CallBackNew(string route, T_PF_APPROVE entity, bool isSendNext, Action<T_PF_APPROVE, object> action = null)
        {
            var approve = Find(entity.ID) ?? Find(entity.DATA_ID);
            Decide(route, approve, entity.STATUS != FMFlowPermitService.Returned);
            action?.Invoke(approve, null);
            return true;
        }

        public bool GetApproject(T_PF_APPROVE entity, ref T_PF_APPROVE modelApp, ref List<T_PF_APPROVE_DETAIL> listAppDetail, ref T_FM_NOTIFICATION_TASK taskFinish, ref string msg)
        {
            var approve = Find(entity.ID) ?? Find(entity.DATA_ID);
            if (approve == null || approve.STATUS != FMFlowPermitService.Approving)
            {
                msg = "未找到审批中的审批信息";
                return false;
            }
            var details = Details(approve);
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
            return repository.Query<T_PF_APPROVE>(e => e.ID == id, null, null).FirstOrDefault()
                ?? repository.Query<T_PF_APPROVE>(e => e.DATA_ID == id && e.STATUS == FMFlowPermitService.Approving, null, null).OrderByDescending(e => e.CREATE_TIME).FirstOrDefault();
        }

        private List<T_PF_APPROVE_DETAIL> Details(T_PF_APPROVE approve)
        {
            return repository.Query<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == approve.ID, null, null).OrderBy(e => e.NUM).ToList();
        }

        /// <summary>
        /// 记录当前节点的决定并完成当前审批人的待办；只有当前节点的审批人能决定
        /// </summary>
        private T_FM_NOTIFICATION_TASK Record(T_PF_APPROVE approve, List<T_PF_APPROVE_DETAIL> details, bool agree)
        {
            var current = details.FirstOrDefault(e => e.IS_CURRENT) ?? throw new Exception("审批没有当前节点");
            if (current.APPROVE_USER_ID != AppContext.CurrentSession.UserID)
                throw new Exception("当前用户不是该节点的审批人");
            current.IS_CURRENT = false;
            current.NODE_APPROVE_STATUS = (int)(agree ? EnumApproveNodeStatus.Agree : EnumApproveNodeStatus.Reject);
            current.NODE_APPROVE_TIME = DateTime.Now;
            var task = repository.Query<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == approve.ID && e.USER_ID == current.APPROVE_USER_ID && e.NOTICE_STATUS == 0, null, null).FirstOrDefault();
            return task == null ? null : notificationTaskService.GetEntityTask(task.ID);
        }

        private void Decide(string route, T_PF_APPROVE approve, bool agree)
        {
            if (approve == null || approve.STATUS != FMFlowPermitService.Approving)
                throw new Exception("未找到审批中的审批信息");
            var details = Details(approve);
            var tasks = new List<T_FM_NOTIFICATION_TASK> { Record(approve, details, agree) };
            var next = agree ? details.FirstOrDefault(e => e.NODE_APPROVE_STATUS == (int)EnumApproveNodeStatus.Wait) : null;
            if (!agree)
                approve.STATUS = FMFlowPermitService.Returned;
            else if (next != null)
            {
                next.IS_CURRENT = true;
                var user = repository.Query<T_FM_USER>(e => e.ID == next.APPROVE_USER_ID, null, null).First();
                tasks.Add(FMFlowPermitService.ApproverTask(notificationTaskService, approve, user, notificationTaskService.GetTaskEndTime(FMTASKTYPE.Default, approve.ORG_ID ?? Guid.Empty, DateTime.Now)));
            }
            else
                approve.STATUS = FMFlowPermitService.Passed;
            repository.UnifiedCommit(() =>
            {
                repository.Save(new[] { approve });
                repository.Save(details);
                repository.Save(tasks.Where(e => e != null));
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
            var users = repository.Query<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == check.ID && !e.IS_DELETED, null, new[] { "Nav_User" })
                .ToList().DistinctBy(e => e.USER_ID).ToList();
            var now = DateTime.Now;
            var endTime = notificationTaskService.GetTaskEndTime(FMTASKTYPE.安全检查表, check.ORG_ID ?? Guid.Empty, now, null, check.LIMITDATETIME);
            repository.Save(users.Select(e => notificationTaskService.InsertUserNoticeTaskModel(check.NAME, check.ID, check.ORG_ID, e.USER_ID, e.Nav_User?.NAME, now, endTime, 0, "BS032_SHOWPRINT")));
            var register = check.NAME.Replace("任务表", "记录表") + "-检查登记";
            repository.Save(users.Where(e => e.ISMAINCHECK).Select(e => notificationTaskService.InsertUserNoticeTaskModel(register, check.ID, check.ORG_ID, e.USER_ID, e.Nav_User?.NAME, now, endTime, 0, "BS057")));
        }

        /// <summary>
        /// 检查审核通过：有问题（检查结果高于"未发现问题"）的检查为不符合，否则为符合；记检查结束
        /// </summary>
        private void CheckAudited(T_PF_APPROVE approve)
        {
            var check = repository.Query<T_BS_SAFE_CHECK>(e => e.ID == approve.DATA_ID, null, null).First();
            var problem = repository.Query<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == check.ID && !e.IS_DELETED && e.CHECKRESULT > (int)CHECKRESULTEnum.未发现问题, null, null).Any();
            check.STATECHECK = problem ? STATECHECK.不符合 : STATECHECK.符合;
            check.IS_AUDITED = true;
            repository.Save(new[] { check });
            repository.Save(operateLogService.GetListOperateLog(OPERATEPOINT_Enums.SAFECHECK_END, check.ID, AppContext.CurrentSession.UserID.Value, orgId: check.ORG_ID));
        }

        #endregion
    }
}

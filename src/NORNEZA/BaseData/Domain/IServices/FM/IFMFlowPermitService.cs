/*
 * Declares two services. IFMFlowPermitService starts approvals: it creates T_PF_APPROVE rows with
 * T_PF_APPROVE_DETAIL nodes, takes approvers from T_PF_APPROVE_TEMP_DETAIL rows whose CODE equals
 * the flow code when none are given, and sends to-dos. The action's queued changes and the
 * completion of the initiator's to-do are committed together with the approval. In
 * InsertApproveRisk, the lists line up by index, so dataIds[i] pairs with approveIds[i]. Trailing
 * parameters have defaults, so callers can omit them.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 审批流服务
    /// </summary>
    public interface IFMFlowPermitService
    {
        /// <summary>
        /// 发起审批：建审批与各审批节点（审批人由 approveUsers/approveUserIds 给出，否则按审批流编码的审批模板取），
        /// 给第一个审批人发待办，并与 action 排队的改动、发起人待办 taskId（未处理时）的完成一起提交
        /// </summary>
        void InsertApprove(string code, string flowCode, string flowType, Guid dataId, string formCode, Guid? taskId, bool isNew, Action action,
            Guid? approveId, Guid? applyUserId, Dictionary<int, T_FM_USER> approveUsers, Dictionary<int, Guid> approveUserIds, string remark, string taskFormCode,
            Guid? departmentUserId, string title, FMTASKTYPE taskType = FMTASKTYPE.Default, string taskCode = null, DateTime? businessTime = null,
            int taskDays = 0, Guid? billId = null, Guid? taskUserId = null, DateTime? taskEndTime = null, List<Guid> copyUserIds = null);

        /// <summary>
        /// 发起多个审批（隐患上报：每个整改通知 dataIds[i] 一个，审批 ID 为 approveIds[i]），审批人按审批流编码的审批模板取
        /// （departmentUserId 所在部门，否则当前用户的部门）；与 action 排队的改动、发起人待办 taskId（未处理时）的完成一起提交。
        /// NoticeID 记为各审批的 THIRDBILLID；其余参数（审批类型、等级、部门等）与 InsertApprove 一样不参与
        /// </summary>
        void InsertApproveRisk(List<string> codes, string flowCode, List<Guid> dataIds, string formCode, Guid? taskId, bool isNew, Action action,
            List<string> flowTypes, List<Guid> approveIds, Guid? departmentUserId, string taskFormCode, string remark, List<Guid> departmentIds,
            FMTASKTYPE taskType = FMTASKTYPE.Default, string taskCode = null, DateTime? businessTime = null, int taskDays = 0,
            Guid? NoticeID = null, List<int> QuestionLevel = null, Dictionary<int, List<Guid>> NoticeQuestionLeve = null);
    }

    /// <summary>
    /// 公共服务：取工作单元
    /// </summary>
    public interface ICommonService
    {
        /// <summary>
        /// Returns object, so callers must cast it to the type they need.
        /// </summary>
        object UnitWork();
    }
}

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
        /// 给第一个审批人发待办，并与 action 排队的改动一起提交
        /// </summary>
        void InsertApprove(string code, string flowCode, string flowType, Guid dataId, string formCode, Guid? taskId, bool isNew, Action action,
            Guid? approveId, Guid? applyUserId, Dictionary<int, T_FM_USER> approveUsers, Dictionary<int, Guid> approveUserIds, string remark, string taskFormCode,
            Guid? departmentUserId, string title, FMTASKTYPE taskType = FMTASKTYPE.Default, string taskCode = null, DateTime? businessTime = null,
            int taskDays = 0, Guid? billId = null, Guid? taskUserId = null, DateTime? taskEndTime = null, List<Guid> copyUserIds = null);
    }

    /// <summary>
    /// 公共服务：取工作单元
    /// </summary>
    public interface ICommonService
    {
        object UnitWork();
    }
}

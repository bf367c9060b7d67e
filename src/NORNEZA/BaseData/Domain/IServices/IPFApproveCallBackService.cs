using NORNEZA.BaseData.Domain.Entities;

namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 审批回调：审批人的决定经回调路由到达，记录决定、完成审批人的待办、交给下一审批人；审批结束时执行该路由的业务步骤
    /// </summary>
    public interface IPFApproveCallBackService
    {
        /// <summary>
        /// 当前用户同意 id（审批或其业务单据）的审批
        /// </summary>
        bool CallBack(string route, string id);

        /// <summary>
        /// 审批决定：STATUS 为 0 是退回，否则同意；之后执行 action(审批, null)
        /// </summary>
        bool CallBackNew(string route, T_PF_APPROVE entity, bool isSendNext, Action<T_PF_APPROVE, object> action = null);

        /// <summary>
        /// 退回：记录在审批与当前节点上并完成审批人的待办（均未保存，由调用方提交）
        /// </summary>
        bool GetApproject(T_PF_APPROVE entity, ref T_PF_APPROVE modelApp, ref List<T_PF_APPROVE_DETAIL> listAppDetail, ref T_FM_NOTIFICATION_TASK taskFinish, ref string msg);
    }
}

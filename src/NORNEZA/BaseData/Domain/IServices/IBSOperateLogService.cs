using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 安全检查操作记录
    /// </summary>
    public interface IBSOperateLogService
    {
        /// <summary>
        /// 某操作节点的记录（未保存）：每个接收人一行，没有接收人时一行
        /// </summary>
        List<T_BS_OPERATE_LOG> GetListOperateLog(OPERATEPOINT_Enums point, Guid dataId, Guid userId, string remark = null, List<Guid> submitUser = null,
            List<string> submitUserName = null, Guid? orgId = null, Guid? OperateBillID = null, string remark2 = null, bool isSubmit = false, DateTime? taskCompDt = null);
    }
}

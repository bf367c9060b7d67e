/*
 * Builds unsaved operate log rows for one operation point, one row per receiver, and leaves saving
 * to the caller.
 */
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BaseData.Services.Services.BS
{
    /// <summary>
    /// 安全检查操作记录
    /// </summary>
    public class BSOperateLogService : IBSOperateLogService
    {
        public List<T_BS_OPERATE_LOG> GetListOperateLog(OPERATEPOINT_Enums point, Guid dataId, Guid userId, string remark = null, List<Guid> submitUser = null,
            List<string> submitUserName = null, Guid? orgId = null, Guid? OperateBillID = null, string remark2 = null, bool isSubmit = false, DateTime? taskCompDt = null)
        {
            // All rows of one call share a single creation time.
            var now = DateTime.Now;
            // With no receivers, a single row with a null USER_ID is made. Example: submitUser A,B
            // with names "a" only gives two rows with ORDERNO 0 and 1 and names "a" and null.
            var receivers = submitUser != null && submitUser.Count > 0 ? submitUser.Cast<Guid?>().ToList() : new List<Guid?> { null };
            return receivers.Select((receiver, i) => new T_BS_OPERATE_LOG
            {
                ID = Guid.NewGuid(),
                DATA_ID = dataId,
                DATA_ID_SUB = OperateBillID,
                OPERATEPOINT = point,
                ORDERNO = i,
                USER_ID = receiver,
                USER_NAME = submitUserName?.ElementAtOrDefault(i),
                TASK_ENDDT = taskCompDt,
                ORG_ID = orgId,
                CREATER_ID = userId,
                CREATE_TIME = now,
            }).ToList();
        }
    }
}

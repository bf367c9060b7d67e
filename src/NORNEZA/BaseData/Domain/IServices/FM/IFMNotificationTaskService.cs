/*
 * Builds to-do rows for one or many users without saving them; callers save them with their own
 * changes. It also computes end times and marks to-dos handled, again unsaved. Calls like
 * GetEntityTask return an entity that the caller must save and commit.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 待办服务：待办是用户的 T_FM_NOTIFICATION_TASK 行；新建的待办只返回，由调用方随业务一起保存
    /// </summary>
    public interface IFMNotificationTaskService
    {
        /// <summary>
        /// Builds one to-do with an explicit end time.
        /// </summary>
        T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, DateTime endTime, int noticeType, string formCode);

        /// <summary>
        /// Same as above but without an end time parameter.
        /// </summary>
        T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, int noticeType, string formCode);

        /// <summary>
        /// Builds one to-do per entry in userIds, with the matching entry in userNames, all sharing
        /// one title and source; code is optional.
        /// </summary>
        List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, Guid sourceDataId, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode, string code = null);

        List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, Guid sourceDataId, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, int noticeType, string formCode);

        /// <summary>
        /// Batch overload with per-item codes, titles and source IDs.
        /// </summary>
        List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string[] codes, List<string> titles, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode);

        /// <summary>
        /// 待办的截止时间：给了最晚时间就用它，否则为开始时间次日末
        /// </summary>
        DateTime GetTaskEndTime(FMTASKTYPE taskType, Guid orgId, DateTime startTime, int? days = null, DateTime? lastTime = null, string remark = null);

        /// <summary>
        /// 取待办并标为已处理（未保存）：noticeStatus 为 -1 时按截止时间定为按时(1)或超期(2)；给了表单编码时改为该编码
        /// </summary>
        T_FM_NOTIFICATION_TASK GetEntityTask(Guid taskId, string formCode = null, int noticeStatus = -1);

        T_FM_NOTIFICATION_TASK GetTaskFinishModel(Guid taskId, string formCode = null);
    }
}

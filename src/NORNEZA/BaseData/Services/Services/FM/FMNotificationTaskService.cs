/*
 * Builds notification task entities for one or more users and works out their default deadlines; a
 * separate method loads a stored task and stamps it as handled. Nothing here writes to the
 * database. The build methods only create objects in memory. GetEntityTask changes an untracked
 * instance, so its changes last only if the caller saves it through the repository. Overloads
 * without an end time get one from GetTaskEndTime, and the list overloads send each user through
 * the single-entity builder.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BaseData.Services.Services.FM
{
    /// <summary>
    /// 待办服务
    /// </summary>
    public class FMNotificationTaskService : IFMNotificationTaskService
    {
        private readonly BaseSqlRepository repository;

        public FMNotificationTaskService(BaseSqlRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Creates a new unsaved task with a fresh ID and status 0; CODE is left unset here and is
        /// filled in by the list builders.
        /// </summary>
        public T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, DateTime endTime, int noticeType, string formCode)
        {
            return new T_FM_NOTIFICATION_TASK
            {
                ID = Guid.NewGuid(),
                NOTICE_TITLE = title,
                SOURCE_DATA_ID = sourceDataId,
                ORG_ID = orgId,
                USER_ID = userId,
                USER_NAME = userName,
                TASK_STARTDT = startTime,
                TASK_ENDDT = endTime,
                NOTICE_TYPE = noticeType,
                NOTICE_STATUS = 0,
                SOURCE_FORMCODE = formCode,
            };
        }

        public T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, int noticeType, string formCode)
        {
            // The end time comes from GetTaskEndTime with the default of 2 days, so a start at
            // 14:30 on day D ends at 23:59:59 on day D+1; a missing orgId is passed on as
            // Guid.Empty.
            return InsertUserNoticeTaskModel(title, sourceDataId, orgId, userId, userName, startTime, GetTaskEndTime(FMTASKTYPE.Default, orgId ?? Guid.Empty, startTime), noticeType, formCode);
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, Guid sourceDataId, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode, string code = null)
        {
            // Makes one task per user, in userIds order, and every task shares the same code.
            // Names are matched by position, so a null or shorter userNames list leaves USER_NAME
            // null for the users without a match.
            return userIds.Select((userId, i) =>
            {
                var task = InsertUserNoticeTaskModel(title, sourceDataId, orgId, userId, userNames?.ElementAtOrDefault(i), startTime, endTime, noticeType, formCode);
                task.CODE = code;
                return task;
            }).ToList();
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, Guid sourceDataId, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, int noticeType, string formCode)
        {
            // CODE stays null on these tasks because no code is passed on.
            return InsertUserNoticeTaskModels(title, sourceDataId, orgId, userIds, userNames, startTime, GetTaskEndTime(FMTASKTYPE.Default, orgId ?? Guid.Empty, startTime), noticeType, formCode);
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string[] codes, List<string> titles, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode)
        {
            // titles and sourceDataIds are indexed directly, so each must have at least as many
            // entries as userIds or ArgumentOutOfRangeException is thrown; codes and userNames may
            // be shorter or null, which gives null values.
            return userIds.Select((userId, i) =>
            {
                var task = InsertUserNoticeTaskModel(titles[i], sourceDataIds[i], orgId, userId, userNames?.ElementAtOrDefault(i), startTime, endTime, noticeType, formCode);
                task.CODE = codes?.ElementAtOrDefault(i);
                return task;
            }).ToList();
        }

        /// <summary>
        /// The result depends only on startTime, days and lastTime. lastTime wins when it is given.
        /// Otherwise the end is one second before midnight of the start day plus days: days 1 gives
        /// 23:59:59 of the start day, and days 0 gives 23:59:59 of the day before.
        /// </summary>
        public DateTime GetTaskEndTime(FMTASKTYPE taskType, Guid orgId, DateTime startTime, int? days = null, DateTime? lastTime = null, string remark = null)
        {
            return lastTime ?? startTime.Date.AddDays(days ?? 2).AddSeconds(-1);
        }

        public T_FM_NOTIFICATION_TASK GetEntityTask(Guid taskId, string formCode = null, int noticeStatus = -1)
        {
            // The task is loaded without tracking, so the changes below are kept only if the
            // caller saves the returned task.
            var task = repository.Query<T_FM_NOTIFICATION_TASK>(e => e.ID == taskId, null, null).FirstOrDefault();
            if (task == null)
                return null;
            task.TASK_DT = DateTime.Now;
            // An explicit status of 0 or more is used as given; otherwise the status is 1 when the
            // current time is not later than TASK_ENDDT and 2 when it is.
            task.NOTICE_STATUS = noticeStatus >= 0 ? noticeStatus : task.TASK_DT <= task.TASK_ENDDT ? 1 : 2;
            task.MODIFIER_ID = AppContext.CurrentSession?.UserID;
            if (!string.IsNullOrEmpty(formCode))
                task.SOURCE_FORMCODE = formCode;
            return task;
        }

        public T_FM_NOTIFICATION_TASK GetTaskFinishModel(Guid taskId, string formCode = null)
        {
            return GetEntityTask(taskId, formCode);
        }
    }
}

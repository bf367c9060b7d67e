/*
 * Serves lookups and cancellation for safety check forms. Three POST endpoints return non-deleted
 * risk areas, check projects and check project categories, each optionally narrowed by a
 * comma-separated ID list given in a filter rule named "ID". Each sets TotalCount to the number of
 * rows it fetched. Cancel reads the check id from Keyword and an optional notification task id
 * from Parameter1. It then disables the check, marks the related notification task as cancelled
 * and soft-deletes that task's BI record, saving every changed entity in one UnifiedCommit.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查单
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 获取区域
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetRecordArea")]
        public PagedActionResult<T_HM_RISK_AREA> GetRecordArea([FromBody] KeywordFilter pageFilter)
        {

            return SafeGetPagedData<T_HM_RISK_AREA>((result) =>
            {
                // The base predicate drops soft-deleted areas. With no rules, every non-deleted
                // area is returned.
                System.Linq.Expressions.Expression<Func<T_HM_RISK_AREA, bool>> exp = e => !e.IS_DELETED;
                if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Any())
                {
                    foreach (Infrastructure.Core.FilterRule f in pageFilter.FilterGroup.Rules)
                    {
                        // Only a rule whose Field is exactly "ID" (case-sensitive) with a non-null
                        // Value narrows the query. Rules on other fields are ignored here.
                        if (f.Field == "ID" && f.Value != null)
                        {
                            try
                            {
                                // RemoveEmptyEntries drops blank pieces, so "g1,,g2" yields two
                                // entries and a trailing comma adds nothing.
                                string[] IDS = f.Value.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                                List<Guid> listID = new List<Guid>();
                                foreach (string item in IDS)
                                {
                                    // A malformed ID is skipped, so the rest of the list still
                                    // filters the areas.
                                    if (Guid.TryParse(item, out Guid id)) listID.Add(id);
                                }
                                // If no entry parses, listID is empty and Contains matches
                                // nothing, so the result is empty rather than unfiltered. The list
                                // is captured by the expression, so it is evaluated when the query
                                // runs.
                                exp = exp.And(e => listID.Contains(e.ID));
                                // Only the first ID rule is applied. Later ID rules are ignored.
                                break;
                            }
                            catch { }
                        }
                    }
                }
                // The filter's page settings are not passed here. The whole matching set is
                // fetched.
                result.Data = GetEntities<T_HM_RISK_AREA>(exp);
                // TotalCount is counted from the fetched data, so it equals the number of rows
                // returned.
                result.TotalCount = result.Data.Count();
            });
        }
        /// <summary>
        /// 获取检查项目
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetRecordProject")]
        public PagedActionResult<T_BS_CHECK_PROJECT> GetRecordProject([FromBody] KeywordPageFilter pageFilter)
        {

            return SafeGetPagedData<T_BS_CHECK_PROJECT>((result) =>
            {
                // The same filtering pattern as GetRecordArea, applied to check projects.
                System.Linq.Expressions.Expression<Func<T_BS_CHECK_PROJECT, bool>> exp = e => !e.IS_DELETED;
                if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Any())
                {
                    foreach (Infrastructure.Core.FilterRule f in pageFilter.FilterGroup.Rules)
                    {
                        if (f.Field == "ID" && f.Value != null)
                        {
                            try
                            {
                                // Same ID-list parsing as in GetRecordArea. A malformed ID is
                                // skipped.
                                string[] IDS = f.Value.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                                List<Guid> listID = new List<Guid>();
                                foreach (string item in IDS)
                                {
                                    if (Guid.TryParse(item, out Guid id)) listID.Add(id);
                                }
                                // As in GetRecordArea, an ID list in which nothing parses matches
                                // no projects.
                                exp = exp.And(e => listID.Contains(e.ID));
                                break;
                            }
                            catch { }
                        }
                    }
                }
                result.Data = GetEntities<T_BS_CHECK_PROJECT>(exp);
                result.TotalCount = result.Data.Count();
            });
        }
        /// <summary>
        /// 获取检查项类型
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetRecordCategoty")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY> GetRecordCategoty([FromBody] KeywordPageFilter pageFilter)
        {

            return SafeGetPagedData<T_BS_CHECK_PROJECT_CATEGORY>((result) =>
            {
                // The same filtering pattern again, applied to check project categories.
                System.Linq.Expressions.Expression<Func<T_BS_CHECK_PROJECT_CATEGORY, bool>> exp = e => !e.IS_DELETED;
                if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Any())
                {
                    foreach (Infrastructure.Core.FilterRule f in pageFilter.FilterGroup.Rules)
                    {
                        if (f.Field == "ID" && f.Value != null)
                        {
                            try
                            {
                                // Same ID-list parsing as in GetRecordArea. A malformed ID is
                                // skipped.
                                string[] IDS = f.Value.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                                List<Guid> listID = new List<Guid>();
                                foreach (string item in IDS)
                                {
                                    if (Guid.TryParse(item, out Guid id)) listID.Add(id);
                                }
                                exp = exp.And(e => listID.Contains(e.ID));
                                break;
                            }
                            catch { }
                        }
                    }
                }
                // As in GetRecordArea, TotalCount is the count of the fetched rows.
                result.Data = GetEntities<T_BS_CHECK_PROJECT_CATEGORY>(exp);
                result.TotalCount = result.Data.Count();
            });
        }
        /// <summary>
        /// 检查单作废
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("Cancel")]
        public JsonActionResult<bool> Cancel([FromBody] KeywordFilter filter)
        {
            return SafeExecute<bool>(() =>
            {
                // Guid.Empty marks an id that was not supplied or could not be parsed.
                Guid CheckID = Guid.Empty;
                Guid taskid = Guid.Empty;
                if (!string.IsNullOrEmpty(filter.Keyword))
                {
                    // new Guid throws on a malformed string, and the catch swallows it. A bad
                    // Keyword leaves CheckID empty and ends at the error below. A bad Parameter1
                    // leaves taskid empty, so the task is found by its source instead.
                    try
                    {
                        CheckID = new Guid(filter.Keyword);
                        if (!string.IsNullOrEmpty(filter.Parameter1))
                        {
                            taskid = new Guid(filter.Parameter1);
                        }

                    }
                    catch { }
                }
                if (CheckID == Guid.Empty) throw new Exception("获取信息失败，请重试！");
                T_BS_SAFE_CHECK Check = GetEntity<T_BS_SAFE_CHECK>(CheckID);
                if (Check == null) throw new Exception("未获取到检查单，操作失败！");
                // Cancelling keeps the check row but sets it to NotEnabled, stamped with the
                // current user and time.
                Check.ENABLE_STATUS = (int)MS.Domain.Enums.BSEnableStatusEnum.NotEnabled;
                Check.MODIFIER_ID = Infrastructure.Api.AppContext.CurrentSession.UserID;
                Check.MODIFY_TIME = System.DateTime.Now;
                T_FM_NOTIFICATION_TASK task = null;
                // An explicit task id takes priority. Otherwise the task is found by the check id
                // together with form code "BS032".
                if (taskid != Guid.Empty)
                {
                    task = GetEntity<T_FM_NOTIFICATION_TASK>(taskid);
                }
                else
                {
                    task = GetEntity<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == CheckID && e.SOURCE_FORMCODE == "BS032");
                }
                T_BI_NOTIFICATION_TASK_NEW taskBI = null;
                if (task != null)
                {
                    // Once the form code is switched to "BS032_SHOWPRINT", a later Cancel without
                    // a task id no longer finds this task by the "BS032" lookup above.
                    task.SOURCE_FORMCODE = "BS032_SHOWPRINT";
                    task.ISCANCEL = true;
                    task.MODIFIER_ID = Infrastructure.Api.AppContext.CurrentSession.UserID;
                    task.MODIFY_TIME = System.DateTime.Now;
                    // The task is flagged ISCANCEL and its notice status is reset to Normal.
                    task.NOTICE_STATUS = (int)MS.Domain.Enums.FMNoticeStatusEnum.Normal;
                    // The BI record is linked to the task through TASK_ID and is looked up only
                    // when a task was found.
                    taskBI = GetEntity<T_BI_NOTIFICATION_TASK_NEW>(e => e.TASK_ID == task.ID);
                    if (taskBI != null)
                    {
                        // Modifier, time, task date and notice status are copied from the task so
                        // the BI record matches it. The record is then soft-deleted.
                        taskBI.MODIFIER_ID = task.MODIFIER_ID;
                        taskBI.MODIFY_TIME = task.MODIFY_TIME;
                        taskBI.TASK_DT = task.TASK_DT;
                        taskBI.NOTICE_STATUS = task.NOTICE_STATUS;
                        taskBI.IS_DELETED = true;
                    }
                }
                // The three updates are staged without committing and saved together in one
                // commit. Only entities that were found are updated.
                UnifiedCommit(() =>
                {
                    if (Check != null) UpdateEntityNoCommit(Check);
                    if (task != null) UpdateEntityNoCommit(task);
                    if (taskBI != null) UpdateEntityNoCommit(taskBI);
                });
                // Reaching this point means the check was found, so true is returned whether or
                // not a task or BI record existed.
                return true;
            });
        }
    }
}

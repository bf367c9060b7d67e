/*
 * Handles approval callbacks, the confirmation step of a safety check, and three paged lookups for
 * the check screens. The two callbacks pass the approval id or record to ApproveCallBackService,
 * except that a record with STATUS 0 goes to BackApproveOverRideQJHCJH. SendCheck marks the
 * caller's assignment in each detail and decides whether every assignee across all details has
 * reached NoStart. It then saves those rows, the notification task, the operate logs and, when all
 * are confirmed, the check's Checking state in one UnifiedCommit. The area and project lookups
 * page distinct navigation targets in memory, while the category lookup takes its own values out
 * of the filter rules before querying.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 计划审批结束后回调
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet,Route("CheckPlanAuditEnd")]
        public JsonActionResult<bool> CheckPlanAuditEnd(string id)
        {
            return SafeExecute(() =>
            {
                // The route string passed to the callback service matches this action's route
                // name.
                return ApproveCallBackService.CallBack("BS/BSSafeCheck/CheckPlanAuditEnd", id);
            });
        }
        /// <summary>
        /// 审批回调
        /// </summary>        
        /// <returns></returns>
        [HttpPost, Route("CheckPlanAuditEndNew")]
        public JsonActionResult<bool> CheckPlanAuditEndNew([FromBody]T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // STATUS 0 takes the BackApproveOverRideQJHCJH path; any other status goes to
                // CallBackNew with this action's route, the record and the flag true.
                return entity.STATUS == 0 ? BackApproveOverRideQJHCJH(entity) : ApproveCallBackService.CallBackNew( "BS/BSSafeCheck/CheckPlanAuditEndNew",entity,true);
            });
        }

        /// <summary>
        /// 下发检查确认
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost,Route("sendCheck")]
        public JsonActionResult<bool> SendCheck([FromBody]KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                var taskid = Guid.Empty;
                // Parameter1 carries the notification task id. If it is missing, the request is
                // rejected with a message asking the user to refresh. A non-GUID string makes the
                // Guid constructor throw a FormatException.
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    taskid = new Guid(filter.Parameter1);
                }
                if (taskid == Guid.Empty)
                {
                    throw new Exception("获取传参有误，请刷新后再确认！");
                }
                // Keyword is the safety check id and must also be a GUID string.
                var entityId = new Guid(filter.Keyword);
                // The include path loads each detail, its assigned users and their user records,
                // which the loop below reads.
                var entity =  GetEntity<T_BS_SAFE_CHECK>(entityId, new string[] { "Nav_ListSafeCheckDetail.Nav_ListCheckDetailUser.Nav_User" });
                var EndTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
                T_BS_SAFE_CHECK_DETAIL_USER userNotConfirmed = null;
                // UserID.Value throws if the session holds no user id.
                var LoginID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID.Value;
                List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUser = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
                // Stays true only while every detail's users have reached state 60. In that case
                // the check itself is also marked as Checking.
                bool isAllConfirmed = true;
                foreach (var detail in entity.Nav_ListSafeCheckDetail )
                {
                    // Only the caller's first assignment row in each detail is taken, so a second
                    // row for the same user in one detail is left unchanged.
                    var taskDetailUser = detail.Nav_ListCheckDetailUser.FirstOrDefault(e => e.USER_ID == LoginID);
                    //更改此人隐含危险排查状态为通过已读（表明此人已经知道这是隐患）
                    if (taskDetailUser != null)
                    {
                        // The caller's row is set to NoStart before the confirmation test below
                        // runs, so the caller always counts as confirmed in that detail. Example:
                        // a detail holding the caller and one other user whose state is below
                        // NoStart sets the caller to NoStart, finds the other user, and turns
                        // isAllConfirmed false.
                        taskDetailUser.SAFECHECKSTATE = (int)SafeCheckDetailUserState.NoStart;
                        listDetailUser.Add(taskDetailUser);
                    }
                    // Once an unconfirmed user is found, later details skip this search. The loop
                    // still runs to the end so that the caller's rows in those details are
                    // collected.
                    if (isAllConfirmed)
                    {
                        // A null state is read as 0 through GetValueOrDefault before it is
                        // compared with NoStart.
                        userNotConfirmed = detail.Nav_ListCheckDetailUser.FirstOrDefault(e => e.SAFECHECKSTATE.GetValueOrDefault() < (int)SafeCheckDetailUserState.NoStart);
                        if (userNotConfirmed != null)
                        {
                            isAllConfirmed = false;
                        }
                    }
                }

                // A null task is not an error. The attempt is only logged, and saving continues
                // without writing any task.
                var task = GetTaskEnd(taskid, "BS032_SHOWPRINT", entity.ORG_ID.Value, entity.ID, LoginID);
                if (task == null)
                {
                    // Logging failures are swallowed so they cannot stop the confirmation.
                    try
                    {
                        SysLogService.AddAddLog(LoginID, "BS032_SHOWPRINT", filter.Keyword, filter.Parameter1, "-确认:BS032_SHOWPRINT taskID:" + filter.Parameter1);
                    }
                    catch 
                    { }
                }
                else
                {
                    // A task whose SOURCE_DATA_ID points at another record is only logged. It is
                    // still saved below together with this check's changes.
                    if (entity != null && task.SOURCE_DATA_ID.HasValue && task.SOURCE_DATA_ID.Value != entity.ID)
                    {
                        try
                        {
                            //对上面结果存疑，日志增加下
                            SysLogService.AddAddLog(LoginID, "BS032_SHOWPRINT", filter.Keyword, filter.Parameter1, "TASKID不匹配  -确认:BS032_SHOWPRINT taskID:" + filter.Parameter1);
                        }
                        catch
                        { }
                    }
                }
                // task?.TASK_ENDDT passes null when no task was found.
                var listOperateLog = OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.SAFECHECK_BEGIN, entity.ID, LoginID, null, null, null, entity.ORG_ID, null, null, false, task?.TASK_ENDDT);
                if (isAllConfirmed)
                {
                    // Only this branch changes the check itself, and only once no unconfirmed
                    // assignee remains.
                    entity.STATECHECK = STATECHECK.Checking;
                    // All writes inside UnifiedCommit are committed together: the check, the
                    // detail users, the task and the logs.
                    UnifiedCommit(() =>
                    {
                        UpdateEntityNoCommit<T_BS_SAFE_CHECK>(entity);
                        if (listDetailUser.Count>0)
                            BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUser);
                        // Only the NOTICE_STATUS, TASK_DT and MODIFIER_ID columns of the task are
                        // written.
                        if (task != null)
                            UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(task, new string[] { RefectConstHelper.Prop<T_FM_NOTIFICATION_TASK>(e => e.NOTICE_STATUS), RefectConstHelper.Prop<T_FM_NOTIFICATION_TASK>(e => e.TASK_DT), RefectConstHelper.Prop<T_FM_NOTIFICATION_TASK>(e => e.MODIFIER_ID) });
                        if (listOperateLog != null && listOperateLog.Any())
                            BantchSaveEntityNoCommit<T_BS_OPERATE_LOG>(listOperateLog);
                    });
                }
                else
                {
                    // These are the same writes as the other branch, minus the check entity, so
                    // STATECHECK keeps its old value until the last assignee confirms.
                    UnifiedCommit(() =>
                    {
                        if (listDetailUser.Count > 0)
                            BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUser);
                        if (listOperateLog != null && listOperateLog.Any())
                            BantchSaveEntityNoCommit<T_BS_OPERATE_LOG>(listOperateLog);
                        if (task != null)
                            UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(task, new string[] { RefectConstHelper.Prop<T_FM_NOTIFICATION_TASK>(e => e.NOTICE_STATUS), RefectConstHelper.Prop<T_FM_NOTIFICATION_TASK>(e => e.TASK_DT), RefectConstHelper.Prop<T_FM_NOTIFICATION_TASK>(e => e.MODIFIER_ID) });
                    });
                }
                return true;
            });
        }

        /// <summary>
        /// 危险区域
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost,Route("OrderPagedArea")]
        public PagedActionResult<T_HM_RISK_AREA> OrderPagedArea([FromBody]KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_HM_RISK_AREA>(result =>
            {
                var projecttaskId = Guid.Empty;
                // GetExpression builds the T_BS_CHECK_MAIN filter from pageFilter under the
                // OrderPagedArea name.
                var pageExpression = GetExpression(pageFilter, "OrderPagedArea", out projecttaskId);
                // Areas are taken from the matching check rows and de-duplicated by ID, so an area
                // referenced by many rows appears once.
                var listArea = GetEntities<T_BS_CHECK_MAIN>(pageExpression, null, new string[] { "Nav_RiskArea" }).Select(e => e.Nav_RiskArea).DistinctBy(e => e.ID).ToList();
                result.TotalCount = listArea.Count;
                // Paging runs in memory on the distinct list, and PageIndex is 1-based. For
                // example, PageIndex 2 with Limit 10 skips 10 areas and returns areas 11 to 20.
                result.Data = listArea.Skip((pageFilter.PageIndex - 1) * pageFilter.Limit).Take(pageFilter.Limit).ToList();
            });
        }
        /// <summary>
        /// 排查项目
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost,Route("OrderPagedProject")]
        public PagedActionResult<T_BS_CHECK_PROJECT> OrderPagedProject([FromBody]KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_PROJECT>(result =>
            {
                var projecttaskId = Guid.Empty;
                var pageExpression = GetExpression(pageFilter, "OrderPagedProject", out projecttaskId);
                // Projects are collected and de-duplicated the same way as the areas, then paged
                // in memory with the same 1-based arithmetic.
                var listProject = GetEntities<T_BS_CHECK_MAIN>(pageExpression, null, new string[] { "Nav_CheckProject" }).Select(e => e.Nav_CheckProject).DistinctBy(e => e.ID).ToList();
                result.TotalCount = listProject.Count;
                result.Data = listProject.Skip((pageFilter.PageIndex - 1) * pageFilter.Limit).Take(pageFilter.Limit).ToList();
            });
        }

        /// <summary>
        /// 分页组合查询（AND）
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPagedProjectCategory")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY> OrderPagedProjectCategory([FromBody]KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_PROJECT_CATEGORY>(result =>
            {
                var listFitterRule = new List<FilterRule>();
                // BSMineTypeEnum.煤矿 is used when no CHECKOBJECT rule is sent.
                BSMineTypeEnum mineTypeEnum = BSMineTypeEnum.煤矿;
                var CHECK_TYPE_ID = Guid.Empty;

                // Groups are read whenever at least one exists. Top-level Rules are inspected only
                // when Groups is empty.
                if (pageFilter.FilterGroup.Groups.Count > 0)
                {
                    bool isFind = false;
                    foreach (var i in pageFilter.FilterGroup.Groups)
                    {
                        foreach (var item in i.Rules)
                        {
                            //煤矿类型
                            if (item.Field == "CHECKOBJECT")
                            {
                                // A null CHECKOBJECT value is treated as 0. Non-numeric text makes
                                // int.Parse throw.
                                if (item.Value == null)
                                {
                                    item.Value = "0";
                                }
                                //排查类别对象
                                mineTypeEnum = (BSMineTypeEnum)int.Parse(item.Value.ToString());
                                isFind = true;
                            }
                            //排查类型ID
                            else if (item.Field == "Nav_ListCategoryType.CHECK_TYPE_ID")
                            {
                                // Guid.Parse throws on text that is not a GUID.
                                CHECK_TYPE_ID = Guid.Parse(item.Value.ToString());
                                isFind = true;
                            }
                        }
                        // The whole rule list of the first group that holds either field is
                        // cleared, including any other rules in that group. Later groups are not
                        // scanned, so a CHECKOBJECT or type id in them is ignored and stays in the
                        // filter.
                        if (isFind)
                        {
                            //移除掉，不再组成SQL的where条件
                            i.Rules.Clear();
                            break;
                        }
                    }
                }
                else if (pageFilter.FilterGroup.Rules.Count > 0)
                {
                    // Every top-level rule is read, and then the whole Rules list is cleared, so
                    // any other top-level condition is dropped from the query as well.
                    foreach (var item in pageFilter.FilterGroup.Rules)
                    {
                        //煤矿类型
                        if (item.Field == "CHECKOBJECT")
                        {
                            if (item.Value == null)
                            {
                                item.Value = "0";
                            }
                            mineTypeEnum = (BSMineTypeEnum)int.Parse(item.Value.ToString());
                        }
                        //排查类型ID
                        else if (item.Field == "Nav_ListCategoryType.CHECK_TYPE_ID")
                        {
                            CHECK_TYPE_ID = Guid.Parse(item.Value.ToString());
                        }
                    }
                    //移除掉，不再组成SQL的where条件
                    pageFilter.FilterGroup.Rules.Clear();
                }

                // Without a check type id nothing is queried, and the final step returns an empty
                // list.
                if (CHECK_TYPE_ID == Guid.Empty)
                {
                    result.TotalCount = 0;
                }
                else
                {
                    var tempCheckType = GetEntities<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE>(e => e.CHECK_TYPE_ID.HasValue && e.CHECK_TYPE_ID == CHECK_TYPE_ID);
                    if (tempCheckType == null || (!tempCheckType.Any()))
                    {
                        result.TotalCount = 0;
                    }
                    else
                    {
                        // The category ids linked to the chosen check type bound the result in
                        // both branches below.
                        var listPROJECT_CATEGORY_ID = tempCheckType.Select(e => e.PROJECT_CATEGORY_ID).Distinct();
                        //根据煤矿类型查出来符合条件的类别ID，这个范围之内的类别才为能被勾选
                        if (mineTypeEnum == BSMineTypeEnum.煤矿)
                        {
                            // For BSMineTypeEnum.煤矿, the only extra condition is that
                            // Nav_ListOBJECT is not null. pageFilter is also handed to
                            // GetEntities, and the page is then cut in memory with Skip and Take.
                            var categories = GetEntities<T_BS_CHECK_PROJECT_CATEGORY>(e => !e.IS_DELETED && listPROJECT_CATEGORY_ID.Contains(e.ID)&&e.Nav_ListOBJECT!=null, pageFilter);
                            result.TotalCount = categories.Count();
                            if (result.TotalCount > 0)
                            {
                            result.Data = categories.Skip((pageFilter.PageIndex - 1) * pageFilter.Limit).Take(pageFilter.Limit);
                            }
                        }
                        else
                        {
                            // For other mine types, the category must also appear in
                            // T_BS_CHECK_PROJECT_CATEGORY_OBJECT for that CHECKOBJECT. If no such
                            // row exists, TotalCount is not set here.
                            var listOBJECT = GetEntities<T_BS_CHECK_PROJECT_CATEGORY_OBJECT>(e => e.CHECKOBJECT == mineTypeEnum);
                            if (listOBJECT.Count() > 0)
                            {
                                var listCateID = listOBJECT.Select(e => e.PROJECT_CATEGORY_ID).Distinct();
                                var categories = GetEntities<T_BS_CHECK_PROJECT_CATEGORY>(e => !e.IS_DELETED && listPROJECT_CATEGORY_ID.Contains(e.ID) && listCateID.Contains(e.ID), pageFilter);
                                result.TotalCount = categories.Count();
                                if (result.TotalCount > 0)
                                {
                                    result.Data = categories.Skip((pageFilter.PageIndex - 1) * pageFilter.Limit).Take(pageFilter.Limit);
                                }
                            }
                        }
                    }
                }
                // A zero count gets an empty list rather than leaving Data unset.
                if (result.TotalCount == 0)
                {
                    result.Data = new List<T_BS_CHECK_PROJECT_CATEGORY>();
                }
            });
        }
    }
}

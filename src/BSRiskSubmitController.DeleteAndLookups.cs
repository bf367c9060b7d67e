/*
 * Deletes a risk submission together with its dependent records, publishes its notice through the
 * approval callback service, and serves two lookups: departments paired with a head user, and
 * candidate checkers near the caller's department. FullDelete reads the submission once with its
 * content graph, collects the IDs of every dependent row into separate lists, then issues the
 * deletes inside a single UnifiedCommit, where it also writes the reset state of the linked safe
 * check. The two lookups run inside SafeGetPagedData, query through GetEntities with the client's
 * page filter, and fill the result's Data and TotalCount themselves.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NPOI.HSSF.Util;
using NPOI.SS.Formula.Functions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 物理删除整个风险管理申请（包括历史审批数据，只打回草稿状态并保留审批人的不清除）
        /// </summary>
        /// <param name="id">id</param>
        [HttpGet]
        [Route("FullDelete")]
        public JsonActionResult<bool> FullDelete(string id)
        {
            return SafeExecute(() =>
            {
                // A malformed or null id throws here, before any entity is read.
                var submitID = new Guid(id);
                // Content rows are loaded with their question reasons, approval audit and notice
                // person, so the loops below can gather IDs from navigation properties.
                T_BS_RISK_SUBMIT entity = this.GetEntity<T_BS_RISK_SUBMIT>(t => t.ID == submitID, false, "Nav_ListRiskSubmitContent", "Nav_ListRiskSubmitContent.Nav_ListRiskQuestionReason", "Nav_ListRiskSubmitContent.Nav_ApproveCheckAudit", "Nav_ListRiskSubmitContent.Nav_SubmitNoticePerson", "Nav_Files");
                if (entity == null)
                {
                    throw new Exception("获取操作信息失败！");
                }
                // The linked safe check is only changed in memory here; UpdateEntity writes it
                // inside the commit, after the submission delete has been queued.
                var entityCheck = GetEntity<T_BS_SAFE_CHECK>(t => t.ID == entity.CHECK_ID);
                if (entityCheck != null)
                {
                    entityCheck.RISKSTATE = (int)MS.Domain.Enums.RiskStateENUM.未处理;
                }
                List<Guid> listSubmitContentID = new List<Guid>();
                List<Guid> listApproveId = new List<Guid>();
                List<Guid> listApproveDetailId = new List<Guid>();
                List<Guid> filesIds = new List<Guid>();
                List<Guid> listSubmitContentResionID = new List<Guid>();
                List<Guid> listNoticeID = new List<Guid>();
                List<Guid> listNoticePersonID = new List<Guid>();

                if (entity.Nav_ListRiskSubmitContent != null && entity.Nav_ListRiskSubmitContent.Count > 0)
                {
                    foreach (var item in entity.Nav_ListRiskSubmitContent)
                    {
                        if (item.RISK_SUBMIT_NOTICE_PERSON_ID != null)
                        {
                            listNoticePersonID.Add(item.RISK_SUBMIT_NOTICE_PERSON_ID.Value);
                        }
                    }
                }

                // For each content row, this records its ID, its approval ID when one is set, and
                // the IDs of its question reasons.
                foreach (var item in entity.Nav_ListRiskSubmitContent)
                {
                    listSubmitContentID.Add(item.ID);
                    //审批
                    if (item.APPROVE_ID != null)
                    {
                        listApproveId.Add(item.APPROVE_ID.Value);
                    }
                    //不合理原因
                    if (item.Nav_ListRiskQuestionReason != null && item.Nav_ListRiskQuestionReason.Any())
                    {
                        listSubmitContentResionID.AddRange(item.Nav_ListRiskQuestionReason.Select(e => e.ID));
                    }
                }
                // Approval details are looked up by approval ID because content rows reference
                // only the approval; an empty listApproveId makes Contains match nothing.
                var t_PF_approve_Detail = GetEntities<T_PF_APPROVE_DETAIL>(t => listApproveId.Contains(t.APPROVE_ID));
                if (t_PF_approve_Detail != null && t_PF_approve_Detail.Any())
                {
                    listApproveDetailId = t_PF_approve_Detail.Select(e => e.ID).ToList();
                }
                if (entity.Nav_Files != null && entity.Nav_Files.Any())
                {
                    filesIds.AddRange(entity.Nav_Files.Select(t => t.ID).ToList());
                }
                // Notices are queried by RISK_SUBMIT_ID rather than read from a navigation
                // property on the submission.
                var submitNotice = GetEntities<T_BS_RISK_SUBMIT_NOTICE>(t => t.RISK_SUBMIT_ID == entity.ID);
                if (submitNotice != null && submitNotice.Any())
                {
                    listNoticeID.AddRange(submitNotice.Select(e => e.ID));
                }
                // 隐患明细的附件（不删时明细删不掉）
                var listContentFileID = GetEntities<T_BS_RISK_SUBMIT_CONTENT_FILE>(t => t.RISK_SUBMIT_CONTENT_ID != null && listSubmitContentID.Contains(t.RISK_SUBMIT_CONTENT_ID.Value)).Select(e => e.ID).ToList();

                // Deletes run with dependents before the rows they point at: approval details
                // before approvals, reasons and content files before content rows, content rows
                // before the notice persons they reference, and notices before the submission
                // itself.
                UnifiedCommit(() =>
                {
                    if (filesIds.Any()) BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_FILE>(filesIds);
                    if (listApproveDetailId.Count > 0) BantchDeleteEntityNoCommit<T_PF_APPROVE_DETAIL>(listApproveDetailId);
                    if (listApproveId.Count > 0) BantchDeleteEntityNoCommit<T_PF_APPROVE>(listApproveId);
                    if (listSubmitContentResionID.Count > 0) BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_CONTENT_REASON>(listSubmitContentResionID);
                    if (listContentFileID.Count > 0) BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_CONTENT_FILE>(listContentFileID);
                    if (listSubmitContentID.Count > 0) BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_CONTENT>(listSubmitContentID);
                    if (listNoticePersonID.Count > 0) BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_NOTICE_PERSON>(listNoticePersonID);
                    if (listNoticeID.Count > 0) BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_NOTICE>(listNoticeID);
                    if (entity != null) DeleteEntityNoCommit<T_BS_RISK_SUBMIT>(entity);
                    if (entityCheck != null) UpdateEntity<T_BS_SAFE_CHECK>(entityCheck);
                });
                return true;
            });
        }
        /// <summary>
        /// 发布风险告知，更改状态为告知并且告知日期为当前日期
        /// </summary>
        /// <param name="id">id</param>
        [HttpGet]
        [Route("Notice")]
        public JsonActionResult<bool> Notice(string id)
        {
            return SafeExecute(() =>
            {
                // The status change and notice date are handled by the callback registered under
                // this route key; the raw id string is passed on unparsed.
                return ApproveCallBackService.CallBack("BS/BSRiskSubmit/Notice",id);
            });
        }
        /// <summary>
        /// 获取部门owner
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetDpartMentNameHeader")]
        public PagedActionResult<T_FM_DEPARTMENT> GetDpartMentNameHeader([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_FM_DEPARTMENT>(result =>
            {
                // Only undeleted departments of the requested org are listed; paging and keyword
                // come from pageFilter.
                Expression<Func<T_FM_DEPARTMENT, bool>> filter = e => !e.IS_DELETED && e.ORG_ID == pageFilter.OrgId;
                var list = this.GetEntities<T_FM_DEPARTMENT>(filter, pageFilter, "Nav_User").ToList();
                if (list != null && list.Count() > 0)
                {
                    var listDepID = list.Select(x => x.ID).ToList();
                    List<Guid> listRoleID = new List<Guid>();                    
                    // Head roles are approval roles whose NAME contains "负责人", with no org
                    // condition on the role query.
                    var roles = base.GetEntities<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("负责人")).ToList();
                    listRoleID = roles.Select(e => e.ID).ToList();

                    if (listDepID.Count > 0 && listRoleID.Count > 0)
                    {
                        // One query fetches every user in the listed departments who holds one of
                        // those roles, so no per-department lookup is needed.
                        var users = this.GetEntities<T_FM_USER>(e => listDepID.Contains(e.DEPARTMENT_ID.Value) && e.APPROVE_ROLE_ID.HasValue && listRoleID.Contains(e.APPROVE_ROLE_ID.Value));
                        var user = new T_FM_USER();
                        foreach (var item in list)
                        {
                            // Where a department has several such users, FirstOrDefault takes
                            // whichever comes first in query order; departments with no match keep
                            // the Nav_User that was loaded with them.
                            user = users.FirstOrDefault(x => x.DEPARTMENT_ID == item.ID);
                            if (user != null)
                                item.Nav_User = user;
                        }
                    }
                    
                }

                // TotalCount is the number of rows GetEntities returned for this page filter, not
                // a separate count of all matching departments.
                result.TotalCount = list.Count;
                result.Data = list;
            });

        }

        [HttpPost]
        [Route("GetChcker")]
        public PagedActionResult<T_FM_USER> GetChcker([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_FM_USER>(result =>
            {
                // The rules are copied first so that removing the RISK_SUBMIT_ID rule from
                // FilterGroup.Rules does not alter the sequence being looped over; once removed,
                // that rule is no longer applied as a user filter.
                var rules = pageFilter.FilterGroup.Rules.ToList();
                Guid submintId = Guid.Empty;
                foreach (FilterRule rule in rules)
                {
                    if (rule.Field == "RISK_SUBMIT_ID")
                    {
                        submintId = new Guid(rule.Value.ToString());
                        pageFilter.FilterGroup.Rules.Remove(rule);
                    }
                }
                // Requires a logged-in user whose record exists and has a department; otherwise
                // .Value or the member access throws.
                Guid? loginid = AppContext.CurrentSession.UserID;
                Guid LoginDEPARTMENT_ID = GetEntity<T_FM_USER>(loginid.Value)
                    .DEPARTMENT_ID.Value;
                Expression<Func<T_FM_USER, bool>> filter = e => !e.IS_DELETED && e.ORG_ID == pageFilter.OrgId;
                // Matches users in the caller's department or up to two levels below it: with the
                // caller in A, a user in B whose parent is A and a user in C whose parent is B
                // both match, while a department three levels down does not.
                filter = filter.And(e => e.DEPARTMENT_ID == LoginDEPARTMENT_ID || (e.Nav_Department != null && e.Nav_Department.Nav_Parent.ID == LoginDEPARTMENT_ID) || (e.Nav_Department.Nav_Parent != null && e.Nav_Department.Nav_Parent.Nav_Parent.ID == LoginDEPARTMENT_ID));
                List<T_FM_USER> list = new List<T_FM_USER>();
                // Results are made distinct and sorted by NAME before the count, so TotalCount
                // covers every match and not just one page.
                var users = this.GetEntities<T_FM_USER>(filter, pageFilter, "Nav_Department.Nav_Parent.Nav_Parent").Distinct().OrderBy(e=>e.NAME);
                result.TotalCount = users.Count();
                // The page is cut here: with PageIndex 2 and Limit 10, rows 11 to 20 of the sorted
                // set are returned.
                list = users.Skip((pageFilter.PageIndex - 1) * pageFilter.Limit).Take(pageFilter.Limit).ToList();
                result.Data = list;
            });

        }
    }
}

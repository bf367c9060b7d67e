/*
 * Serves the safe-check Web API endpoints. They load one check with its details, users, signatures
 * and approval trails sorted for display, run paged queries over checks and over project
 * categories limited by check type, react to approval callbacks by resetting or returning a check,
 * and list the users still active in a check group. The lookup endpoints read the target ID from
 * the "ID" rule of the posted filter, and every endpoint runs its body inside SafeExecute or
 * SafeGetPagedData.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 获取某个检查相关的全部信息，包含检查单，检查明细，检查人员
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetCheckAllInfo034View")]
        public JsonActionResult<T_BS_SAFE_CHECK> GetCheckAllInfo034View([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // If several rules are named "ID", the last one wins; a value that is not a GUID
                // string makes the Guid constructor throw.
                Guid safe_check_id = Guid.Empty;
                foreach (var f in filter.FilterGroup.Rules)
                {
                    if (f.Field == "ID")
                    {
                        safe_check_id = new Guid(f.Value.ToString());
                    }
                }
                if (safe_check_id != Guid.Empty)
                {
                    // The posted ID may belong to a check record rather than a check; when a
                    // record is found, the "ID" rule is rewritten to the record's SAFE_CHECK_ID so
                    // the filter loads the parent check. For example, posting record R whose
                    // SAFE_CHECK_ID is C makes the query below return check C.
                    var checkRecord = GetEntity<T_BS_SAFE_CHECK_RECORD>(safe_check_id);
                    if (checkRecord != null)
                    {
                        foreach (var f in filter.FilterGroup.Rules)
                        {
                            if (f.Field == "ID")
                            {
                                f.Value = checkRecord.SAFE_CHECK_ID;
                            }
                        }
                    }
                }
                // Any include path starting with Nav_ListSafeCheckDetail is dropped, because the
                // detail list is assigned from CombinNav after loading and an included copy would
                // be replaced anyway.
                var Include = new List<string>();
                foreach (var inc in filter.Include)
                {
                    if (inc.StartsWith("Nav_ListSafeCheckDetail")) continue;
                    Include.Add(inc);
                }
                filter.Include = Include;
                // An ID that matches neither a record nor a check is reported as not found.
                T_BS_SAFE_CHECK entity = GetEntity<T_BS_SAFE_CHECK>(null, filter);
                if (entity == null)
                {
                    throw new Exception("获取检查信息失败！");
                }
                entity.Nav_ListSafeCheckDetail = CombinNav(entity.ID);
                // CHECKOBJECT is cast to BSMineTypeEnum only to fill its display description.
                entity.CHECKOBJECT_DESCRIPTION = EnumExtensions.GetDescription((BSMineTypeEnum)entity.CHECKOBJECT);
                if (entity.Nav_ListSafeCheckDetail != null && entity.Nav_ListSafeCheckDetail.Any())
                {
                    entity.Nav_ListSafeCheckDetail = entity.Nav_ListSafeCheckDetail.OrderBy(e => e.ROW_NO).ToList();
                }
                foreach (var detail in entity.Nav_ListSafeCheckDetail)
                {
                    // Descriptions are filled only for a positive CHECKRESULT. A null or zero
                    // QUESTION_LEVEL gives an empty description instead of an enum lookup.
                    if (detail.CHECKRESULT != null && detail.CHECKRESULT > 0)
                    {
                        detail.CHECKRESULT_DESCRIPTION = EnumExtensions.GetDescription((CHECKRESULTEnum)detail.CHECKRESULT);
                        detail.QUESTION_LEVEL_DESCRIPTION = detail.QUESTION_LEVEL == null || detail.QUESTION_LEVEL == 0 ? "" : EnumExtensions.GetDescription((BSQuestionLevelEnum)detail.QUESTION_LEVEL);
                    }
                }
                if (entity.Nav_ListSafeCheckDetail != null && entity.Nav_ListSafeCheckDetail.Count > 0)
                {
                    foreach (var cd in entity.Nav_ListSafeCheckDetail)
                    {
                        if (cd.Nav_ListCheckDetailUser != null)
                        {
                            // Users are sorted by ISMAINCHECK in descending order, so entries with
                            // the larger value come first within each detail.
                            cd.Nav_ListCheckDetailUser = cd.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                        }
                    }
                }
                if (entity.Nav_ListCheckUserSign != null && entity.Nav_ListCheckUserSign.Count() > 0)
                {
                    // Signatures are shown in the order they were created.
                    entity.Nav_ListCheckUserSign = entity.Nav_ListCheckUserSign.OrderBy(e => e.CREATE_TIME).ToList();
                }
                if (entity.Nav_Approve != null && entity.Nav_Approve.Nav_ApproveDetails.Count > 0)
                {
                    entity.Nav_Approve.Nav_ApproveDetails = entity.Nav_Approve.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();//根据序号进行还原
                }
                // The audit approval is a separate trail from Nav_Approve and gets the same NUM
                // ordering.
                if (entity.Nav_ApproveCheckAudit != null && entity.Nav_ApproveCheckAudit.Nav_ApproveDetails.Count > 0)
                {
                    entity.Nav_ApproveCheckAudit.Nav_ApproveDetails = entity.Nav_ApproveCheckAudit.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();//根据序号进行还原
                }
                return entity;
            });
        }
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_SAFE_CHECK>(result =>
            {
                // Adds no predicate of its own: the posted page filter alone decides which checks
                // are returned and in what order.
                var paged = GetOrderPageEntities<T_BS_SAFE_CHECK>(null, pageFilter);
                result.Data = paged.Data;
                result.TotalCount = paged.TotalCount;
            });
        }

        /// <summary>
        /// 检查项目分类 分页查询 
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("SubCateOrderPaged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_PROJECT_CATEGORY> SubCateOrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_PROJECT_PROJECT_CATEGORY>(result =>
            {

                List<FilterRule> SortRules = new List<FilterRule>();

                // The loop walks this copied list, so the CHECK_TYPE_ID rule can be removed from
                // the original rule collection without breaking the iteration.
                SortRules = pageFilter.FilterGroup.Rules.ToList();
                Guid CHECK_TYPE_ID = Guid.Empty;
                foreach (var sort in SortRules)
                {
                    if (sort.Field == "CHECK_TYPE_ID")
                    {
                        // The rule is taken out of the filter because check type is applied
                        // through the category link table below, not as a field of the paged
                        // entity. Guid.Parse throws on a malformed value. Without this rule
                        // CHECK_TYPE_ID stays Guid.Empty, and only links stored with an empty
                        // check type would match.
                        CHECK_TYPE_ID = Guid.Parse(sort.Value.ToString());

                        pageFilter.FilterGroup.Rules.Remove(sort);
                    }
                }

                // Links with a null CHECK_TYPE_ID never match.
                var listCategoryCheckType = GetEntities<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE>(e => e.CHECK_TYPE_ID.HasValue && e.CHECK_TYPE_ID == CHECK_TYPE_ID, null, new string[] { "Nav_ProjectCategory" });



                if (listCategoryCheckType == null || !listCategoryCheckType.Any())
                {
                    // Only TotalCount is set here; Data is left as SafeGetPagedData created it.
                    result.TotalCount = 0;
                }
                else
                {
                    // The category IDs feed the Contains test in the expression below. For
                    // example, if check type T links to categories A and B, only undeleted rows
                    // whose CHECK_PROJECT_CATEGORY_ID is A or B are paged.
                    IEnumerable<Guid?> listPROJECT_CATEGORY_ID = listCategoryCheckType.Select(e => e.PROJECT_CATEGORY_ID);

                    Expression<Func<T_BS_CHECK_PROJECT_PROJECT_CATEGORY, bool>> expression = e => !e.IS_DELETED && listPROJECT_CATEGORY_ID.Contains(e.CHECK_PROJECT_CATEGORY_ID);

                    var paged = GetOrderPageEntities<T_BS_CHECK_PROJECT_PROJECT_CATEGORY>(expression, pageFilter);
                    result.Data = paged.Data;
                    result.TotalCount = paged.TotalCount;

                }
            });
        }
        /// <summary>
        /// 用于034检查记录导入057使用
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("BS034View2BS057")]
        public JsonActionResult<int> BS034View2BS057([FromBody] KeywordFilter filter)
        {

            return SafeExecute(() =>
            {
                // Returns whatever integer Save produces for the posted filter.
                return Save(filter);
            });
        }
        /// <summary>
        /// 审批工作计划审批退回首次提报
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("CheckPlanReject")]
        public JsonActionResult<bool> CheckPlanReject([FromBody] T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // Only a STATUS of 0 resets the check; any other status returns false and changes
                // nothing.
                if (entity.STATUS == 0)
                {
                    // THIRDBILLID holds the ID of the check this approval belongs to.
                    T_BS_SAFE_CHECK safeCheck = GetEntity<T_BS_SAFE_CHECK>(e => e.ID == entity.THIRDBILLID);
                    // Clearing IS_AUDITED and saving through the service returns the check to its
                    // state before the plan was submitted.
                    safeCheck.IS_AUDITED = false;
                    BSSafeCheckService service = (BSSafeCheckService)ServiceProvider.GetService(typeof(BSSafeCheckService));
                    service.UpdateT_BS_SAFE_CHECK(safeCheck, true);
                    return true;
                }
                return false;
            });
        }
        /// <summary>
        ///     发起审核被退回
        /// </summary>
        /// <param name="entity"></param>
        [HttpPost, Route("CheckAuditBack")]
        public JsonActionResult<bool> CheckAuditBack([FromBody] T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // Only a STATUS of 0 hands the check to BackCheckAudit, yet the endpoint returns
                // true for every status.
                if (entity.STATUS == 0)
                {
                    // THIRDBILLID is nullable, so this cast throws if the approval carries no bill
                    // ID.
                    T_BS_SAFE_CHECK safeCheck = GetEntity((Guid)entity.THIRDBILLID);

                    BSSafeCheckService service = (BSSafeCheckService)ServiceProvider.GetService(typeof(BSSafeCheckService));
                    service.BackCheckAudit(safeCheck);
                }
                return true;
            });
        }

        /// <summary>
        ///     发起审核被审批通过或被退回
        /// </summary>
        /// <param name="entity"></param>
        [HttpPost, Route("CheckAuditEndNew")]
        public JsonActionResult<bool> CheckAuditEndNew([FromBody] T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // A STATUS of 0 goes to BackApproveOverRideQJH. Any other status is forwarded to
                // the shared callback service together with this endpoint's route string.
                return entity.STATUS == 0 ? BackApproveOverRideQJH(entity) : ApproveCallBackService.CallBackNew("BS/BSSafeCheck/CheckAuditEndNew", entity, true);

            });
        }

        /// <summary>
        /// 用于检查检查组切换人员时，查询该组人员信息
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>

        [HttpPost, Route("GetUserChange")]
        public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_USER_CHANGE> GetUserChange([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // No data is queried here. The result only echoes the requested ID and the
                // caller's OrgId, and a missing or empty ID is rejected.
                Guid ID = Guid.Empty;
                foreach (var f in filter.FilterGroup.Rules)
                {
                    if (f.Field == "ID")
                    {
                        ID = new Guid(f.Value.ToString());
                    }
                }
                if (ID == Guid.Empty)
                {
                    throw new Exception("获取信息失败！");
                }
                return new T_BS_SAFE_CHECK_DETAIL_USER_CHANGE()
                { 
                ID= ID,
                ORG_ID=filter.OrgId
                };
            });
        }

        /// <summary>
        /// 用于检查检查组切换人员时，查询该组人员信息
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("ListChangeUsers")]
        public JsonActionResult<IEnumerable<T_FM_USER>> ListChangeUsers([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                Guid ID = Guid.Empty;
                foreach (var f in filter.FilterGroup.Rules)
                {
                    if (f.Field == "ID")
                    {
                        ID = new Guid(f.Value.ToString());
                    }
                }
                if (ID == Guid.Empty)
                {
                    throw new Exception("获取信息失败！");
                }
                // Collects the distinct users of the check whose detail state is anything other
                // than 检查结束, that is, those still able to take part.
                IEnumerable<Guid> listUserID = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == ID && e.SAFECHECKSTATE != (int)SafeCheckDetailUserState.检查结束).Select(e => e.USER_ID).Distinct();
                // When no such user exists, the error says whether the check itself is missing or
                // exists in a state that leaves no active users, and names that state.
                if (listUserID == null || !listUserID.Any())
                {
                    var entity = GetEntity<T_BS_SAFE_CHECK>(ID);

                    if (entity == null)
                    {
                        throw new Exception("获取检查信息失败！");
                    }
                    else
                    {
                        throw new Exception("获取检查人员信息失败！检查记录状态【" + EnumExtensions.GetDescription(entity.STATECHECK) + "】");
                    }

                }
                // Returns the user records whose IDs were collected above.
                return GetEntities<T_FM_USER>(e => listUserID.Contains(e.ID));
            });
        }
    }

}

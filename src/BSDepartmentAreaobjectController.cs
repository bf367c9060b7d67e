/*
 * Exposes three endpoints over department check-object rows and risk areas. FullUpdate saves one
 * department's row, refusing a second active row for the same department. When ISDOWNSAME is set,
 * it also copies the CHECKOBJECT value to the departments that GetDepartmentIds reports, updating
 * rows whose value differs and creating rows where none exist. All of these writes go through one
 * UnifiedCommit call. OrderPagedObject and OrderPagedObjectSub page the organisation's non-deleted
 * risk areas after taking the CHECKOBJECT rule (and, in the second, a Nav_ListCheckRiskArea rule)
 * out of the filter. They turn that value into a restriction on the area's DEPARTMENT_ID, using
 * the department ids of rows with a matching check object.
 */
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Domain.Entities.FM;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.MS.Domain.Enums;
using System;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>  
    ///BSDepartmentAreaobject管理
    /// </summary>
    [Route("api/BS/BSDepartmentAreaobject")]
    public class BSDepartmentAreaobjectController : AuthorizeApiController<T_BS_DEPARTMENT_AREAOBJECT>
    {
        /// <summary>
        /// Read only by FullUpdate, to fetch the department ids that the check object is copied
        /// down to.
        /// </summary>
        private IFMDepartmentService DepartmentService { get; set; }

        /// <summary>  
        /// 创建BSDepartmentAreaobjectController
        /// </summary>  
        /// <param name="departmentService">注入部门服务接口IFMDepartmentService</param> 
        public BSDepartmentAreaobjectController(IFMDepartmentService departmentService)
        {
            DepartmentService = departmentService;
        }


        /// <summary>
        ///  完整实体更新，常规用法
        /// </summary>
        /// <param name="entity">实体数据</param>
        /// <returns>是否成功</returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_DEPARTMENT_AREAOBJECT entity)
        {
            return SafeExecute(() =>
            {
                // Keeps at most one active row per department: any other non-deleted row for the
                // same DEPARTMENTID, excluding this one by ID, aborts the whole update.
                var existEntity = GetEntity<T_BS_DEPARTMENT_AREAOBJECT>(e => e.DEPARTMENTID == entity.DEPARTMENTID && e.ID != entity.ID && !e.IS_DELETED);
                if (existEntity != null)
                {
                    throw new Exception("该部门已经设置过所属范围，操作失败！");
                }
                // listResult holds existing rows whose CHECKOBJECT changes; listResultAdd holds
                // new rows for departments that have none yet.
                List<T_BS_DEPARTMENT_AREAOBJECT> listResult = new List<T_BS_DEPARTMENT_AREAOBJECT>();
                List<T_BS_DEPARTMENT_AREAOBJECT> listResultAdd = new List<T_BS_DEPARTMENT_AREAOBJECT>();
                if (entity.ISDOWNSAME)
                {
                    List<Guid> departmentIds = new List<Guid>();
                    departmentIds.Add(entity.DEPARTMENTID);
                    // The list is seeded with the department itself and filled by reference.
                    // ORG_ID must have a value here, because .Value on a null Guid? throws
                    // InvalidOperationException.
                    this.DepartmentService.GetDepartmentIds(entity.ORG_ID.Value, new List<Guid>() { entity.DEPARTMENTID }, ref departmentIds);
                    // Removes the edited department so it is not given a second row; the entity
                    // itself is saved separately below.
                    departmentIds.Remove(entity.DEPARTMENTID);
                    if (departmentIds.Count > 0)
                    {
                        IEnumerable<T_BS_DEPARTMENT_AREAOBJECT> daoList = GetEntities<T_BS_DEPARTMENT_AREAOBJECT>(e => departmentIds.Contains(e.DEPARTMENTID) && !e.IS_DELETED);
                        foreach (T_BS_DEPARTMENT_AREAOBJECT dao in daoList)
                        {
                            // Striking each department that already has a row leaves departmentIds
                            // holding only departments without one. For example, with returned ids
                            // A, B and C, where A's row already matches and B's differs, B is
                            // updated, A is left alone and C gets a new row.
                            departmentIds.Remove(dao.DEPARTMENTID);
                            if (dao.CHECKOBJECT != entity.CHECKOBJECT)
                            {
                                dao.CHECKOBJECT = entity.CHECKOBJECT;
                                listResult.Add(dao);
                            }
                        }
                        if (departmentIds.Count > 0)
                        {
                            foreach (Guid item in departmentIds)
                            {
                                // New rows copy the check object and ORG_ID from the edited
                                // entity, start not deleted, and record the current session user
                                // as both creator and modifier.
                                T_BS_DEPARTMENT_AREAOBJECT depAreaObj = new T_BS_DEPARTMENT_AREAOBJECT();
                                depAreaObj.ID = Guid.NewGuid();
                                depAreaObj.CHECKOBJECT = entity.CHECKOBJECT;
                                depAreaObj.DEPARTMENTID = item;
                                depAreaObj.IS_DELETED = false;
                                depAreaObj.ORG_ID = entity.ORG_ID;
                                depAreaObj.CREATE_TIME = DateTime.Now;
                                // Modify time is set to the same instant as create time, so a
                                // fresh row shows no later edit.
                                depAreaObj.MODIFY_TIME = depAreaObj.CREATE_TIME;
                                depAreaObj.CREATER_ID = AppContext.CurrentSession.UserID;
                                depAreaObj.MODIFIER_ID = AppContext.CurrentSession.UserID;
                                listResultAdd.Add(depAreaObj);
                            }
                        }
                    }
                }
                // All three no-commit writes are handed to a single UnifiedCommit call, together
                // with the edited entity, the changed rows and the added rows.
                UnifiedCommit(() =>
                {
                    if (entity != null) UpdateEntityNoCommit(entity);
                    if (listResult.Any()) BantchUpdateEntityNoCommit(listResult);
                    if (listResultAdd.Any()) BantchAddEntityNoCommit(listResultAdd);
                });
                return true;
            });
        }

        /// <summary>
        /// 返回部门自定义区域的风险区域
        /// </summary>
        /// <returns>查询对象</returns>
        [HttpPost]
        [Route("OrderPagedObject")]
        public PagedActionResult<T_HM_RISK_AREA> OrderPagedObject([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_HM_RISK_AREA>(result =>
            {
                // Stays null unless a CHECKOBJECT rule is found, and null means the department
                // restriction is not applied.
                BSMineTypeEnum? CHECKOBJECT = null;
                if (pageFilter.FilterGroup.Groups != null && pageFilter.FilterGroup.Groups.Count > 0)
                {
                    //暂时只处理分组过滤条件下的


                    //处理组下的
                    var groupList = pageFilter.FilterGroup.Groups.ToList();
                    // Only the first group's rules are searched. The loop runs backwards so that
                    // removing a rule does not shift the indexes still to be visited.
                    var groupRules = groupList[0].Rules.ToList();
                    for (int i = groupRules.Count - 1; i > -1; i--)
                    {
                        if (groupRules[i].Field == "CHECKOBJECT")
                        {
                            // The rule value is parsed as an integer and cast to the enum. The
                            // rule is then removed, so the paging query does not see a field that
                            // is handled here.
                            CHECKOBJECT = (BSMineTypeEnum)int.Parse(groupRules[i].Value.ToString());
                            groupRules.Remove(groupRules[i]);
                            groupList[0].Rules = groupRules;
                        }
                    }
                    pageFilter.FilterGroup.Groups = groupList;
                }
                // Root rules are scanned only if no group supplied a value. When the group has
                // one, a root CHECKOBJECT rule is left in the filter untouched.
                if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Count > 0 && !CHECKOBJECT.HasValue)
                {
                    //处理根下的
                    var groupRules = pageFilter.FilterGroup.Rules.ToList();
                    for (int i = groupRules.Count - 1; i > -1; i--)
                    {
                        if (groupRules[i].Field == "CHECKOBJECT")
                        {
                            CHECKOBJECT = (BSMineTypeEnum)int.Parse(groupRules[i].Value.ToString());
                            groupRules.Remove(groupRules[i]);
                        }
                    }
                    pageFilter.FilterGroup.Rules = groupRules;
                }
                // Base condition for every branch: the request's organisation and not deleted.
                System.Linq.Expressions.Expression<Func<T_HM_RISK_AREA, bool>> where = e => e.ORG_ID == pageFilter.OrgId && e.IS_DELETED== false;
                // A missing value or All pages every area of the organisation with no department
                // condition.
                if (CHECKOBJECT == null || CHECKOBJECT == BSMineTypeEnum.All)
                {
                    var pagedResult = GetOrderPageEntities(where, pageFilter);
                    result.Data = pagedResult.Data;
                    result.TotalCount = pagedResult.TotalCount;
                }
                else
                {
                    // Rows are matched on the integer value of the check object, and deleted rows
                    // are skipped.
                    IEnumerable<T_BS_DEPARTMENT_AREAOBJECT> listDepAreaObj = GetEntities<T_BS_DEPARTMENT_AREAOBJECT>(e => (int)e.CHECKOBJECT == (int)CHECKOBJECT.Value && !e.IS_DELETED);
                    if (listDepAreaObj != null && listDepAreaObj.Any())
                    {
                        // Areas with no department always pass. An area with a department passes
                        // only if that department has a matching row. For example, with mapped
                        // departments {D1}, areas on D1 and areas without a department are
                        // returned, but areas on D2 are not.
                        List<Guid> listDepID = listDepAreaObj.Select(e => e.DEPARTMENTID).Distinct().ToList();
                        where = where.And(e => !e.DEPARTMENT_ID.HasValue || (e.DEPARTMENT_ID.HasValue && listDepID.Contains(e.DEPARTMENT_ID.Value)));

                        var pagedResult = GetOrderPageEntities(where, pageFilter);
                        result.Data = pagedResult.Data;
                        result.TotalCount = pagedResult.TotalCount;
                    }
                    else
                    {
                        // With no matching rows, the result is empty with a total of 0, including
                        // areas that have no department.
                        result.Data = new List<T_HM_RISK_AREA>();
                        result.TotalCount = 0;
                    }
                }
            });
        }
        /// <summary>  
        /// 复杂排序分页查询，返回分装实体数据.返回查询对象。
        /// </summary>  
        /// <param name="pageFilter">过滤和分页条件</param>
        /// <returns>分装实体数据</returns>  
        [HttpPost]
        [Route("OrderPagedObjectSub")]
        public PagedActionResult<T_HM_RISK_AREA> OrderPagedObjectSub([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_HM_RISK_AREA>(result =>
            {
                BSMineTypeEnum? CHECKOBJECT = null;
                // Filled from a Nav_ListCheckRiskArea rule. When it is non-empty, it overrides the
                // CHECKOBJECT handling below.
                List<Guid> listAreaID = new List<Guid>();
                // Only root rules are examined here; group rules are passed on unchanged.
                if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Count > 0)
                {
                    var groupRules = pageFilter.FilterGroup.Rules.ToList();
                    for (int i = groupRules.Count - 1; i > -1; i--)
                    {
                        if (groupRules[i].Field == "CHECKOBJECT")
                        {
                            CHECKOBJECT = (BSMineTypeEnum)int.Parse(groupRules[i].Value.ToString());
                            groupRules.Remove(groupRules[i]);
                        }else if (groupRules[i].Field == "Nav_ListCheckRiskArea")
                        {
                            // The rule value is JSON for a list of AreaSearch items. Items with
                            // IS_DELETED null or false contribute their RISK_AREA_ID, duplicates
                            // removed.
                            List<AreaSearch> list = JsonHelper.FromJson<List<AreaSearch>>(groupRules[i].Value.ToString());
                            // If the projection throws, for instance because parsing gave null,
                            // the exception is swallowed and the rule remains in the filter.
                            try
                            {
                                listAreaID = list.Where(e => !e.IS_DELETED.HasValue || e.IS_DELETED.Value == false).Select(e => e.RISK_AREA_ID).Distinct().ToList();
                                groupRules.Remove(groupRules[i]);
                            }
                            catch
                            { }
                        }
                    }
                    pageFilter.FilterGroup.Rules = groupRules;

                }
                System.Linq.Expressions.Expression<Func<T_HM_RISK_AREA, bool>> where = e => e.ORG_ID == pageFilter.OrgId && e.IS_DELETED==false;
                // An explicit area list wins: only those area ids are paged, and any CHECKOBJECT
                // value is ignored.
                if (listAreaID.Count > 0)
                {
                    where = where.And(e => listAreaID.Contains(e.ID));
                    var pagedResult = GetOrderPageEntities(where, pageFilter);
                    result.Data = pagedResult.Data;
                    result.TotalCount = pagedResult.TotalCount;
                }
                else
                {
                    if (CHECKOBJECT == null || CHECKOBJECT == BSMineTypeEnum.All)
                    {
                        var pagedResult = GetOrderPageEntities(where, pageFilter);
                        result.Data = pagedResult.Data;
                        result.TotalCount = pagedResult.TotalCount;
                    }
                    else
                    {
                        // This matches OrderPagedObject except for the condition added next.
                        IEnumerable<T_BS_DEPARTMENT_AREAOBJECT> listDepAreaObj = GetEntities<T_BS_DEPARTMENT_AREAOBJECT>(e => (int)e.CHECKOBJECT == (int)CHECKOBJECT.Value && !e.IS_DELETED);
                        if (listDepAreaObj != null && listDepAreaObj.Any())
                        {
                            List<Guid> listDepID = listDepAreaObj.Select(e => e.DEPARTMENTID).Distinct().ToList();
                            where = where.And(e => e.DEPARTMENT_ID.HasValue && listDepID.Contains(e.DEPARTMENT_ID.Value));
                            var pagedResult = GetOrderPageEntities(where, pageFilter);
                            result.Data = pagedResult.Data;
                            result.TotalCount = pagedResult.TotalCount;
                        }
                        else
                        {
                            // With no matching rows, an empty page with total 0 is returned.
                            result.Data = new List<T_HM_RISK_AREA>();
                            result.TotalCount = 0;
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Item shape for the JSON in a Nav_ListCheckRiskArea rule value. Only RISK_AREA_ID and
    /// IS_DELETED are read by OrderPagedObjectSub.
    /// </summary>
    public class AreaSearch
    {
        public Guid RISK_AREA_ID { get; set; }
        public Guid ID { get; set; }
        public Guid SAFE_CHECK_ID { get; set; }
        public Guid ORG_ID { get; set; }
        /// <summary>
        /// Null is treated like false, so the item counts as not deleted.
        /// </summary>
        public bool? IS_DELETED { get; set; }
    }
}

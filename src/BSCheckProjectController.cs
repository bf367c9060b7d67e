/*
 * A Web API controller for check-project records with three POST endpoints. FullUpdate requires at
 * least one live category link on the submitted entity and rejects duplicate categories among
 * them. It then saves the entity and every category link, including those flagged deleted, inside
 * one UnifiedCommit call. OrderPagedSub takes a JSON list of selected rows out of the filter
 * rules, turns it into a set of project IDs and pages only the non-deleted projects in that set.
 * OrderPaged moves the rules of a single nested group to the top level when the top level has
 * none, then runs the generic paged query; BS032SubSelectProject is the shape that JSON list is
 * read into.
 */
using NORNEZA.BaseData.Services;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查点  数据服务
    /// </summary>
    [Route("api/BS/BSCheckProject")]
    public class BSCheckProjectController : AuthorizeApiController<NORNEZA.MS.Domain.Entities.BS.T_BS_CHECK_PROJECT>
    {
        #region 保存自定义方法

        /// <summary>
        /// 全量更新数据
        /// </summary>
        /// <param name="entity">全量更新数据</param>
        /// <returns>是否成功</returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] NORNEZA.MS.Domain.Entities.BS.T_BS_CHECK_PROJECT entity)
        {
            return SafeExecute(() =>
            {

                #region 检查项目分类

                // The full list, with rows flagged deleted, is kept for saving at the end, while
                // only the live rows are validated.
                var listCheckProjectProjectCategoryAll = entity.Nav_ListCheckProjectProjectCategory.ToList();
                var listCheckProjectProjectCategory = listCheckProjectProjectCategoryAll.FindAll(e => e.IS_DELETED == false);
                if (listCheckProjectProjectCategory == null || listCheckProjectProjectCategory.Count < 1)
                {
                    throw new Exception("请新增检查项目分类!");
                }
                //检查项目分类 
                if (listCheckProjectProjectCategory.Count > 1)
                {
                    // Compares every pair once; the message uses 1-based positions in the live
                    // list, so duplicates at indexes 0 and 2 report items 1 and 3.
                    for (int i = 0; i < listCheckProjectProjectCategory.Count; i++)
                    {
                        for (int j = i + 1; j < listCheckProjectProjectCategory.Count; j++)
                        {
                            if (listCheckProjectProjectCategory[i].CHECK_PROJECT_CATEGORY_ID == listCheckProjectProjectCategory[j].CHECK_PROJECT_CATEGORY_ID)
                            {
                                throw new Exception("检查项目分类第【" + (i + 1) + "】项与第【" + (j + 1) + "】项不能重复!");
                            }
                        }
                    }
                }
                #endregion

                // Both writes use the NoCommit variants and are handed to UnifiedCommit together,
                // after validation has passed.
                UnifiedCommit(() =>
                {
                    if (entity != null)
                        UpdateEntityNoCommit(entity);

                    if (listCheckProjectProjectCategoryAll.Any()) BantchSaveEntityNoCommit(listCheckProjectProjectCategoryAll);
                });
                return true;
            });

        }
        #endregion

        #region 自定义方法

        /// <summary>
        /// 根据安全检查ID查询检查点子列表
        /// </summary>
        /// <param name="pageFilter">查询条件</param>
        /// <returns>分页数据</returns>
        [HttpPost]
        [Route("OrderPagedSub")]
        public PagedActionResult<NORNEZA.MS.Domain.Entities.BS.T_BS_CHECK_PROJECT> OrderPagedSub([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData((result) =>
            {
                // Stays empty unless a Nav_ListCheckProject rule is processed, and an empty list
                // yields an empty page below.
                List<Guid> listProjectID = new List<Guid>();
                //筛选条件
                if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Count > 0)
                {
                    //取出筛选列表
                    var listFilterRules = pageFilter.FilterGroup.Rules.ToList();
                    //倒序循环判断
                    for (int i = listFilterRules.Count - 1; i > -1; i--)
                    {
                        //安全检查点
                        if (listFilterRules[i].Field == "Nav_ListCheckProject")
                        {
                            //查询条件转列表
                            var listSafeCheckProject = JsonHelper.FromJson<List<BS032SubSelectProject>>(listFilterRules[i].Value.ToString());

                            // Any failure while extracting IDs or removing the rule is swallowed,
                            // which leaves the rule in place. The loop runs backwards, so Remove
                            // never shifts an index still to be visited. If several such rules
                            // exist, the one with the lowest index is processed last and its IDs
                            // win.
                            try
                            {
                                //取出检查项目ID
                                listProjectID = listSafeCheckProject.FindAll(e => e.IS_DELETED != true).Select(e => e.CHECK_PROJECT_ID).Distinct().ToList();

                                //移出筛选条件
                                listFilterRules.Remove(listFilterRules[i]);
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Writes the pruned rules back so the pseudo-field Nav_ListCheckProject does
                    // not reach the generic query.
                    pageFilter.FilterGroup.Rules = listFilterRules;
                }
                // For example, if every selected row has IS_DELETED true, no IDs remain and an
                // empty page with TotalCount 0 is returned without a query.
                if (listProjectID.Count < 1)
                {
                    result.Data = new List<T_BS_CHECK_PROJECT>();
                    result.TotalCount = 0;
                }
                else
                {
                    //表达式
                    System.Linq.Expressions.Expression<Func<T_BS_CHECK_PROJECT, bool>> expProject = e => e.IS_DELETED == false && listProjectID.Contains(e.ID);
                    // The expression keeps only non-deleted projects whose ID is in the selected
                    // set, and the remaining rules in pageFilter still apply.
                    var res = GetOrderPageEntities<NORNEZA.MS.Domain.Entities.BS.T_BS_CHECK_PROJECT>(expProject, pageFilter);

                    #region 组装返回
                    result.Data = res.Data;
                    result.TotalCount = res.TotalCount;
                    #endregion
                }

            });
        }
        #endregion

        #region 状态
        /// <summary>
        /// 排序分页查询检查点
        /// </summary>
        /// <param name="pageFilter">查询条件</param>
        /// <returns>分页数据</returns>
        [HttpPost]
        [Route("OrderPagedSTATUS")]
        public PagedActionResult<NORNEZA.MS.Domain.Entities.BS.T_BS_CHECK_PROJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData((result) =>
            {
                // Applies only when the top level has no rules and there is exactly one group. For
                // example, one group holding two rules makes those two the top-level rules, while
                // the group itself stays in Groups.
                if (pageFilter.FilterGroup.Rules.Count() == 0 && pageFilter.FilterGroup.Groups != null && pageFilter.FilterGroup.Groups.Any() && pageFilter.FilterGroup.Groups.Count() == 1)
                {
                    pageFilter.FilterGroup.Rules = pageFilter.FilterGroup.Groups.ToList()[0].Rules;
                }
                // No extra expression is passed, so the filtering comes only from pageFilter.
                var res = GetOrderPageEntities<NORNEZA.MS.Domain.Entities.BS.T_BS_CHECK_PROJECT>(pageFilter: pageFilter);

                #region 组装返回
                result.Data = res.Data;
                result.TotalCount = res.TotalCount;
                #endregion
            });
        }
        #endregion
    }

    /// <summary>
    /// 安全检查明细-子表 筛选复选框专用参数
    /// </summary>
    public class BS032SubSelectProject
    {
        /// <summary>
        /// 检查项目ID
        /// </summary>
        public Guid CHECK_PROJECT_ID { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// 安全检查ID
        /// </summary>
        public Guid SAFE_CHECK_ID { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IS_DELETED { get; set; }

        /// <summary>
        /// 组织ID
        /// </summary>
        public Guid ORG_ID { get; set; }
    }
}

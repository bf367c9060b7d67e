/*
 * Exposes the api/BS/BSCheckProjectCategory endpoints for listing and saving inspection project
 * categories, plus some plain data shapes. FullUpdate takes the category's object links and
 * check-type links off the posted entity and validates them and the name. It then writes the
 * category and both link lists in one unified commit. OrderPagedObjType reads the posted filter
 * rules to pick a path: an unpaged lookup through the category/check-type link table, or a paged
 * query built as an expression. BS032SubSelectProjectCategory is the JSON shape parsed from one of
 * those rules.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// Flat all-string row; the last two columns start from enum descriptions rather than null.
    /// </summary>
    public class OutPutData
    {
        public string CHECKOBJECT { get; set; }
        public string AREA_NAME { get; set; }
        public string CHECK_TYPE_NAME { get; set; }
        public string CHECK_PROJECT_CATEGORY_NAME { get; set; }

        public string CHECK_TYPE_LEVEL_NAME { get; set; }
        public string List_DEPARTMENT_NAME { get; set; }
        public string JCZQ { get; set; }
        public string CHECK_PROJECT_NAME { get; set; }
        public string CHECKCONTENT { get; set; }
        public string CHECKPROOF { get; set; }
        public string DESCREPTION { get; set; }
        public string QUESTION_LEVEL { get; set; }
        public string DEMAND { get; set; }
        /// <summary>
        /// Rows that never set this column carry the description of BSSeriousRiskEnum.过程管理.
        /// </summary>
        public string SERIOUS_RISK { get; set; } =  BSSeriousRiskEnum.过程管理.GetDescription();
        public string RESPONOBJECT { get; set; } = BSPLANCHECKOBJECTEnum.班组.GetDescription();

        
    }
    /// <summary>
    /// Bundles rows with lists of column data indexes and column titles.
    /// </summary>
    public class OutPutInfo
    {
        public List<OutPutData> listData { get; set; }
        public List<string> listColDataIndex { get; set; }
        public List<string> listColDataTitle { get; set; }
    }
    /// <summary>
    /// 检查项目分类接口
    /// </summary>
    [Route("api/BS/BSCheckProjectCategory")]
    public class BSCheckProjectCategoryController : AuthorizeApiController<T_BS_CHECK_PROJECT_CATEGORY>
    {
        /// <summary>
        /// 分页获取检查项目分类
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paging, ordering and filtering are left entirely to the base WitOrderPaged.
            return WitOrderPaged(null, pageFilter);
        }

        /// <summary>
        /// 添加修改检查项目分类
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_CHECK_PROJECT_CATEGORY entity)
        {
            return SafeExecute(() =>
            {
                // The link collections are captured and then cleared, so UpdateEntityNoCommit
                // receives the category alone; the lists are saved separately inside the commit
                // below.
                var listObj = entity.Nav_ListOBJECT;
                entity.Nav_ListOBJECT = null;
                if(listObj == null)
                {
                    // Only when no object list was posted: look for an existing General link for
                    // this category ID.
                    var objPC = GetEntity<T_BS_CHECK_PROJECT_CATEGORY_OBJECT>(e => e.CHECKOBJECT == BSMineTypeEnum.General && e.PROJECT_CATEGORY_ID == entity.ID);
                    if(objPC == null)
                    {
                        // No General link exists yet, so one is built from the category's org and
                        // ID. If one does exist, listObj stays null and no object rows are
                        // written.
                        listObj = new List<T_BS_CHECK_PROJECT_CATEGORY_OBJECT>()
                        {
                            new T_BS_CHECK_PROJECT_CATEGORY_OBJECT()
                            { 
                                ORG_ID = entity.ORG_ID,
                                CHECKOBJECT = BSMineTypeEnum.General,
                                PROJECT_CATEGORY_ID = entity.ID
                            }
                        };
                    }
                }
                var listCategoryType = entity.Nav_ListCategoryType;
                entity.Nav_ListCategoryType = null;

                if(listCategoryType == null)
                {
                    // Check types are required: a null list is rejected before any write, while an
                    // empty list passes and simply saves nothing.
                    throw new Exception("请完善检查类型！");
                }
                // The name must be unique among other non-deleted categories; excluding the
                // entity's own ID lets an edit keep its current name.
                var sameNameEntity = GetEntity<T_BS_CHECK_PROJECT_CATEGORY>(e => e.ID != entity.ID && e.NAME == entity.NAME && !e.IS_DELETED);
                if (sameNameEntity != null && sameNameEntity.ID != Guid.Empty)
                {
                    throw new Exception("该名称已被使用！");
                }

                // 统一提交
                UnifiedCommit(() =>
                {
                    if(entity != null)
                    {
                        UpdateEntityNoCommit(entity);
                    }
                    // listObj can still be null here, when an existing General link was found
                    // above.
                    if (listObj != null && listObj.Any())
                    {
                        BantchSaveEntityNoCommit(listObj);
                    }
                    // listCategoryType is known to be non-null because of the earlier check.
                    if (listCategoryType.Any())
                    {
                        BantchSaveEntityNoCommit(listCategoryType);
                    }
                });
                return true;
            });
        }

        /// <summary>
        /// 分页获取检查项目分类,检查类别
        /// </summary>
        /// <param name="pageFilter">分页参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedObjType")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY> OrderPagedObjType([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData(result =>
            {
                PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY> data = null;
                Guid CHECK_TYPE_ID = Guid.Empty;

                // 过滤参数
                var rules = pageFilter.FilterGroup.Rules.ToList();
                // This is true only for 0 or 1 rules. For example, a single check-type rule takes
                // this lookup branch, while 2, 3 or more rules take the expression branch.
                if(pageFilter.FilterGroup.Rules.Count < 3 && pageFilter.FilterGroup.Rules.Count != 2)
                {
                    data = new PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY>();
                    foreach (var rule in rules)
                    {
                        if (rule.Field == "Nav_ListCategoryType.CHECK_TYPE_ID")
                        {
                            try
                            {
                                // A malformed GUID is swallowed: CHECK_TYPE_ID stays empty and the
                                // result is left unfilled.
                                CHECK_TYPE_ID = new Guid(rule.Value.ToString());
                            }
                            catch { }
                            continue;
                        }
                        else if (rule.Field == "RISK_SUBMIT_ID")
                        {
                            // Unlike the check-type rule, a malformed RISK_SUBMIT_ID value is not
                            // caught here. The check type is taken from the risk submission when
                            // it has one.
                            var item = GetEntity<T_BS_RISK_SUBMIT>(new Guid(rule.Value.ToString()));
                            if(item != null && item.CHECK_TYPE_ID != null)
                            {
                                CHECK_TYPE_ID = (Guid)item.CHECK_TYPE_ID;
                            }
                            continue;
                        }
                    }
                    // Without a check type, data is returned exactly as constructed.
                    if (CHECK_TYPE_ID != Guid.Empty)
                    {
                        // Goes through the link table, keeping links whose category is not
                        // deleted, and selects the distinct categories. All matches are returned
                        // with no paging, and TotalCount is simply their count.
                        var datas = GetEntities<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE>(e => e.CHECK_TYPE_ID == CHECK_TYPE_ID && !e.Nav_ProjectCategory.IS_DELETED, null, "Nav_ProjectCategory").Select(e => e.Nav_ProjectCategory).Distinct();
                        if (datas != null && datas.Any())
                        {
                            data.Data = datas.ToList();
                            data.TotalCount = data.Data.Count();
                        }
                    }
                }
                else
                {
                    var CHECKOBJECT = new BSMineTypeEnum?();
                    List<Guid> listCategoryID = new List<Guid>();
           
                    foreach (var rule in rules)
                    {
                        if (rule.Field == "Nav_ListCategoryType.CHECK_TYPE_ID")
                        {
                            // In this branch a malformed GUID is not caught.
                            CHECK_TYPE_ID = new Guid(rule.Value.ToString());
          
                        }
                        else if (rule.Field == "Nav_ListOBJECT.CHECKOBJECT")
                        {
                            // The value is read as the enum's integer number.
                            CHECKOBJECT = (BSMineTypeEnum)int.Parse(rule.Value.ToString());
                        }
                        else if (rule.Field == "Nav_ListCheckProjectCategory")
                        {
                            var listSelectCategory = rule.Value.ToString().FromJson<List<BS032SubSelectProjectCategory>>();
                            try
                            {
                                // Keeps entries whose IS_DELETED is null or false and takes their
                                // distinct category IDs. For example, A(cat X, null), B(cat X,
                                // false) and C(cat Y, true) give [X].
                                listCategoryID = listSelectCategory.FindAll(e => e.IS_DELETED == null || e.IS_DELETED == false)
                                .Select(e => e.CHECK_PROJECT_CATEGORY_ID).Distinct().ToList();
                            }
                            catch { }
                        }

                        // Removing from the original collection works because the loop walks the
                        // rules copy made by ToList. Every posted rule, recognised or not, is
                        // taken out of pageFilter before it reaches GetOrderPageEntities.
                        pageFilter.FilterGroup.Rules.Remove(rule);
                    }
                    var exp = (System.Linq.Expressions.Expression<Func<T_BS_CHECK_PROJECT_CATEGORY, bool>>)(e => !e.IS_DELETED);

                    // Explicit category IDs take precedence; when any are present, the check type
                    // and object filters are ignored.
                    if (listCategoryID.Count > 0)
                    {
                        exp = exp.And(e => listCategoryID.Contains(e.ID));
                    }
                    else
                    {
                        if (CHECK_TYPE_ID != Guid.Empty)
                        {
                            exp = exp.And(e => e.Nav_ListCategoryType != null && e.Nav_ListCategoryType.FirstOrDefault(c => c.CHECK_TYPE_ID == CHECK_TYPE_ID) != null);
                        }
                        if (CHECKOBJECT != null)
                        {
                            // Compares as nullable ints against the captured CHECKOBJECT.
                            exp = exp.And(e => e.Nav_ListOBJECT != null && e.Nav_ListOBJECT.FirstOrDefault(t => (int?)t.CHECKOBJECT == (int?)CHECKOBJECT) != null);
                        }
                    }
                    data = GetOrderPageEntities(exp, pageFilter);
                }
                

                // Both branches end by copying data and its count into the result.
                result.Data = data.Data;
                result.TotalCount = data.TotalCount;
            });
        }
    }

    /// <summary>
    /// One entry of the JSON list posted in the Nav_ListCheckProjectCategory rule; only
    /// CHECK_PROJECT_CATEGORY_ID and IS_DELETED are read above.
    /// </summary>
    public class BS032SubSelectProjectCategory
    {
        public Guid CHECK_PROJECT_CATEGORY_ID { get; set; }
        public Guid ID { get; set; }
        public Guid SAFE_CHECK_ID { get; set; }

        public Guid ORG_ID { get; set; }
        public string NAME { get; set; }
        public bool? IS_DELETED { get; set; }
        
    }
}

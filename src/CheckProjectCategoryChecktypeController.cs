/*
 * Serves the api/BS/CheckProjectCategoryChecktype routes for T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE
 * records by delegating each action to an inherited helper of AuthorizeApiController. Queries post
 * a KeywordFilter or KeywordPageFilter, updates post entities, and deletes use GET with
 * query-string ids. The controller only binds input and returns whatever the helper produces.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Utility;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 检查项目分类检查类别控制器类
    /// </summary>
    [Route("api/BS/CheckProjectCategoryChecktype")]
    public class CheckProjectCategoryChecktypeController : AuthorizeApiController<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE>
    {

        /// <summary>
        /// 获取检查项目分类检查类别符合条件的实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项目分类检查类别符合条件的实体集合</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE>> Entities([FromBody] KeywordFilter filter)
        {
            // Full route is POST api/BS/CheckProjectCategoryChecktype/Entities; the filter reaches
            // WitEntities unchanged.
            return WitEntities(filter: filter);
        }

        /// <summary>
        /// 获取检查项目分类检查类别符合条件的排序实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项目分类检查类别符合条件的排序实体集合</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Differs from Entities only in calling WitOrderEntities, which supplies any ordering.
            return WitOrderEntities(filter: filter);
        }

        /// <summary>
        ///获取检查项目分类检查类别分页数据
        /// </summary> 
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // The page filter from the body is forwarded as is; page size and index are handled by
            // WitPaged.
            return WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 获取检查项目分类检查类别排序分页数据
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Ordered paging counterpart, with the same body as Paged.
            return WitOrderPaged(pageFilter: pageFilter);
        }


        /// <summary>
        /// 实际删除检查项目分类检查类别实体
        /// </summary>
        /// <param name="id">检查项目分类检查类别实体编号</param>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // GET binding reads id from the query string, e.g. Delete?id=x passes "x".
            return WitRealDelete(id);
        }


        /// <summary>
        /// 更新检查项目分类检查类别实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE entity)
        {
            // The entity comes from the JSON body and is handed to WitUpdate unchanged.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新检查项目分类检查类别实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE> entity)
        {
            // With a null body, ?. yields null for WitBantchUpdate instead of throwing here;
            // otherwise only the wrapper's Data is sent.
            return WitBantchUpdate(entity?.Data);
        }


        /// <summary>
        /// 批量实际删除检查项目分类检查类别实体
        /// </summary>
        /// <param name="ids">检查项目分类检查类别实体编号</param>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // The ids string is passed whole; its format is defined by WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }






        /// <summary>
        /// 获取检查项目分类检查类别实体
        /// </summary>
        /// <param name="filter">过滤器</param>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE> Get([FromBody] KeywordFilter filter)
        {
            // Returns one record; the outcome for zero or several matches depends on WitEntity.
            return WitEntity(filter: filter);
        }
    }

}

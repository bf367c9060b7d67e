/*
 * Provides query, update and delete endpoints under api/BS/CheckProjectCategory for
 * T_BS_CHECK_PROJECT_CATEGORY records. Every action passes its bound request data directly to a
 * helper inherited from AuthorizeApiController<T_BS_CHECK_PROJECT_CATEGORY>. There is no state or
 * validation here, so request rules live in the base class.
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
    /// 检查项目分类控制器类
    /// </summary>
    [Route("api/BS/CheckProjectCategory")]
    public class CheckProjectCategoryController : AuthorizeApiController<T_BS_CHECK_PROJECT_CATEGORY>
    {

        /// <summary>
        /// 获取检查项目分类符合条件的实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项目分类符合条件的实体集合</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_CATEGORY>> Entities([FromBody] KeywordFilter filter)
        {
            // A missing or empty filter is not checked here; WitEntities receives it unchanged.
            return WitEntities(filter: filter);
        }

        /// <summary>
        /// 获取检查项目分类符合条件的排序实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项目分类符合条件的排序实体集合</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_CATEGORY>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Takes the same filter as Entities; ordering, if any, comes from WitOrderEntities.
            return WitOrderEntities(filter: filter);
        }

        /// <summary>
        ///获取检查项目分类分页数据
        /// </summary> 
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paging fields of KeywordPageFilter are interpreted by WitPaged.
            return WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 获取检查项目分类排序分页数据
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Ordered version of Paged using the same request body.
            return WitOrderPaged(pageFilter: pageFilter);
        }


        /// <summary>
        /// 实际删除检查项目分类实体
        /// </summary>
        /// <param name="id">检查项目分类实体编号</param>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // Because this is a GET action, id is bound from the query string.
            return WitRealDelete(id);
        }


        /// <summary>
        /// 更新检查项目分类实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_PROJECT_CATEGORY entity)
        {
            // Forwards the deserialized body entity directly to WitUpdate.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新检查项目分类实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_CHECK_PROJECT_CATEGORY> entity)
        {
            // ?. means a null body sends null onward instead of throwing; otherwise only Data is
            // forwarded.
            return WitBantchUpdate(entity?.Data);
        }


        /// <summary>
        /// 批量实际删除检查项目分类实体
        /// </summary>
        /// <param name="ids">检查项目分类实体编号</param>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // The whole ids query value is forwarded; splitting it is up to WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }






        /// <summary>
        /// 获取检查项目分类实体
        /// </summary>
        /// <param name="filter">过滤器</param>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_PROJECT_CATEGORY> Get([FromBody] KeywordFilter filter)
        {
            // Gives back a single entity; WitEntity settles cases where no record or several
            // records match.
            return WitEntity(filter: filter);
        }
    }

}

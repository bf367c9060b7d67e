/*
 * Exposes HTTP endpoints under api/BS/CheckContentQuestion for T_BS_CHECK_CONTENT_QUESTION
 * records. Each action forwards its bound input unchanged to a helper inherited from
 * AuthorizeApiController<T_BS_CHECK_CONTENT_QUESTION>. The class holds no state, so filtering,
 * paging, persistence and error handling all come from those helpers.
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
    /// 检查项问询表控制器类
    /// </summary>
    [Route("api/BS/CheckContentQuestion")]
    public class CheckContentQuestionController : AuthorizeApiController<T_BS_CHECK_CONTENT_QUESTION>
    {

        /// <summary>
        /// 获取检查项问询表符合条件的实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项问询表符合条件的实体集合</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_CONTENT_QUESTION>> Entities([FromBody] KeywordFilter filter)
        {
            // Handles POST api/BS/CheckContentQuestion/Entities; a null or empty body is passed
            // through to WitEntities as is.
            return WitEntities(filter: filter);
        }

        /// <summary>
        /// 获取检查项问询表符合条件的排序实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项问询表符合条件的排序实体集合</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_CONTENT_QUESTION>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Takes the same filter as Entities; only the helper differs, so any ordering comes
            // from WitOrderEntities.
            return WitOrderEntities(filter: filter);
        }

        /// <summary>
        ///获取检查项问询表分页数据
        /// </summary> 
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_CONTENT_QUESTION> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paging values inside KeywordPageFilter are read by WitPaged, not here.
            return WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 获取检查项问询表排序分页数据
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_CONTENT_QUESTION> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // The ordered counterpart of Paged, taking the same body type.
            return WitOrderPaged(pageFilter: pageFilter);
        }


        /// <summary>
        /// 实际删除检查项问询表实体
        /// </summary>
        /// <param name="id">检查项问询表实体编号</param>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // As a GET action, id binds from the query string, e.g. Delete?id=abc passes "abc".
            return WitRealDelete(id);
        }


        /// <summary>
        /// 更新检查项问询表实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_CONTENT_QUESTION entity)
        {
            // The whole entity is deserialized from the JSON body before WitUpdate sees it.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新检查项问询表实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_CHECK_CONTENT_QUESTION> entity)
        {
            // The ?. operator sends null to WitBantchUpdate when the body is null, instead of
            // throwing here; otherwise only Data is forwarded.
            return WitBantchUpdate(entity?.Data);
        }


        /// <summary>
        /// 批量实际删除检查项问询表实体
        /// </summary>
        /// <param name="ids">检查项问询表实体编号</param>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // All ids arrive as one query-string value and are forwarded without being split or
            // checked here.
            return WitRealBatchDelete(ids);
        }






        /// <summary>
        /// 获取检查项问询表实体
        /// </summary>
        /// <param name="filter">过滤器</param>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_CONTENT_QUESTION> Get([FromBody] KeywordFilter filter)
        {
            // Returns one entity, not a collection; WitEntity decides what happens when several
            // records or none match.
            return WitEntity(filter: filter);
        }
    }

}

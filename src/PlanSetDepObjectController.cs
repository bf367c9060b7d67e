/*
 * Exposes T_BS_PLAN_SET_DEP_OBJECT records over HTTP under api/BS/PlanSetDepObject. Every action
 * delegates in one line to an inherited Wit-prefixed helper of AuthorizeApiController, which
 * performs the filtering, ordering, paging, persistence and result wrapping. Query actions are
 * POST with a JSON filter body. Delete and BatchDelete are GET with ids read from the URL. Update
 * and BatchUpdate post the entity or a BatchUpdateModel wrapper. No state is shared between
 * actions, and no call order is required.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 检查计划时间段设置关联爱岗敬业点检目标
    /// </summary>
    [Route("api/BS/PlanSetDepObject")]
    public class PlanSetDepObjectController : AuthorizeApiController<T_BS_PLAN_SET_DEP_OBJECT>
    {   
        /// <summary>
        /// 查询实体集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_PLAN_SET_DEP_OBJECT>> Entities([FromBody] KeywordFilter filter)
        {
            // With null as the first argument, only the posted KeywordFilter narrows the returned
            // list.
            return WitEntities(null, filter);
        }

         /// <summary>
        /// 查询实体正倒序集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_PLAN_SET_DEP_OBJECT>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Routes the same filter through the ordering helper, which handles ascending or
            // descending sort.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_PLAN_SET_DEP_OBJECT> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // KeywordPageFilter holds the page settings, and the helper returns the page and its
            // metadata as PagedActionResult.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 带正倒序分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_PLAN_SET_DEP_OBJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // The paged and ordered variant; both concerns are handled in the base helper.
            return WitOrderPaged(null, pageFilter);
        }

        /// <summary>
        /// 删除指定实体数据
        /// </summary>
        /// <param name="id">编号集合</param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // As a GET without body binding, the id is read from the URL, and the bool outcome
            // comes from the helper.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 根据实体对象编号号更新实体信息
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_PLAN_SET_DEP_OBJECT entity)
        {
            // The entity from the body goes through untouched, so any validation or matching
            // happens in the base class.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑实体数据
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
         [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_PLAN_SET_DEP_OBJECT>? entity)
        {
            // entity?.Data turns a missing body into null for the helper, avoiding a null
            // dereference here.
            return WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除实体数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string? ids)
        {
            // Takes all ids in one nullable URL string, with splitting and empty handling left to
            // the helper.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// 查询实体对象,根据编号
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_PLAN_SET_DEP_OBJECT> Get([FromBody]KeywordFilter filter)
        {
            // Single-record read keyed by a posted KeywordFilter rather than an id.
            return WitEntity(null, filter);
        }
    }
}

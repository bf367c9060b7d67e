/*
 * Exposes T_BS_PLAN_SET_OBJECT records over HTTP under api/BS/PlanSetObject. Each action is a thin
 * forward to an inherited helper of AuthorizeApiController, so the base class decides how filters,
 * paging, ordering, updates and deletes are carried out and how results are wrapped. Reads use
 * POST with a KeywordFilter or KeywordPageFilter body. Deletes use GET with ids in the URL.
 * Updates post an entity or a BatchUpdateModel. The controller keeps no state across requests.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 检查计划时间段设置关联检查点对象
    /// </summary>
    [Route("api/BS/PlanSetObject")]
    public class PlanSetObjectController : AuthorizeApiController<T_BS_PLAN_SET_OBJECT>
    {   
        /// <summary>
        /// 查询实体集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_PLAN_SET_OBJECT>> Entities([FromBody] KeywordFilter filter)
        {
            // Null first argument plus the posted filter: the filter is the only input this
            // endpoint supplies.
            return WitEntities(null, filter);
        }

         /// <summary>
        /// 查询实体正倒序集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_PLAN_SET_OBJECT>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same filter as Entities, sent through the ordering helper that applies any requested
            // sort direction.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_PLAN_SET_OBJECT> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Page size and position come inside KeywordPageFilter, and the helper returns them
            // applied in a PagedActionResult.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 带正倒序分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_PLAN_SET_OBJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Ordered and paged; the inherited helper does both.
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
            // The id is bound from the URL because this GET reads no body, and the helper's bool
            // is returned directly.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 根据实体对象编号号更新实体信息
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_PLAN_SET_OBJECT entity)
        {
            // The entity is forwarded as posted, without checks in this controller.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑实体数据
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
         [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_PLAN_SET_OBJECT>? entity)
        {
            // A null request body reaches the helper as null Data via the null-conditional
            // operator instead of failing here.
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
            // One optional string carries every id, and the helper parses it and deals with null
            // or empty values.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// 查询实体对象,根据编号
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_PLAN_SET_OBJECT> Get([FromBody]KeywordFilter filter)
        {
            // Returns one record chosen by a posted KeywordFilter, not by an id argument.
            return WitEntity(null, filter);
        }
    }
}

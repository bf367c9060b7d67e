/*
 * Exposes T_BS_PLAN_SET records over HTTP under api/BS/PlanSet. Each of the nine actions is a
 * single call to an inherited helper of AuthorizeApiController, so all query, paging, ordering,
 * update and delete behaviour and the JSON envelope come from that base class. Reads are POST with
 * a KeywordFilter or KeywordPageFilter body. Deletes are GET with ids in the URL. Updates post an
 * entity or a BatchUpdateModel. The controller holds no shared state.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 检查计划时间段设置
    /// </summary>
    [Route("api/BS/PlanSet")]
    public class PlanSetController : AuthorizeApiController<T_BS_PLAN_SET>
    {   
        /// <summary>
        /// 查询实体集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_PLAN_SET>> Entities([FromBody] KeywordFilter filter)
        {
            // Null goes in as the first helper argument, leaving the posted filter as the only
            // caller-supplied criteria.
            return WitEntities(null, filter);
        }

         /// <summary>
        /// 查询实体正倒序集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_PLAN_SET>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same input as Entities; the ordering helper is what applies the sort direction.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_PLAN_SET> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // The paging fields inside KeywordPageFilter choose the slice, which comes back in
            // PagedActionResult.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 带正倒序分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_PLAN_SET> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paging plus ordering, both resolved by the inherited helper rather than here.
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
            // Bound from the URL since the action is GET with no body; the helper's bool is
            // returned as it is.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 根据实体对象编号号更新实体信息
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_PLAN_SET entity)
        {
            // Forwards the posted entity without checks, and matching it to a stored row is the
            // helper's job.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑实体数据
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
         [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_PLAN_SET>? entity)
        {
            // A null body yields null Data through the null-conditional operator, so no exception
            // is raised at this point.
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
            // The ids come as one optional string from the URL, and the helper must split it and
            // cope with null.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// 查询实体对象,根据编号
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_PLAN_SET> Get([FromBody]KeywordFilter filter)
        {
            // Fetches one record from a KeywordFilter posted in the body instead of an id.
            return WitEntity(null, filter);
        }
    }
}

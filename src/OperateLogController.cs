/*
 * Exposes T_BS_OPERATE_LOG rows over HTTP under api/BS/OperateLog. Each action forwards straight
 * to an inherited helper of AuthorizeApiController, which does all querying, ordering, paging,
 * saving and deleting and builds the response. List and single-record reads are POST with a JSON
 * filter body. Delete and BatchDelete are GET with ids in the URL. Update and BatchUpdate post the
 * entity or a BatchUpdateModel. Nothing is stored on the controller between requests.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 基础_日志表
    /// </summary>
    [Route("api/BS/OperateLog")]
    public class OperateLogController : AuthorizeApiController<T_BS_OPERATE_LOG>
    {   
        /// <summary>
        /// 查询实体集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_OPERATE_LOG>> Entities([FromBody] KeywordFilter filter)
        {
            // The first helper argument is null here, so the result depends only on the posted
            // KeywordFilter and on the base class.
            return WitEntities(null, filter);
        }

         /// <summary>
        /// 查询实体正倒序集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_OPERATE_LOG>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Differs from Entities only in calling the ordering helper, which applies any
            // requested sort direction.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_OPERATE_LOG> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Page settings travel inside KeywordPageFilter, and the helper fills the
            // PagedActionResult that is returned.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 带正倒序分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_OPERATE_LOG> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Combines the ordering of OrderEntities with the paging of Paged, and both are
            // handled in the base helper.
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
            // GET with a plain string parameter, so the id is bound from the URL; success or
            // failure is the helper's bool.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 根据实体对象编号号更新实体信息
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_OPERATE_LOG entity)
        {
            // The body is passed on as it arrived, and no validation happens in this controller.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑实体数据
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
         [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_OPERATE_LOG>? entity)
        {
            // If the body or wrapper is null, entity?.Data yields null and that null is what the
            // helper receives.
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
            // Several ids arrive as one nullable string, and parsing them is left to the base
            // helper.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// 查询实体对象,根据编号
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_OPERATE_LOG> Get([FromBody]KeywordFilter filter)
        {
            // Single-record lookup driven by a posted KeywordFilter, not by an id argument.
            return WitEntity(null, filter);
        }
    }
}

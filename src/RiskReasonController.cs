/*
 * Serves list, paged, single-record, save and delete endpoints for T_BS_RISK_REASON under
 * api/BS/RiskReason by delegating every call to an inherited Wit-prefixed helper of
 * AuthorizeApiController. Request data flows from the bound parameter straight into that helper,
 * and its result is returned unchanged. POST actions read a JSON body, and the two GET deletes
 * read a query-string id or id list. No fields or shared state exist here, so the actions can be
 * called in any order.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险配置
    /// </summary>
    [Route("api/BS/RiskReason")]
    public class RiskReasonController : AuthorizeApiController<T_BS_RISK_REASON>
    {
        #region 公共接口

        #region 查询

        #region 查询一组风险配置
        /// <summary>
        /// 查询一组风险配置
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_REASON>> Entities([FromBody] KeywordFilter? filter)
        {
            // Serves POST api/BS/RiskReason/Entities. Null is always the first argument, and the
            // filter is forwarded as received, possibly null.
            return WitEntities(null, filter);
        }
        #endregion

        #region 查询一组风险配置并排序
        /// <summary>
        /// 查询一组风险配置并排序
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_REASON>> OrderEntities([FromBody] KeywordFilter? filter)
        {
            // Same bound filter as Entities, routed to WitOrderEntities so that the helper decides
            // the order.
            return WitOrderEntities(null, filter);
        }
        #endregion

        #region 根据分页过滤器查询分页好的风险配置
        /// <summary>
        /// 根据分页过滤器查询分页好的风险配置
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_REASON> Paged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Returns a PagedActionResult. Page size and index are expected inside the
            // KeywordPageFilter body.
            return WitPaged(null, pageFilter);
        }
        #endregion

        #region 查询排序分页好的风险配置
        /// <summary>
        /// 查询排序分页好的风险配置
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_REASON> OrderPaged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Ordered counterpart of Paged, with the same null first argument and page filter.
            return WitOrderPaged(null, pageFilter);
        }
        #endregion

        #endregion

        #region 删除

        #region 根据风险配置Id删除单个风险配置
        /// <summary>
        /// 根据风险配置Id删除单个风险配置
        /// </summary>
        /// <param name="id">风险配置Id</param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string? id)
        {
            // A GET with an id in the query string triggers removal. A null id is passed on as is.
            return WitRealDelete(id);
        }
        #endregion

        #endregion

        #region 保存

        #region 单行保存或者修改
        /// <summary>
        /// 新增或单行修改风险配置
        /// </summary>
        /// <param name="entity">风险配置</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_REASON? entity)
        {
            // A single POST covers both creating and editing, and WitUpdate works out which one
            // applies.
            return WitUpdate(entity);
        }
        #endregion

        #region 批量增加或批量修改风险配置
        /// <summary>
        /// 批量增加或批量修改风险配置
        /// </summary>
        /// <param name="entity">风险配置</param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_REASON>? entity)
        {
            // Only entity.Data reaches the helper. A null wrapper turns into a null argument
            // through ?. instead of throwing.
            return WitBantchUpdate(entity?.Data);
        }
        #endregion
        #endregion

        #region 根据风险配置Id批量删除风险配置
        /// <summary>
        /// 根据风险配置Id批量删除风险配置
        /// </summary>
        /// <param name="ids">风险配置Id</param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string? ids)
        {
            // Gives the whole ids query-string value to WitRealBatchDelete without parsing it
            // here.
            return WitRealBatchDelete(ids);
        }
        #endregion

        #region 单行查询
        /// <summary>
        /// 根据风险配置Id查询单个风险配置
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_REASON> Get([FromBody] KeywordFilter? filter)
        {
            // Chooses the single record from the KeywordFilter body posted, not from an id in the
            // URL.
            return WitEntity(null, filter);
        }
        #endregion

        #endregion
    }
}

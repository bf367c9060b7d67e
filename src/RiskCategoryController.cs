/*
 * Exposes HTTP endpoints for T_BS_RISK_CATEGORY records under api/BS/RiskCategory, each a one-line
 * pass-through to a Wit-prefixed helper inherited from AuthorizeApiController. Reads and saves are
 * POST requests with a JSON body, while both deletes are GET requests whose id or ids come from
 * the query string. The controller holds no state, so filtering, ordering, paging, saving and
 * deleting are all done by the base helpers.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险种类
    /// </summary>
    [Route("api/BS/RiskCategory")]
    public class RiskCategoryController : AuthorizeApiController<T_BS_RISK_CATEGORY>
    {
        #region 公共接口

        #region 查询

        #region 查询一组风险种类
        /// <summary>
        /// 查询一组风险种类
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_CATEGORY>> Entities([FromBody] KeywordFilter? filter)
        {
            // Serves POST api/BS/RiskCategory/Entities. The first argument is always null, and the
            // filter, which may be null, is forwarded unchanged.
            return WitEntities(null, filter);
        }
        #endregion

        #region 查询一组风险种类并排序
        /// <summary>
        /// 查询一组风险种类并排序
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_CATEGORY>> OrderEntities([FromBody] KeywordFilter? filter)
        {
            // Takes the same inputs as Entities but calls WitOrderEntities, so any ordering comes
            // from that helper.
            return WitOrderEntities(null, filter);
        }
        #endregion

        #region 根据分页过滤器查询分页好的风险种类
        /// <summary>
        /// 根据分页过滤器查询分页好的风险种类
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_CATEGORY> Paged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Returns a PagedActionResult instead of a JsonActionResult. The page settings travel
            // inside the KeywordPageFilter body.
            return WitPaged(null, pageFilter);
        }
        #endregion

        #region 查询排序分页好的风险种类
        /// <summary>
        /// 查询排序分页好的风险种类
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_CATEGORY> OrderPaged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Pairs the ordering of OrderEntities with the paging of Paged in a single base call.
            return WitOrderPaged(null, pageFilter);
        }
        #endregion

        #endregion

        #region 删除

        #region 根据风险种类Id删除单个风险种类
        /// <summary>
        /// 根据风险种类Id删除单个风险种类
        /// </summary>
        /// <param name="id">风险种类Id</param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string? id)
        {
            // Answers GET even though it removes data. The id is bound from the query string and
            // may be null.
            return WitRealDelete(id);
        }
        #endregion

        #endregion

        #region 保存

        #region 单行保存或者修改
        /// <summary>
        /// 新增或单行修改风险种类
        /// </summary>
        /// <param name="entity">风险种类</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_CATEGORY? entity)
        {
            // One endpoint serves both insert and edit, and WitUpdate decides which one applies to
            // the posted entity.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量增加或批量修改风险种类
        /// </summary>
        /// <param name="entity">风险种类</param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_CATEGORY>? entity)
        {
            // Passes on only the wrapper's Data member. If the body is null, ?. hands over null
            // instead of throwing.
            return WitBantchUpdate(entity?.Data);
        }
        #endregion
        #endregion

        #region 根据风险种类Id批量删除风险种类
        /// <summary>
        /// 根据风险种类Id批量删除风险种类
        /// </summary>
        /// <param name="ids">风险种类Id</param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string? ids)
        {
            // All ids arrive as one query-string value and are passed on unparsed, so
            // WitRealBatchDelete handles any splitting.
            return WitRealBatchDelete(ids);
        }
        #endregion

        #region 单行查询
        /// <summary>
        /// 根据风险种类Id查询单个风险种类
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_CATEGORY> Get([FromBody] KeywordFilter? filter)
        {
            // Picks the single record by whatever the KeywordFilter body carries, not by a route
            // or query id.
            return WitEntity(null, filter);
        }
        #endregion

        #endregion
    }
}

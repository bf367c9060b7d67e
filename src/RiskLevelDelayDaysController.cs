/*
 * Maps routes under api/BS/RiskLevelDelayDays onto the generic data helpers of
 * AuthorizeApiController for T_BS_RISK_LEVEL_DELAY_DAYS records. Each action adds no logic: it
 * passes its bound input straight to one Wit-prefixed method and returns that result. Queries and
 * saves bind a JSON body on POST, and the two delete actions bind a query-string value on GET, so
 * clients must match those verbs. Behaviour changes for this table belong in the base helpers or
 * in an override, not in these wrappers.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险等级延期天数
    /// </summary>
    [Route("api/BS/RiskLevelDelayDays")]
    public class RiskLevelDelayDaysController : AuthorizeApiController<T_BS_RISK_LEVEL_DELAY_DAYS>
    {
        #region 公共接口

        #region 查询

        #region 查询一组风险等级延期天数
        /// <summary>
        /// 查询一组风险等级延期天数
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_LEVEL_DELAY_DAYS>> Entities([FromBody] KeywordFilter? filter)
        {
            // Serves POST api/BS/RiskLevelDelayDays/Entities. A null is always sent as the first
            // helper argument, and the filter goes through as received, null included.
            return WitEntities(null, filter);
        }
        #endregion

        #region 查询一组风险等级延期天数并排序
        /// <summary>
        /// 查询一组风险等级延期天数并排序
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_LEVEL_DELAY_DAYS>> OrderEntities([FromBody] KeywordFilter? filter)
        {
            // Differs from Entities only in the helper it calls. Ordering is whatever
            // WitOrderEntities applies.
            return WitOrderEntities(null, filter);
        }
        #endregion

        #region 根据分页过滤器查询分页好的风险等级延期天数
        /// <summary>
        /// 根据分页过滤器查询分页好的风险等级延期天数
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_LEVEL_DELAY_DAYS> Paged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Uses the page-aware KeywordPageFilter and returns a PagedActionResult, so callers
            // get a page wrapper instead of a plain list.
            return WitPaged(null, pageFilter);
        }
        #endregion

        #region 查询排序分页好的风险等级延期天数
        /// <summary>
        /// 查询排序分页好的风险等级延期天数
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_LEVEL_DELAY_DAYS> OrderPaged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Sends the same null first argument and page filter as Paged, this time to the
            // ordered paging helper.
            return WitOrderPaged(null, pageFilter);
        }
        #endregion

        #endregion

        #region 删除

        #region 根据风险等级延期天数Id删除单个风险等级延期天数
        /// <summary>
        /// 根据风险等级延期天数Id删除单个风险等级延期天数
        /// </summary>
        /// <param name="id">风险等级延期天数Id</param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string? id)
        {
            // A GET request removes the record. The id comes from the query string, may be null,
            // and is forwarded without any checks here.
            return WitRealDelete(id);
        }
        #endregion

        #endregion

        #region 保存

        #region 单行保存或者修改
        /// <summary>
        /// 新增或单行修改风险等级延期天数
        /// </summary>
        /// <param name="entity">风险等级延期天数</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_LEVEL_DELAY_DAYS? entity)
        {
            // Posting a new or an existing entity both reach WitUpdate, which tells insert from
            // edit.
            return WitUpdate(entity);
        }
        #endregion

        #region 批量增加或批量修改风险等级延期天数
        /// <summary>
        /// 批量增加或批量修改风险等级延期天数
        /// </summary>
        /// <param name="entity">风险等级延期天数</param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_LEVEL_DELAY_DAYS>? entity)
        {
            // Unwraps BatchUpdateModel to its Data collection. A missing body yields null through
            // ?. instead of an exception.
            return WitBantchUpdate(entity?.Data);
        }
        #endregion
        #endregion

        #region 根据风险等级延期天数Id批量删除风险等级延期天数
        /// <summary>
        /// 根据风险等级延期天数Id批量删除风险等级延期天数
        /// </summary>
        /// <param name="ids">风险等级延期天数Id</param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string? ids)
        {
            // Receives the ids as one query-string string and gives it unchanged to
            // WitRealBatchDelete, which handles any separator.
            return WitRealBatchDelete(ids);
        }
        #endregion

        #region 单行查询
        /// <summary>
        /// 根据风险等级延期天数Id查询单个风险等级延期天数
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_LEVEL_DELAY_DAYS> Get([FromBody] KeywordFilter? filter)
        {
            // Selects one record through a KeywordFilter body on POST instead of an id parameter.
            return WitEntity(null, filter);
        }
        #endregion

        #endregion
    }
}

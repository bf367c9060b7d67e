/*
 * Provides HTTP access to T_BS_RISK_SUBMIT_CONTENT rows under api/BS/RiskSubmitContent, and every
 * action is a thin forwarder to a Wit-prefixed method inherited from AuthorizeApiController.
 * Query, paging and save actions take a JSON body over POST, while single and batch deletes take
 * query-string input over GET. Because nothing is stored or transformed here, results, null
 * handling and validation all come from the base helpers. Changing the verb or route attributes
 * changes the public URL contract that clients call.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险提交详情
    /// </summary>
    [Route("api/BS/RiskSubmitContent")]
    public class RiskSubmitContentController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT>
    {
        #region 公共接口

        #region 查询

        #region 查询一组风险提交详情
        /// <summary>
        /// 查询一组风险提交详情
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT>> Entities([FromBody] KeywordFilter? filter)
        {
            // Serves POST api/BS/RiskSubmitContent/Entities. It passes null first, then the
            // possibly null filter, unchanged.
            return WitEntities(null, filter);
        }
        #endregion

        #region 查询一组风险提交详情并排序
        /// <summary>
        /// 查询一组风险提交详情并排序
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT>> OrderEntities([FromBody] KeywordFilter? filter)
        {
            // Mirrors Entities but goes through WitOrderEntities, so any sort order comes from
            // that helper.
            return WitOrderEntities(null, filter);
        }
        #endregion

        #region 根据分页过滤器查询分页好的风险提交详情
        /// <summary>
        /// 根据分页过滤器查询分页好的风险提交详情
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT> Paged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Returns a paged wrapper, PagedActionResult, instead of a plain JSON list. Paging
            // values ride in the KeywordPageFilter.
            return WitPaged(null, pageFilter);
        }
        #endregion

        #region 查询排序分页好的风险提交详情
        /// <summary>
        /// 查询排序分页好的风险提交详情
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT> OrderPaged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Uses the same arguments as Paged and sends them to the ordered paging helper.
            return WitOrderPaged(null, pageFilter);
        }
        #endregion

        #endregion

        #region 删除

        #region 根据风险提交详情Id删除单个风险提交详情
        /// <summary>
        /// 根据风险提交详情Id删除单个风险提交详情
        /// </summary>
        /// <param name="id">风险提交详情Id</param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string? id)
        {
            // The delete is triggered by GET, with the id read from the query string. A null id
            // still reaches WitRealDelete.
            return WitRealDelete(id);
        }
        #endregion

        #endregion

        #region 保存

        #region 单行保存或者修改
        /// <summary>
        /// 新增或单行修改风险提交详情
        /// </summary>
        /// <param name="entity">风险提交详情</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT? entity)
        {
            // New and existing entities share this POST, and WitUpdate tells which case applies.
            return WitUpdate(entity);
        }
        #endregion

        #region 批量增加或批量修改风险提交详情
        /// <summary>
        /// 批量增加或批量修改风险提交详情
        /// </summary>
        /// <param name="entity">风险提交详情</param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT>? entity)
        {
            // Sends just the Data collection of the batch wrapper. With no body, ?. produces null
            // instead of a NullReferenceException.
            return WitBantchUpdate(entity?.Data);
        }
        #endregion
        #endregion

        #region 根据风险提交详情Id批量删除风险提交详情
        /// <summary>
        /// 根据风险提交详情Id批量删除风险提交详情
        /// </summary>
        /// <param name="ids">风险提交详情Id</param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string? ids)
        {
            // The ids come in as one query-string text and go to WitRealBatchDelete untouched, so
            // the separator format is set there.
            return WitRealBatchDelete(ids);
        }
        #endregion

        #region 单行查询
        /// <summary>
        /// 根据风险提交详情Id查询单个风险提交详情
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT> Get([FromBody] KeywordFilter? filter)
        {
            // Looks up one record through a posted KeywordFilter, not through a route or query id.
            return WitEntity(null, filter);
        }
        #endregion

        #endregion
    }
}

/*
 * Forwards every T_BS_RISK_SUBMIT request arriving under api/BS/RiskSubmit to a matching
 * Wit-prefixed helper on the AuthorizeApiController base class. Each action binds one input,
 * either a JSON body on POST or a query-string value on the two GET deletes, and returns the
 * helper's result directly. Since the controller keeps no state and has no logic of its own, how
 * filters, pages, saves and deletes behave depends entirely on those inherited methods.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险提交
    /// </summary>
    [Route("api/BS/RiskSubmit")]
    public class RiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        #region 公共接口

        #region 查询

        #region 查询一组风险提交
        /// <summary>
        /// 查询一组风险提交
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT>> Entities([FromBody] KeywordFilter? filter)
        {
            // Serves POST api/BS/RiskSubmit/Entities. The first argument is fixed at null, and the
            // filter passes through even when it is null.
            return WitEntities(null, filter);
        }
        #endregion

        #region 查询一组风险提交并排序
        /// <summary>
        /// 查询一组风险提交并排序
        /// </summary>
        /// <param name="filter">查询过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT>> OrderEntities([FromBody] KeywordFilter? filter)
        {
            // Like Entities, but routed to WitOrderEntities, which supplies any ordering.
            return WitOrderEntities(null, filter);
        }
        #endregion

        #region 根据分页过滤器查询分页好的风险提交
        /// <summary>
        /// 根据分页过滤器查询分页好的风险提交
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT> Paged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Answers with PagedActionResult. Page details come inside the KeywordPageFilter body.
            return WitPaged(null, pageFilter);
        }
        #endregion

        #region 查询排序分页好的风险提交
        /// <summary>
        /// 查询排序分页好的风险提交
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT> OrderPaged([FromBody] KeywordPageFilter? pageFilter)
        {
            // Ordered version of Paged, with an identical null first argument and page filter.
            return WitOrderPaged(null, pageFilter);
        }
        #endregion

        #endregion

        #region 删除

        #region 根据风险提交Id删除单个风险提交
        /// <summary>
        /// 根据风险提交Id删除单个风险提交
        /// </summary>
        /// <param name="id">风险提交Id</param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string? id)
        {
            // GET removes a record. The id is read from the query string and forwarded even when
            // null.
            return WitRealDelete(id);
        }
        #endregion

        #endregion

        #region 保存

        #region 单行保存或者修改
        /// <summary>
        /// 新增或单行修改风险提交
        /// </summary>
        /// <param name="entity">风险提交</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT? entity)
        {
            // The same POST handles inserts and edits, and WitUpdate makes that choice.
            return WitUpdate(entity);
        }
        #endregion

        #region 批量增加或批量修改风险提交
        /// <summary>
        /// 批量增加或批量修改风险提交
        /// </summary>
        /// <param name="entity">风险提交</param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT>? entity)
        {
            // Forwards only entity.Data. A null body becomes a null argument through ?. instead of
            // raising an exception.
            return WitBantchUpdate(entity?.Data);
        }
        #endregion
        #endregion

        #region 根据风险提交Id批量删除风险提交
        /// <summary>
        /// 根据风险提交Id批量删除风险提交
        /// </summary>
        /// <param name="ids">风险提交Id</param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string? ids)
        {
            // The full ids query-string value is handed to WitRealBatchDelete, which does any
            // splitting.
            return WitRealBatchDelete(ids);
        }
        #endregion

        #region 单行查询
        /// <summary>
        /// 根据风险提交Id查询单个风险提交
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT> Get([FromBody] KeywordFilter? filter)
        {
            // Finds one record from the posted KeywordFilter instead of an id parameter in the
            // URL.
            return WitEntity(null, filter);
        }
        #endregion

        #endregion
    }
}

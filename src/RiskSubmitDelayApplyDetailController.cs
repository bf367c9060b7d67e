using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.BS.Services;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Autofac;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace NORNEZA.BS.WebApi.Controllers.Api
{


    /// <summary>
    /// Risk submit delay apply detail API
    /// </summary>
    [Route("api/BS/RiskSubmitDelayApplyDetail")]
    public class RiskSubmitDelayApplyDetailController : AuthorizeApiController<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>
    {

        /// <summary>
        /// Entities
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>> Entities([FromBody] KeywordFilter filter)
        {
            // Every read endpoint here passes null as the first argument, so Entities,
            // OrderEntities, Paged, OrderPaged and Get differ only in which base method handles
            // the filter.
            return WitEntities(null, filter);
        }

        /// <summary>
        /// Orders the entities.
        /// </summary>
        /// <returns>JsonActionResult of the ordered entities.</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// Pageds the specified page filter.
        /// </summary>
        /// <param name="pageFilter">The page filter.</param>
        /// <returns>PagedActionResult of the entities.</returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 排序后的分页数据
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // This takes the same filter type as Paged. Only the base method differs, so ordering
            // rules live in WitOrderPaged and not in this controller.
            return WitOrderPaged(null, pageFilter);
        }

        /// <summary>
        /// 真正意义上的删除，所有关系数据也会被删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // This is bound from the query string because the action is a GET. A missing id
            // arrives as null and goes to WitRealDelete unchecked.
            return WitRealDelete(id);
        }

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>JsonActionResult of bool.</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL entity)
        {
            return WitUpdate(entity);
        }

        /// <summary>
        /// Batch updates the specified entities.
        /// </summary>
        /// <param name="entity">The entities.</param>
        /// <returns>JsonActionResult of bool.</returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL> entity)
        {
            // A missing JSON body or one without Data reaches this method as null, and the
            // null-conditional passes null on to WitBantchUpdate instead of throwing here.
            // Whatever happens to an empty batch is decided by the base controller.
            return WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// Batch deletes the specified identifiers.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns>JsonActionResult of bool.</returns>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // The ids arrive as one query-string value, not a list. Any splitting, and what
            // happens to blank or repeated ids, is left to WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// Gets the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>JsonActionResult of the entity.</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL> Get([FromBody] KeywordFilter filter)
        {
            // This returns a single entity from the same KeywordFilter used for lists. When
            // several rows match, the base method picks which one comes back.
            return WitEntity(null, filter);
        }
    }
}

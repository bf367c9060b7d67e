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
    /// Risk submit notice API
    /// </summary>
    [Route("api/BS/RiskSubmitNotice")]
    public class RiskSubmitNoticeController : AuthorizeApiController<T_BS_RISK_SUBMIT_NOTICE>
    {

        /// <summary>
        /// Entities
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_NOTICE>> Entities([FromBody] KeywordFilter filter)
        {
            // The first argument is null in every read action of this controller, so their results
            // depend only on the filter and the base method chosen.
            return WitEntities(null, filter);
        }

        /// <summary>
        /// Orders the entities.
        /// </summary>
        /// <returns>JsonActionResult of the ordered entities.</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_NOTICE>> OrderEntities([FromBody] KeywordFilter filter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_NOTICE> Paged([FromBody] KeywordPageFilter pageFilter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_NOTICE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paged and OrderPaged accept the same KeywordPageFilter. Any ordering comes from
            // WitOrderPaged alone.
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
            // As a GET action, the id binds from the query string. It may be null when omitted,
            // and it is forwarded unchanged.
            return WitRealDelete(id);
        }

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>JsonActionResult of bool.</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_NOTICE entity)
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
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_NOTICE> entity)
        {
            // The null-conditional turns a missing body or missing Data into a null argument
            // rather than an exception in this action. Handling of null or empty batches is the
            // base controller's.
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
            // All ids travel in one query-string value. Splitting it and dealing with blank or
            // repeated entries happens in WitRealBatchDelete, not here.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// Gets the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>JsonActionResult of the entity.</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_NOTICE> Get([FromBody] KeywordFilter filter)
        {
            // This returns one entity for a KeywordFilter. If the filter matches many rows,
            // WitEntity decides which one is returned.
            return WitEntity(null, filter);
        }
    }
}

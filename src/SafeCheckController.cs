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
    /// Safe check API
    /// </summary>
    [Route("api/BS/SafeCheck")]
    public class SafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {

        /// <summary>
        /// Entities
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK>> Entities([FromBody] KeywordFilter filter)
        {
            // Each read action passes null as the first argument. Only the filter and the chosen
            // base method shape what is returned.
            return WitEntities(null, filter);
        }

        /// <summary>
        /// Orders the entities.
        /// </summary>
        /// <returns>JsonActionResult of the ordered entities.</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK>> OrderEntities([FromBody] KeywordFilter filter)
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
        public PagedActionResult<T_BS_SAFE_CHECK> Paged([FromBody] KeywordPageFilter pageFilter)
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
        public PagedActionResult<T_BS_SAFE_CHECK> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // This has the same input as Paged. Only WitOrderPaged adds any ordering.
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
            // The id comes from the query string of a GET. A missing id is forwarded as null with
            // no check here.
            return WitRealDelete(id);
        }

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>JsonActionResult of bool.</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK entity)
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
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK> entity)
        {
            // Through the null-conditional, a missing body or Data becomes a null argument, so no
            // exception is raised in this action. The result for null or empty batches comes from
            // WitBantchUpdate.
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
            // The ids string is taken whole from the query. How it is split, and what blanks or
            // repeats do, is set by WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// Gets the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>JsonActionResult of the entity.</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_SAFE_CHECK> Get([FromBody] KeywordFilter filter)
        {
            // This returns one entity for a list-style filter. With multiple matches, WitEntity
            // determines the returned row.
            return WitEntity(null, filter);
        }
    }
}

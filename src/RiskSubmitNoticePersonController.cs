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
    /// Risk submit notice person API
    /// </summary>
    [Route("api/BS/RiskSubmitNoticePerson")]
    public class RiskSubmitNoticePersonController : AuthorizeApiController<T_BS_RISK_SUBMIT_NOTICE_PERSON>
    {

        /// <summary>
        /// Entities
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_NOTICE_PERSON>> Entities([FromBody] KeywordFilter filter)
        {
            // Read actions here all pass null first. Entities and OrderEntities differ only in the
            // base method, not in their input.
            return WitEntities(null, filter);
        }

        /// <summary>
        /// Orders the entities.
        /// </summary>
        /// <returns>JsonActionResult of the ordered entities.</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_NOTICE_PERSON>> OrderEntities([FromBody] KeywordFilter filter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> Paged([FromBody] KeywordPageFilter pageFilter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // This uses the same filter as Paged. Sorting is applied, if at all, inside
            // WitOrderPaged.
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
            // A GET with the id in the query string. An omitted id binds as null and is not
            // validated before WitRealDelete.
            return WitRealDelete(id);
        }

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>JsonActionResult of bool.</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_NOTICE_PERSON entity)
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
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_NOTICE_PERSON> entity)
        {
            // When the body is absent or lacks Data, the null-conditional yields null, so this
            // action forwards null instead of failing. WitBantchUpdate owns the empty and null
            // cases.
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
            // ids is one query-string string rather than a bound list. Separators, blanks and
            // duplicates are interpreted by WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// Gets the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>JsonActionResult of the entity.</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> Get([FromBody] KeywordFilter filter)
        {
            // A single entity is chosen from a list-style filter. The choice among several matches
            // is made by WitEntity.
            return WitEntity(null, filter);
        }
    }
}

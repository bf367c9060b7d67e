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
    /// Risk submit file API
    /// </summary>
    [Route("api/BS/RiskSubmitFile")]
    public class RiskSubmitFileController : AuthorizeApiController<T_BS_RISK_SUBMIT_FILE>
    {

        /// <summary>
        /// Entities
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_FILE>> Entities([FromBody] KeywordFilter filter)
        {
            // All list, page and get actions pass null as the first argument. Only the chosen base
            // method and the body type make them different.
            return WitEntities(null, filter);
        }

        /// <summary>
        /// Orders the entities.
        /// </summary>
        /// <returns>JsonActionResult of the ordered entities.</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_FILE>> OrderEntities([FromBody] KeywordFilter filter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_FILE> Paged([FromBody] KeywordPageFilter pageFilter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_FILE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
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
            // The id is a query-string value because this is a GET. A null or unknown id is passed
            // straight through without any check in this controller.
            return WitRealDelete(id);
        }

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>JsonActionResult of bool.</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_FILE entity)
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
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_FILE> entity)
        {
            // A null body or a missing Data property gives null through the null-conditional. This
            // method never throws for it, and WitBantchUpdate decides the outcome.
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
            // The ids come as a single query-string string. How it is split and how empty or
            // duplicate ids are treated belongs to WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// Gets the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>JsonActionResult of the entity.</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_FILE> Get([FromBody] KeywordFilter filter)
        {
            // Get shares the KeywordFilter body with Entities but yields one entity. Which row
            // wins on several matches is up to WitEntity.
            return WitEntity(null, filter);
        }
    }
}

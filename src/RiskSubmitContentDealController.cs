/*
 * Maps HTTP requests for T_BS_RISK_SUBMIT_CONTENT_DEAL records onto Wit-prefixed helpers inherited
 * from AuthorizeApiController<T>, and each action is one forwarding call. A route is the class
 * prefix plus the action route, such as POST api/BS/RiskSubmitContentDeal/OrderPaged. Read calls
 * pass null and a filter from the JSON body, and write calls pass the entity, the batch Data or
 * the id string. The controller holds no fields, so calls are independent of one another.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;

using Microsoft.AspNetCore.Mvc;

using System.Collections.Generic;



namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 决策内容Api管理
    /// </summary>
    [Route("api/BS/RiskSubmitContentDeal")]
    public class RiskSubmitContentDealController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_DEAL>
    {
        /// <summary>
        ///  查询实体列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL>> Entities([FromBody] KeywordFilter filter)
        {
            // Null goes in the first position and the body-bound filter in the second, and the
            // helper's list comes back unchanged.
            return WitEntities(null, filter);
        }

        /// <summary>
        ///  查询实体排序列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same arguments as Entities, so only WitOrderEntities accounts for any difference in
            // the result.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 查询实体分页列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // No paging value is checked or adjusted here, and WitPaged receives pageFilter
            // exactly as it was bound.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 查询实体分页排序列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Follows Paged through WitOrderPaged, and both actions return a PagedActionResult
            // instead of a JsonActionResult.
            return WitOrderPaged(null, pageFilter);
        }

        /// <summary>
        /// 实体删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // On this GET route the id comes from the query string, e.g. Delete?id=abc sends
            // "abc", and it goes to WitRealDelete unvalidated.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_DEAL entity)
        {
            // The entity bound from the body is sent to WitUpdate with no checks in this
            // controller.
            return WitUpdate(entity);
        }


        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_DEAL> entity)
        {
            // The null-conditional makes a null body produce a null argument, so WitBantchUpdate
            // receives null and this line does not throw.
            return WitBantchUpdate(entity?.Data);
        }


        /// <summary>
        /// 批量删除（通过 {id,id2,id3,idx...} 方式）
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // A query like BatchDelete?ids=a,b,c reaches WitRealBatchDelete as the single string
            // "a,b,c", because nothing here splits it.
            return WitRealBatchDelete(ids);
        }
        /// <summary>
        /// 获取单个实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL> Get([FromBody] KeywordFilter filter)
        {
            // Takes the same body as Entities, but WitEntity returns one record, as the
            // single-entity result type shows.
            return WitEntity(null, filter);
        }
    }
}

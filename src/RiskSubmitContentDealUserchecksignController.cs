/*
 * Exposes HTTP endpoints for T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN records by forwarding
 * each action to a Wit-prefixed helper inherited from AuthorizeApiController<T>, where querying
 * and saving take place. Each route is the class prefix joined with the action route, so
 * single-record lookup is POST api/BS/RiskSubmitContentDealUserchecksign/Get. Reads pass null and
 * a filter from the JSON body, and writes pass the entity, the batch's Data or the raw id string.
 * No fields are kept, and actions do not depend on each other's order.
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
    /// 决策文本用户Api管理
    /// </summary>
    [Route("api/BS/RiskSubmitContentDealUserchecksign")]
    public class RiskSubmitContentDealUserchecksignController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN>
    {
        /// <summary>
        ///  查询实体列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN>> Entities([FromBody] KeywordFilter filter)
        {
            // Passes null first and the body-bound filter second, then returns the helper's list
            // result as the response without changes.
            return WitEntities(null, filter);
        }

        /// <summary>
        ///  查询实体排序列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Uses the same arguments as Entities, so only WitOrderEntities can make the two lists
            // differ.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 查询实体分页列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // WitPaged receives pageFilter untouched, because the controller does no checking of
            // paging or keyword values.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 查询实体分页排序列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Mirrors Paged via WitOrderPaged, and both yield a PagedActionResult instead of the
            // JsonActionResult used by the list actions.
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
            // GET route whose id is bound from the query string, e.g. Delete?id=abc forwards
            // "abc", and nothing checks it before WitRealDelete.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN entity)
        {
            // The whole deserialized entity is passed to WitUpdate, and this action adds no
            // validation of its own.
            return WitUpdate(entity);
        }


        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN> entity)
        {
            // The null-conditional means a null or missing body passes null to WitBantchUpdate
            // rather than throwing at this line.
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
            // A request such as BatchDelete?ids=a,b,c forwards the single string "a,b,c", because
            // this action does no splitting and leaves it to WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }
        /// <summary>
        /// 获取单个实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN> Get([FromBody] KeywordFilter filter)
        {
            // Same KeywordFilter body as Entities, but the single-entity result type shows
            // WitEntity returns one record instead of a list.
            return WitEntity(null, filter);
        }
    }
}

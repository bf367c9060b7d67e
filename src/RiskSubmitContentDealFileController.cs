/*
 * Provides HTTP endpoints for T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE records, and every action simply
 * calls a Wit-prefixed helper from AuthorizeApiController<T> that performs the work. Full routes
 * join the class prefix to the action route, for example POST
 * api/BS/RiskSubmitContentDealFile/Get. Query actions pass null followed by a JSON-bound filter,
 * while write actions pass the entity, the batch Data or the raw id string. The controller has no
 * state and no call order to respect.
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
    /// 决策文本附件Api管理
    /// </summary>
    [Route("api/BS/RiskSubmitContentDealFile")]
    public class RiskSubmitContentDealFileController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>
    {
        /// <summary>
        ///  查询实体列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>> Entities([FromBody] KeywordFilter filter)
        {
            // The JSON-bound filter is passed after null, and whatever list the helper builds is
            // returned as the response.
            return WitEntities(null, filter);
        }

        /// <summary>
        ///  查询实体排序列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Mirrors Entities exactly except for the helper, so any ordering of results is
            // decided inside WitOrderEntities.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 查询实体分页列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // pageFilter goes to WitPaged unchanged, and this action neither reads nor limits any
            // of its values.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 查询实体分页排序列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Same call shape as Paged through WitOrderPaged, returning a PagedActionResult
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
            // The id is taken from the query string of this GET request, e.g. Delete?id=abc, and
            // forwarded with no validation.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE entity)
        {
            // WitUpdate gets the deserialized body directly, because this controller does not
            // inspect the entity.
            return WitUpdate(entity);
        }


        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> entity)
        {
            // With entity?.Data, a null request body gives WitBantchUpdate a null argument rather
            // than throwing here.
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
            // The ids arrive as one query value such as a,b,c and are handed over unsplit, leaving
            // parsing to WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }
        /// <summary>
        /// 获取单个实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> Get([FromBody] KeywordFilter filter)
        {
            // Takes the same KeywordFilter body as Entities, but the result type shows WitEntity
            // returns one record rather than a collection.
            return WitEntity(null, filter);
        }
    }
}

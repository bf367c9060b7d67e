/*
 * Offers HTTP endpoints for T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE records, each action a
 * one-line call into a Wit-prefixed helper from AuthorizeApiController<T>, which owns the data
 * access. Routes combine the class prefix and the action route, e.g. POST
 * api/BS/RiskSubmitContentDealAfterFile/Paged. Queries send null plus a body-bound filter, and
 * changes send the entity, the batch Data or the raw id text. Nothing is stored on the controller,
 * and the actions have no required call order.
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
    /// 内容审批后的附件Api管理
    /// </summary>
    [Route("api/BS/RiskSubmitContentDealAfterFile")]
    public class RiskSubmitContentDealAfterFileController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>
    {
        /// <summary>
        ///  查询实体列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>> Entities([FromBody] KeywordFilter filter)
        {
            // Passes null first and the JSON-bound filter second, and returns the helper's list
            // result unchanged.
            return WitEntities(null, filter);
        }

        /// <summary>
        ///  查询实体排序列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Identical call to Entities apart from the helper, so ordering behaviour lives
            // entirely in WitOrderEntities.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 查询实体分页列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // The controller leaves every value in pageFilter as the client sent it, and WitPaged
            // alone interprets them.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 查询实体分页排序列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Same shape as Paged through WitOrderPaged, and the result is a PagedActionResult
            // rather than a JsonActionResult.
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
            // The id is read from the query string on this GET route, e.g. Delete?id=abc, and is
            // passed on with no check here.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE entity)
        {
            // The body-bound record is forwarded to WitUpdate as is, because this action adds no
            // validation of its own.
            return WitUpdate(entity);
        }


        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE> entity)
        {
            // Using entity?.Data means an empty or null body yields a null argument to
            // WitBantchUpdate instead of an exception at this line.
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
            // The whole ids value, e.g. BatchDelete?ids=a,b,c, is forwarded as one string, and
            // WitRealBatchDelete decides how to split it.
            return WitRealBatchDelete(ids);
        }
        /// <summary>
        /// 获取单个实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE> Get([FromBody] KeywordFilter filter)
        {
            // Uses the same filter body as Entities, but the single-entity return type means
            // WitEntity yields one record, not a list.
            return WitEntity(null, filter);
        }
    }
}

/*
 * Serves HTTP endpoints for T_BS_RISK_SUBMIT_CONTENT_BACK records by passing every action straight
 * to a Wit-prefixed helper inherited from AuthorizeApiController<T>, which does the real querying
 * and storing. Each full route joins the class prefix to the action route, so the list call is
 * POST api/BS/RiskSubmitContentBack/Entities. Read actions pass null first and a JSON-bound filter
 * second, while write actions pass the entity, the batch's Data or the raw id string. The
 * controller keeps no state, so its actions can be called in any order.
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
    /// 回退内容Api管理
    /// </summary>
    [Route("api/BS/RiskSubmitContentBack")]
    public class RiskSubmitContentBackController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_BACK>
    {
        /// <summary>
        ///  查询实体列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_BACK>> Entities([FromBody] KeywordFilter filter)
        {
            // The filter is bound from the JSON body and goes second, after null, and the helper's
            // result is returned to the client unchanged.
            return WitEntities(null, filter);
        }

        /// <summary>
        ///  查询实体排序列表(用于下拉列表等)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_BACK>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same argument shape as Entities, so any difference in the returned list comes only
            // from WitOrderEntities.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 查询实体分页列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_BACK> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // The page filter reaches WitPaged untouched, because the controller checks none of
            // its values.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 查询实体分页排序列表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_BACK> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Mirrors Paged through WitOrderPaged, and both return a PagedActionResult instead of
            // the JsonActionResult used by the list actions.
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
            // GET action with id bound from the query string, e.g. Delete?id=abc forwards "abc",
            // and no validation happens before WitRealDelete.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_BACK entity)
        {
            // The deserialized entity goes to WitUpdate without any check in this controller.
            return WitUpdate(entity);
        }


        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_BACK> entity)
        {
            // The null-conditional turns a null body into a null argument, so WitBantchUpdate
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
            // The ids come in as one query value, e.g. BatchDelete?ids=a,b,c, and are forwarded
            // unsplit, so any splitting happens inside WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }
        /// <summary>
        /// 获取单个实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_BACK> Get([FromBody] KeywordFilter filter)
        {
            // Takes the same KeywordFilter body as Entities, but WitEntity yields a single record,
            // as the return type shows.
            return WitEntity(null, filter);
        }
    }
}

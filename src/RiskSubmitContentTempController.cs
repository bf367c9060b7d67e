/*
 * Provides HTTP endpoints for T_BS_RISK_SUBMIT_CONTENT_TEMP records. Each endpoint is a one-line
 * hand-off of its bound input to a helper inherited from AuthorizeApiController<T>. Filters and
 * records come from the JSON body of POST requests, while the GET delete actions take their ids
 * from the query string. The class has no fields, so each request carries everything an action
 * uses, and the helper's result is returned as is.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// Combined with each action's Route, this prefix gives URLs such as
    /// api/BS/RiskSubmitContentTemp/OrderEntities.
    /// </summary>
    [Route("api/BS/RiskSubmitContentTemp")]
    public class RiskSubmitContentTempController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_TEMP>
    {

        /// <summary>
		/// 获取集合
		/// </summary>
		/// <param name="filter">过滤条件实体</param>
		/// <returns></returns>
        [Route("Entities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_TEMP>> Entities([FromBody] KeywordFilter filter)
        {
            return WitEntities(null, filter);
        }
        /// <summary>
        /// 获取集合(排序)
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("OrderEntities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_TEMP>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Any sorting happens inside the inherited helper, and this action passes the filter
            // through untouched.
            return WitOrderEntities(null, filter);
        }
        /// <summary>
        /// 分页获取集合
        /// </summary>
        /// <param name="pageFilter">排序条件实体</param>
        /// <returns></returns>
        [Route("Paged")]
        [HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_TEMP> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            // Paged results come back as PagedActionResult rather than JsonActionResult, and the
            // page settings are taken from pageFilter without checks here.
            return WitPaged(null, pageFilter);
        }
        /// <summary>
        /// 分页获取集合(排序)
        /// </summary>
        /// <param name="pageFilter">排序条件实体</param>
        /// <returns></returns>
        [Route("OrderPaged")]
        [HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_TEMP> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitOrderPaged(null, pageFilter);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">id</param>
        /// <returns></returns>
        [Route("Delete")]
        [HttpGet]
        public JsonActionResult<bool> Delete(string id)
        {
            // GET binding places id in the query string, for instance Delete?id=abc, and no check
            // runs before the helper.
            return WitRealDelete(id);
        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="entity">保存实体</param>
        /// <returns></returns>
        [Route("Update")]
        [HttpPost]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_TEMP entity)
        {
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity">更新实体</param>
        /// <returns></returns>
        [Route("BatchUpdate")]
        [HttpPost]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_TEMP> entity)
        {
            // entity?.Data guards only against a null wrapper, so a wrapper whose Data is null
            // passes that null on as well.
            return WitBantchUpdate(entity?.Data);
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids">ids</param>
        /// <returns></returns>
        [Route("BatchDelete")]
        [HttpGet]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            return WitRealBatchDelete(ids);
        }



        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("Get")]
        [HttpPost]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_TEMP> Get([FromBody] KeywordFilter filter)
        {
            // Reads one entity with the same null-then-filter arguments used by the list actions.
            return WitEntity(null, filter);
        }






    }
}

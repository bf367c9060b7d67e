/*
 * Maps HTTP requests onto T_BS_RISK_SUBMIT_CONTENT_REASON records by forwarding each action's
 * bound arguments to a helper inherited from AuthorizeApiController<T>, whose result is returned
 * unchanged. Query actions read a KeywordFilter or KeywordPageFilter from the JSON body, Update
 * and BatchUpdate read records from the body, and Delete and BatchDelete take ids as query
 * parameters. Nothing is held in controller fields between calls.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// The class-level route is the prefix for every action, for example
    /// api/BS/RiskSubmitContentReason/Paged.
    /// </summary>
    [Route("api/BS/RiskSubmitContentReason")]
    public class RiskSubmitContentReasonController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_REASON>
    {

        /// <summary>
		/// 获取集合
		/// </summary>
		/// <param name="filter">过滤条件实体</param>
		/// <returns></returns>
        [Route("Entities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_REASON>> Entities([FromBody] KeywordFilter filter)
        {
            // Every read action in this class passes null as the first helper argument, so only
            // the filter varies.
            return WitEntities(null, filter);
        }
        /// <summary>
        /// 获取集合(排序)
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("OrderEntities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_REASON>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }
        /// <summary>
        /// 分页获取集合
        /// </summary>
        /// <param name="pageFilter">排序条件实体</param>
        /// <returns></returns>
        [Route("Paged")]
        [HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_REASON> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            // pageFilter reaches the helper as sent, with no page-size or page-index limits added
            // here.
            return WitPaged(null, pageFilter);
        }
        /// <summary>
        /// 分页获取集合(排序)
        /// </summary>
        /// <param name="pageFilter">排序条件实体</param>
        /// <returns></returns>
        [Route("OrderPaged")]
        [HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_REASON> OrderPaged([FromBody] KeywordPageFilter pageFilter)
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
            // id is taken from the query string because the action is a GET with a simple string
            // parameter.
            return WitRealDelete(id);
        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="entity">保存实体</param>
        /// <returns></returns>
        [Route("Update")]
        [HttpPost]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_REASON entity)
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
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_REASON> entity)
        {
            // Only the Data member of the wrapper is passed on, and a null wrapper yields null
            // rather than an exception.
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
            // The ids string is forwarded as one value, with no splitting or trimming in this
            // action.
            return WitRealBatchDelete(ids);
        }



        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("Get")]
        [HttpPost]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_REASON> Get([FromBody] KeywordFilter filter)
        {
            // Returns a single record rather than a list, using the same filter binding as
            // Entities.
            return WitEntity(null, filter);
        }






    }
}

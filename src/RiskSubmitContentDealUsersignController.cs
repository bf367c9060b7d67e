/*
 * Serves HTTP endpoints for T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN records. Every action hands its
 * bound request data straight to a helper inherited from AuthorizeApiController<T> and returns
 * that helper's result unchanged. Reads take a KeywordFilter or KeywordPageFilter from the JSON
 * body, writes take an entity or a BatchUpdateModel from the body, and deletes read ids from the
 * query string. The class declares no fields, so its actions need no call order.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// Each action's Route is appended to this prefix, so Get is reached at
    /// api/BS/RiskSubmitContentDealUsersign/Get.
    /// </summary>
    [Route("api/BS/RiskSubmitContentDealUsersign")]
    public class RiskSubmitContentDealUsersignController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN>
    {

        /// <summary>
		/// 获取集合
		/// </summary>
		/// <param name="filter">过滤条件实体</param>
		/// <returns></returns>
        [Route("Entities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN>> Entities([FromBody] KeywordFilter filter)
        {
            // Passes null as the helper's first argument and the filter as the second, with no
            // null check on the filter here.
            return WitEntities(null, filter);
        }
        /// <summary>
        /// 获取集合(排序)
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("OrderEntities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN>> OrderEntities([FromBody] KeywordFilter filter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            // Paging values travel inside pageFilter, and no defaults or bounds are applied before
            // the helper sees them.
            return WitPaged(null, pageFilter);
        }
        /// <summary>
        /// 分页获取集合(排序)
        /// </summary>
        /// <param name="pageFilter">排序条件实体</param>
        /// <returns></returns>
        [Route("OrderPaged")]
        [HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN> OrderPaged([FromBody] KeywordPageFilter pageFilter)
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
            // A plain string parameter on a GET action binds from the query string, as in
            // Delete?id=abc, and is forwarded unchecked.
            return WitRealDelete(id);
        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="entity">保存实体</param>
        /// <returns></returns>
        [Route("Update")]
        [HttpPost]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN entity)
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
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN> entity)
        {
            // The null-conditional read sends null to the helper when the wrapper itself is null,
            // instead of throwing here.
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
            // ids arrives as a single query-string value and is passed on whole.
            return WitRealBatchDelete(ids);
        }



        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("Get")]
        [HttpPost]
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN> Get([FromBody] KeywordFilter filter)
        {
            return WitEntity(null, filter);
        }






    }
}

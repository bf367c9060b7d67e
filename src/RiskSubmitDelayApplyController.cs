/*
 * Handles HTTP requests for T_BS_RISK_SUBMIT_DELAY_APPLY records by passing each action's bound
 * parameters to a helper inherited from AuthorizeApiController<T> and returning its result without
 * change. POST actions bind a keyword filter, a page filter, one record or a BatchUpdateModel from
 * the JSON body. The GET delete actions read an id or an ids string from the query. The class
 * declares no fields, so requests do not depend on one another here.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// This prefix plus each action's Route forms the full path, for example
    /// api/BS/RiskSubmitDelayApply/Update.
    /// </summary>
    [Route("api/BS/RiskSubmitDelayApply")]
    public class RiskSubmitDelayApplyController : AuthorizeApiController<T_BS_RISK_SUBMIT_DELAY_APPLY>
    {

        /// <summary>
		/// 获取集合
		/// </summary>
		/// <param name="filter">过滤条件实体</param>
		/// <returns></returns>
        [Route("Entities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_DELAY_APPLY>> Entities([FromBody] KeywordFilter filter)
        {
            // null goes in the helper's first argument slot and the body filter in the second.
            return WitEntities(null, filter);
        }
        /// <summary>
        /// 获取集合(排序)
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("OrderEntities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_DELAY_APPLY>> OrderEntities([FromBody] KeywordFilter filter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            return WitPaged(null, pageFilter);
        }
        /// <summary>
        /// 分页获取集合(排序)
        /// </summary>
        /// <param name="pageFilter">排序条件实体</param>
        /// <returns></returns>
        [Route("OrderPaged")]
        [HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Takes the same arguments as Paged, and only the inherited helper differs.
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
            return WitRealDelete(id);
        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="entity">保存实体</param>
        /// <returns></returns>
        [Route("Update")]
        [HttpPost]
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_DELAY_APPLY entity)
        {
            // The record is bound whole from the JSON body and forwarded with no checks in this
            // action.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity">更新实体</param>
        /// <returns></returns>
        [Route("BatchUpdate")]
        [HttpPost]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_RISK_SUBMIT_DELAY_APPLY> entity)
        {
            // A null wrapper makes entity?.Data null, so the helper receives null instead of this
            // line throwing.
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
            // ids comes from the query string as a single string and is passed on whole.
            return WitRealBatchDelete(ids);
        }



        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="filter">过滤条件实体</param>
        /// <returns></returns>
        [Route("Get")]
        [HttpPost]
        public JsonActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY> Get([FromBody] KeywordFilter filter)
        {
            return WitEntity(null, filter);
        }






    }
}

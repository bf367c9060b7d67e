/*
 * Exposes HTTP endpoints for T_BS_RISK_SUBMIT_CONTENT_FILE records. Each action only forwards its
 * bound input to a helper inherited from AuthorizeApiController<T> and returns what that helper
 * gives back. List, paged and single-entity reads bind a keyword filter from the JSON body, update
 * and batch update bind from the body, and the two deletes bind ids from the query string. No
 * fields are declared, so no call order is needed.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// Action routes are appended to this prefix, so the batch delete is reached at
    /// api/BS/RiskSubmitContentFile/BatchDelete.
    /// </summary>
    [Route("api/BS/RiskSubmitContentFile")]
    public class RiskSubmitContentFileController : AuthorizeApiController<T_BS_RISK_SUBMIT_CONTENT_FILE>
    {

        /// <summary>
		/// 获取集合
		/// </summary>
		/// <param name="filter">过滤条件实体</param>
		/// <returns></returns>
        [Route("Entities")]
        [HttpPost]
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_FILE>> Entities([FromBody] KeywordFilter filter)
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
        public JsonActionResult<IEnumerable<T_BS_RISK_SUBMIT_CONTENT_FILE>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Differs from Entities only in the helper it calls, and this action applies no sort
            // of its own.
            return WitOrderEntities(null, filter);
        }
        /// <summary>
        /// 分页获取集合
        /// </summary>
        /// <param name="pageFilter">排序条件实体</param>
        /// <returns></returns>
        [Route("Paged")]
        [HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_FILE> Paged([FromBody] KeywordPageFilter pageFilter)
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
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_FILE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Ordered counterpart of Paged, passing the same null first argument and the unchecked
            // pageFilter.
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
        public JsonActionResult<bool> Update([FromBody] T_BS_RISK_SUBMIT_CONTENT_FILE entity)
        {
            // The entity is bound whole from the JSON body, so fields the client leaves out arrive
            // with the entity's default values.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="entity">更新实体</param>
        /// <returns></returns>
        [Route("BatchUpdate")]
        [HttpPost]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_RISK_SUBMIT_CONTENT_FILE> entity)
        {
            // If the body binds to a null wrapper, entity?.Data yields null, and that null reaches
            // the helper instead of an exception being thrown.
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
        public JsonActionResult<T_BS_RISK_SUBMIT_CONTENT_FILE> Get([FromBody] KeywordFilter filter)
        {
            // This single-entity read reuses the call shape of the list reads: null first, then
            // the body filter.
            return WitEntity(null, filter);
        }






    }
}

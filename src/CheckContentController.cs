/*
 * Exposes single check-content records on fixed routes, and each action hands its input straight
 * to a base-controller helper with no logic of its own. The reading actions pass a null
 * server-side expression, so only the posted KeywordFilter or KeywordPageFilter shapes the query.
 * The writing actions pass the posted entity, ID or ID string on unchanged.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>   
    /// <para>功能：单项检查内容Controller</para>   
    /// <para>描述：本代码由框架生成</para>   
    /// </summary>
    [Route("api/BS/CheckContent")]
    public class CheckContentController : AuthorizeApiController<T_BS_CHECK_CONTENT>
    {
        /// <summary>
        /// 获取单项检查内容
        /// </summary>
        /// <param name="filter">检索参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_CONTENT>> Entities([FromBody] KeywordFilter filter)
        {
            // Returns every matching record without paging. OrderEntities below does the same
            // through the ordered helper.
            return WitEntities(null, filter);
        }

        /// <summary>
        /// 获取排序后的单项检查内容
        /// </summary>
        /// <param name="filter">检索参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_CONTENT>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 单项检查内容分页
        /// </summary>
        /// <param name="pageFilter">默认参数,有特殊修改再说</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_CONTENT> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paged and OrderPaged differ only in which helper they call; both read the posted
            // KeywordPageFilter.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 单项检查内容分页排序
        /// </summary>
        /// <param name="pageFilter">默认参数,有特殊修改再说</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_CONTENT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitOrderPaged(null, pageFilter);
        }

        /// <summary>
        /// 删除单项检查内容
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <returns></returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // Delete and BatchDelete are GET actions, so their keys come from the query string.
            // BatchDelete takes all of its keys in one string.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 修改单项检查内容
        /// </summary>
        /// <param name="entity">单项检查内容</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_CONTENT entity)
        {
            // Update takes the whole entity from the body and passes it on as it is.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量修改单项检查内容
        /// </summary>
        /// <param name="entity">单项检查内容集合</param>
        /// <returns></returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_CHECK_CONTENT> entity)
        {
            // If the body is missing, the null-conditional access passes null to the helper
            // instead of throwing here.
            return WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除单项检查内容
        /// </summary>
        /// <param name="ids">主键集合</param>
        /// <returns></returns>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// 获取单项检查内容
        /// </summary>
        /// <param name="filter">检索参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_CONTENT> Get([FromBody] KeywordFilter filter)
        {

            // Returns one record rather than a collection, matched by the same KeywordFilter shape
            // that Entities takes.
            return WitEntity(null, filter);
        }
    }
}

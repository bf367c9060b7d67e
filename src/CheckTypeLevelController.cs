/*
 * Serves check levels under two route prefixes, api/BS/BSCheckTypeLevel and api/BS/CheckTypeLevel,
 * so every action answers on both. Most actions hand the request unchanged to base-controller
 * helpers. The two extra paging actions call GetOrderPageEntities directly: OrderPagedDescription
 * returns its result as is, and OrderPagedLevel copies it into the SafeGetPagedData result unless
 * the request carries no filter rule.
 */
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>   
    /// <para>功能：点巡检组检查层级Controller</para>   
    /// <para>描述：本代码由框架生成</para>   
    /// </summary>
    [Route("api/BS/BSCheckTypeLevel")]
    [Route("api/BS/CheckTypeLevel")]
    public class CheckTypeLevelController : AuthorizeApiController<T_BS_CHECK_TYPE_LEVEL>
    {
        /// <summary>
        /// 检查层级分页排序
        /// </summary>
        /// <param name="pageFilter">默认参数,有特殊修改再说</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedDescription")]
        public PagedActionResult<T_BS_CHECK_TYPE_LEVEL> OrderPagedDescription([FromBody] KeywordPageFilter pageFilter)
        {
            // Unlike OrderPagedLevel, this action does not run inside SafeGetPagedData, so the
            // object from GetOrderPageEntities is returned directly.
            var data = GetOrderPageEntities(null, pageFilter);
            if (data.TotalCount > 0)
            {
                // The page is copied into a List only when rows exist; with a total of zero, Data
                // is returned untouched.
                data.Data = data.Data.ToList();
            }
            return data;
        }
        /// <summary>
        /// 检查层级分页排序
        /// </summary>
        /// <param name="pageFilter">默认参数,有特殊修改再说</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedLevel")]
        public PagedActionResult<T_BS_CHECK_TYPE_LEVEL> OrderPagedLevel([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData(result =>
            {
                PagedActionResult<T_BS_CHECK_TYPE_LEVEL> data = null;
                // FilterGroup must be present, because it is read without a null check. With zero
                // rules, a freshly built result is used and no levels are read, so a request with
                // no condition gets nothing instead of every level.
                if (pageFilter.FilterGroup.Rules.Count == 0)
                {
                    data = new PagedActionResult<T_BS_CHECK_TYPE_LEVEL>();
                }
                else
                {
                    data = GetOrderPageEntities(null, pageFilter);
                }
                // Data and TotalCount are copied from whichever result was chosen into the
                // wrapper's result.
                result.Data = data.Data;
                result.TotalCount = data.TotalCount;
            });
        }

        /// <summary>
        /// 获取检查层级
        /// </summary>
        /// <param name="filter">检索参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_TYPE_LEVEL>> Entities([FromBody] KeywordFilter filter)
        {
            // No server-side expression is added, so the posted KeywordFilter alone selects the
            // levels.
            return WitEntities(null, filter);
        }

        /// <summary>
        /// 获取排序后的检查层级
        /// </summary>
        /// <param name="filter">检索参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_TYPE_LEVEL>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 检查层级分页
        /// </summary>
        /// <param name="pageFilter">默认参数,有特殊修改再说</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_TYPE_LEVEL> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Plain paging through the base helper; OrderPaged below uses the ordered helper with
            // the same filter.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 检查层级分页排序
        /// </summary>
        /// <param name="pageFilter">默认参数,有特殊修改再说</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_TYPE_LEVEL> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitOrderPaged(null, pageFilter);
        }

        /// <summary>
        /// 删除检查层级
        /// </summary>
        /// <param name="id">实体ID</param>
        /// <returns></returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // The GET delete routes bind id and ids from the query string.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 修改检查层级
        /// </summary>
        /// <param name="entity">检查层级</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_TYPE_LEVEL entity)
        {
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量修改检查层级
        /// </summary>
        /// <param name="entity">检查层级集合</param>
        /// <returns></returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_CHECK_TYPE_LEVEL> entity)
        {
            // A missing body passes null to the helper through the null-conditional access.
            return WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除检查层级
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
        /// 获取检查层级
        /// </summary>
        /// <param name="filter">检索参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_TYPE_LEVEL> Get([FromBody] KeywordFilter filter)
        {

            // Returns one level for the filter rather than the collection that Entities gives
            // back.
            return WitEntity(null, filter);
        }
    }
}

/*
 * Maps CRUD and query endpoints under api/BS/CheckMainLaw onto helpers inherited from
 * AuthorizeApiController<T_BS_CHECK_MAIN_LAW>. Filters and entities are read from JSON bodies,
 * while the two delete actions take ids from the query string. No logic or state lives here, so
 * behaviour changes belong in the base class.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Utility;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 检查主体控制器类
    /// </summary>
    [Route("api/BS/CheckMainLaw")]
    public class CheckMainLawController : AuthorizeApiController<T_BS_CHECK_MAIN_LAW>
    {

        /// <summary>
        /// 获取检查主体符合条件的实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查主体符合条件的实体集合</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_MAIN_LAW>> Entities([FromBody] KeywordFilter filter)
        {
            // The filter is passed straight through, so a null or empty filter is handled by
            // WitEntities.
            return WitEntities(filter: filter);
        }

        /// <summary>
        /// 获取检查主体符合条件的排序实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查主体符合条件的排序实体集合</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_MAIN_LAW>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Identical input to Entities; any ordering is applied by WitOrderEntities.
            return WitOrderEntities(filter: filter);
        }

        /// <summary>
        ///获取检查主体分页数据
        /// </summary> 
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_MAIN_LAW> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Returns PagedActionResult rather than JsonActionResult; page settings are read by
            // WitPaged.
            return WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 获取检查主体排序分页数据
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_MAIN_LAW> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Ordered form of Paged with the same KeywordPageFilter body.
            return WitOrderPaged(pageFilter: pageFilter);
        }


        /// <summary>
        /// 实际删除检查主体实体
        /// </summary>
        /// <param name="id">检查主体实体编号</param>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // The id comes from the query string because this is a GET action.
            return WitRealDelete(id);
        }


        /// <summary>
        /// 更新检查主体实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_MAIN_LAW entity)
        {
            // Forwards the body-bound entity to WitUpdate without any checks here.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新检查主体实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_CHECK_MAIN_LAW> entity)
        {
            // Null-conditional access turns a null body into a null argument rather than an
            // exception in this method.
            return WitBantchUpdate(entity?.Data);
        }


        /// <summary>
        /// 批量实际删除检查主体实体
        /// </summary>
        /// <param name="ids">检查主体实体编号</param>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // One string holds every id; how it is split is left to WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }






        /// <summary>
        /// 获取检查主体实体
        /// </summary>
        /// <param name="filter">过滤器</param>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_MAIN_LAW> Get([FromBody] KeywordFilter filter)
        {
            // Yields a single T_BS_CHECK_MAIN_LAW; the choice among several matches is made by
            // WitEntity.
            return WitEntity(filter: filter);
        }
    }

}

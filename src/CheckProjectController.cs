/*
 * Routes requests under api/BS/CheckProject for T_BS_CHECK_PROJECT records to helpers inherited
 * from AuthorizeApiController<T_BS_CHECK_PROJECT>. Each action binds its input from the JSON body
 * or, for deletes, from the query string, and returns the helper's result unchanged. No state is
 * kept here.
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
    /// 检查项目控制器类
    /// </summary>
    [Route("api/BS/CheckProject")]
    public class CheckProjectController : AuthorizeApiController<T_BS_CHECK_PROJECT>
    {

        /// <summary>
        /// 获取检查项目符合条件的实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项目符合条件的实体集合</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT>> Entities([FromBody] KeywordFilter filter)
        {
            // Full route is POST api/BS/CheckProject/Entities; the filter reaches WitEntities as
            // sent.
            return WitEntities(filter: filter);
        }

        /// <summary>
        /// 获取检查项目符合条件的排序实体集合
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>检查项目符合条件的排序实体集合</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same input as Entities; only the inherited helper that is called differs.
            return WitOrderEntities(filter: filter);
        }

        /// <summary>
        ///获取检查项目分页数据
        /// </summary> 
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_PROJECT> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Page index and size in the body are handled by WitPaged.
            return WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 获取检查项目排序分页数据
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_PROJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Ordered counterpart of Paged with an identical body type.
            return WitOrderPaged(pageFilter: pageFilter);
        }


        /// <summary>
        /// 实际删除检查项目实体
        /// </summary>
        /// <param name="id">检查项目实体编号</param>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // The id is read from the query string, e.g. Delete?id=abc passes "abc".
            return WitRealDelete(id);
        }


        /// <summary>
        /// 更新检查项目实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_PROJECT entity)
        {
            // The entity deserialized from the JSON body goes to WitUpdate unchanged.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量更新检查项目实体
        /// </summary>
        /// <param name="entity">实体</param>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_CHECK_PROJECT> entity)
        {
            // A null body becomes a null argument through ?. rather than an exception in this
            // method.
            return WitBantchUpdate(entity?.Data);
        }


        /// <summary>
        /// 批量实际删除检查项目实体
        /// </summary>
        /// <param name="ids">检查项目实体编号</param>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // All ids travel as one query-string value to WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }






        /// <summary>
        /// 获取检查项目实体
        /// </summary>
        /// <param name="filter">过滤器</param>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_PROJECT> Get([FromBody] KeywordFilter filter)
        {
            // Returns one T_BS_CHECK_PROJECT; WitEntity decides the result when the filter matches
            // none or several.
            return WitEntity(filter: filter);
        }
    }

}

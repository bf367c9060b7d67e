/*
 * Publishes HTTP endpoints under api/BS/CheckProjectProjectCategory for
 * T_BS_CHECK_PROJECT_PROJECT_CATEGORY records. Every action is a one-line pass-through: it binds
 * the request and calls the matching inherited method of AuthorizeApiController for this entity,
 * returning the result untouched. The controller holds no fields and imposes no call order between
 * actions. List, paging, single-record and update requests use POST with a JSON body, while single
 * and batch delete use GET with their identifiers taken from outside the body.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 检测项目分类管理接口
    /// </summary>
    [Route("api/BS/CheckProjectProjectCategory")]
    public class CheckProjectProjectCategoryController : AuthorizeApiController<T_BS_CHECK_PROJECT_PROJECT_CATEGORY>
    {
        #region CRUD

        #region 查询

        /// <summary>
        /// 查询所有检测项目分类列表
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测项目分类列表</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_PROJECT_CATEGORY>> Entities([FromBody] KeywordFilter filter)
        {
            // Route resolves to POST api/BS/CheckProjectProjectCategory/Entities; the filter from
            // the body reaches WitEntities exactly as bound.
            return base.WitEntities(filter: filter);
        }

        /// <summary>
        /// 查询所有检测项目分类列表(排序后)
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测项目分类列表</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_PROJECT_CATEGORY>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Differs from Entities only in calling WitOrderEntities, so whatever sort order the
            // list gets comes from that base method.
            return base.WitOrderEntities(filter: filter);
        }

        /// <summary>
        /// 分页查询所有检测项目分类列表
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回PageResult结果，包含检测项目分类分页列表</returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_PROJECT_CATEGORY> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Binds a KeywordPageFilter from the body, not the KeywordFilter used by the list
            // actions, and hands it to WitPaged.
            return base.WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 分页查询所有检测项目分类列表(排序后)
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测项目分类列表</returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_PROJECT_CATEGORY> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Same input as Paged, forwarded to WitOrderPaged; the return type is
            // PagedActionResult like Paged, not a plain JSON list.
            return base.WitOrderPaged(pageFilter: pageFilter);
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除指定ID的检测项目分类
        /// </summary>
        /// <param name="id">指定检测项目分类ID</param>
        /// <returns>返回Json结果，包含检测项目分类删除结果</returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // Because the action is HttpGet and id is a plain string without [FromBody], a caller
            // sends it outside the body, e.g. GET api/BS/CheckProjectProjectCategory/Delete?id=42
            // forwards "42" to WitRealDelete without any check here.
            return base.WitRealDelete(id);
        }

        #endregion

        #region 编辑

        /// <summary>
        /// 编辑指定检测项目分类信息
        /// </summary>
        /// <param name="entity">指定检测项目分类实体</param>
        /// <returns>返回Json结果，包含检测项目分类更新结果</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_PROJECT_PROJECT_CATEGORY entity)
        {
            // No validation or field setup happens in this action; the bound entity goes directly
            // to WitUpdate.
            return base.WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑检测项目分类信息
        /// </summary>
        /// <param name="entity">指定检测项目分类实体</param>
        /// <returns>返回Json结果，包含检测项目分类更新结果</returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_CHECK_PROJECT_PROJECT_CATEGORY> entity)
        {
            // Only the Data member of the BatchUpdateModel body is passed on; if the body binds to
            // null, entity?.Data yields null and that null is what WitBantchUpdate receives.
            return base.WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除指定的检测项目分类
        /// </summary>
        /// <param name="ids">指定检测项目分类ID集合</param>
        /// <returns>返回Json结果，包含检测项目分类删除结果</returns>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // The ids string is forwarded as received to WitRealBatchDelete; this action does not
            // split, trim or validate it.
            return base.WitRealBatchDelete(ids);
        }

        #endregion

        #region 获得指定信息

        /// <summary>
        /// 获得指定检测项目分类的信息
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含指定检测项目分类的信息</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_PROJECT_PROJECT_CATEGORY> Get([FromBody] KeywordFilter filter)
        {
            // Shares the KeywordFilter body of Entities, but WitEntity returns a single
            // T_BS_CHECK_PROJECT_PROJECT_CATEGORY rather than a collection.
            return base.WitEntity(filter: filter);
        }

        #endregion

        #endregion
    }
}

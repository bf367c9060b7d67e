/*
 * Exposes HTTP endpoints under api/BS/CheckProjectCategoryObject for
 * T_BS_CHECK_PROJECT_CATEGORY_OBJECT records. Each action binds its request data and forwards it
 * in a single call to an inherited method of AuthorizeApiController for that entity type,
 * returning that method's result as is. No state is kept here and no action depends on another
 * having run first. Reads and edits take a JSON body, while both delete actions are GET requests
 * that take their id or ids from outside the body. Filtering, paging, ordering and storage are not
 * done in this class but in the inherited methods it calls.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 检测项目分类检测对象管理接口
    /// </summary>
    [Route("api/BS/CheckProjectCategoryObject")]
    public class CheckProjectCategoryObjectController : AuthorizeApiController<T_BS_CHECK_PROJECT_CATEGORY_OBJECT>
    {
        #region CRUD

        #region 查询

        /// <summary>
        /// 查询所有检测项目分类检测对象列表
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测项目分类检测对象列表</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_CATEGORY_OBJECT>> Entities([FromBody] KeywordFilter filter)
        {
            // Serves POST api/BS/CheckProjectCategoryObject/Entities; the KeywordFilter is read
            // from the JSON body and handed unchanged to WitEntities.
            return base.WitEntities(filter: filter);
        }

        /// <summary>
        /// 查询所有检测项目分类检测对象列表(排序后)
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测项目分类检测对象列表</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_PROJECT_CATEGORY_OBJECT>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Takes the same body and filter type as Entities but forwards to WitOrderEntities, so
            // any ordering of the list is decided there, not in this action.
            return base.WitOrderEntities(filter: filter);
        }

        /// <summary>
        /// 分页查询所有检测项目分类检测对象列表
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回PageResult结果，包含检测项目分类检测对象分页列表</returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY_OBJECT> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Takes a KeywordPageFilter rather than a KeywordFilter from the body and passes it
            // straight to WitPaged, returning its PagedActionResult.
            return base.WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 分页查询所有检测项目分类检测对象列表(排序后)
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测项目分类检测对象列表</returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_PROJECT_CATEGORY_OBJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paged counterpart of OrderEntities: forwards the same KeywordPageFilter to
            // WitOrderPaged and returns a PagedActionResult, the same result type as Paged.
            return base.WitOrderPaged(pageFilter: pageFilter);
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除指定ID的检测项目分类检测对象
        /// </summary>
        /// <param name="id">指定检测项目分类检测对象ID</param>
        /// <returns>返回Json结果，包含检测项目分类检测对象删除结果</returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // This is a GET action and id has no [FromBody], so it is not read from the body; a
            // request such as GET api/BS/CheckProjectCategoryObject/Delete?id=abc passes "abc" to
            // WitRealDelete, and this action does not check id first.
            return base.WitRealDelete(id);
        }

        #endregion

        #region 编辑

        /// <summary>
        /// 编辑指定检测项目分类检测对象信息
        /// </summary>
        /// <param name="entity">指定检测项目分类检测对象实体</param>
        /// <returns>返回Json结果，包含检测项目分类检测对象更新结果</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_PROJECT_CATEGORY_OBJECT entity)
        {
            // The whole entity bound from the JSON body goes to WitUpdate unchanged; this action
            // neither validates it nor fills any field before forwarding.
            return base.WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑检测项目分类检测对象信息
        /// </summary>
        /// <param name="entity">指定检测项目分类检测对象实体</param>
        /// <returns>返回Json结果，包含检测项目分类检测对象更新结果</returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_CHECK_PROJECT_CATEGORY_OBJECT> entity)
        {
            // The body is a BatchUpdateModel wrapper and only its Data member is forwarded;
            // because of the null-conditional, a body that binds to null sends null to
            // WitBantchUpdate instead of throwing here.
            return base.WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除指定的检测项目分类检测对象
        /// </summary>
        /// <param name="ids">指定检测项目分类检测对象ID集合</param>
        /// <returns>返回Json结果，包含检测项目分类检测对象删除结果</returns>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // ids arrives as one string from outside the body and is passed raw to
            // WitRealBatchDelete; this action does no splitting or checking of it.
            return base.WitRealBatchDelete(ids);
        }

        #endregion

        #region 获得指定信息

        /// <summary>
        /// 获得指定检测项目分类检测对象的信息
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含指定检测项目分类检测对象的信息</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_PROJECT_CATEGORY_OBJECT> Get([FromBody] KeywordFilter filter)
        {
            // Uses the same KeywordFilter body as Entities but calls WitEntity, so the response
            // carries one T_BS_CHECK_PROJECT_CATEGORY_OBJECT instead of a list.
            return base.WitEntity(filter: filter);
        }

        #endregion

        #endregion
    }
}

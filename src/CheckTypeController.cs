/*
 * Exposes HTTP endpoints under api/BS/CheckType for T_BS_CHECK_TYPE records, inheriting from
 * AuthorizeTreeApiController rather than AuthorizeApiController. Each action binds the request and
 * makes one call to an inherited method, returning its result untouched. Besides the list, paging,
 * single-record, update and delete actions, TreeData returns TreeNode<T_BS_CHECK_TYPE> items built
 * by the tree base class. No state is held here and no action requires another to run first.
 * Deletes are GET requests with identifiers outside the body; everything else is POST with a JSON
 * body.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 检测类型管理接口
    /// </summary>
    [Route("api/BS/CheckType")]
    public class CheckTypeController : AuthorizeTreeApiController<T_BS_CHECK_TYPE>
    {
        #region CRUD

        #region 查询

        /// <summary>
        /// 查询所有检测类型列表
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测类型列表</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_TYPE>> Entities([FromBody] KeywordFilter filter)
        {
            // POST api/BS/CheckType/Entities returns the flat list from WitEntities; for a nested
            // result callers use TreeData instead.
            return base.WitEntities(filter: filter);
        }

        /// <summary>
        /// 查询所有检测类型列表(排序后)
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测类型列表</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_TYPE>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same KeywordFilter body as Entities, forwarded to WitOrderEntities, which decides
            // the list order.
            return base.WitOrderEntities(filter: filter);
        }

        /// <summary>
        /// 分页查询所有检测类型列表
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回PageResult结果，包含检测类型分页列表</returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_TYPE> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Forwards the KeywordPageFilter body to WitPaged and returns its PagedActionResult.
            return base.WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 分页查询所有检测类型列表(排序后)
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测类型列表</returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_TYPE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Ordered variant of Paged: WitOrderPaged receives the same KeywordPageFilter and a
            // PagedActionResult is returned.
            return base.WitOrderPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 删除指定ID的检测类型
        /// </summary>
        /// <param name="id">指定检测类型ID</param>
        /// <returns>返回Json结果，包含检测类型删除结果</returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // id is bound from outside the body because the action is HttpGet with no [FromBody];
            // GET api/BS/CheckType/Delete?id=5 passes "5" to WitRealDelete, with no check in this
            // action.
            return base.WitRealDelete(id);
        }

        #endregion

        #region 编辑

        /// <summary>
        /// 编辑指定检测类型信息
        /// </summary>
        /// <param name="entity">指定检测类型实体</param>
        /// <returns>返回Json结果，包含检测类型更新结果</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_TYPE entity)
        {
            // The bound T_BS_CHECK_TYPE is sent to WitUpdate as received, with no checks or field
            // changes here.
            return base.WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑检测类型信息
        /// </summary>
        /// <param name="entity">指定检测类型实体</param>
        /// <returns>返回Json结果，包含检测类型更新结果</returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_CHECK_TYPE> entity)
        {
            // Only the Data member of the BatchUpdateModel is forwarded; if the body binds to
            // null, null reaches WitBantchUpdate.
            return base.WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除指定的检测类型
        /// </summary>
        /// <param name="ids">指定检测类型ID集合</param>
        /// <returns>返回Json结果，包含检测类型删除结果</returns>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // ids is one raw string handed to WitRealBatchDelete without splitting or validation
            // in this action.
            return base.WitRealBatchDelete(ids);
        }

        #endregion

        #region 获得指定信息

        /// <summary>
        /// 获得指定检测类型的信息
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含指定检测类型的信息</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_TYPE> Get([FromBody] KeywordFilter filter)
        {
            // Uses the KeywordFilter body like Entities, but WitEntity returns a single
            // T_BS_CHECK_TYPE.
            return base.WitEntity(filter: filter);
        }

        /// <summary>
        /// 查询指定检测类型下的子级和父级列表
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含指定检测类型下的子级和父级列表</returns>
        [HttpPost]
        [Route("TreeData")]
        public JsonActionResult<IEnumerable<TreeNode<T_BS_CHECK_TYPE>>> TreeData([FromBody] KeywordFilter filter)
        {
            // POST api/BS/CheckType/TreeData returns TreeNode<T_BS_CHECK_TYPE> items from
            // WitTreeOrderEntities instead of flat entities; the call resolves through
            // AuthorizeTreeApiController, the base this controller derives from.
            return base.WitTreeOrderEntities(filter: filter);
        }

        #endregion

        #endregion
    }
}

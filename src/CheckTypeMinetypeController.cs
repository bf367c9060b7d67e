/*
 * Provides HTTP endpoints under api/BS/CheckTypeMinetype for T_BS_CHECK_TYPE_MINETYPE records by
 * delegating to AuthorizeApiController for that type. Every action binds its input, passes it in a
 * single call to an inherited method and returns that method's result unchanged. Nothing is stored
 * in the controller, and the actions carry no ordering requirement between them. POST actions take
 * a JSON body for queries and edits, while single and batch deletes are GET actions whose
 * identifiers come from outside the body.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 检测类型对应矿物类型管理接口
    /// </summary>
    [Route("api/BS/CheckTypeMinetype")]
    public class CheckTypeMinetypeController : AuthorizeApiController<T_BS_CHECK_TYPE_MINETYPE>
    {
        #region CRUD

        #region 查询

        /// <summary>
        /// 查询所有检测类型对应矿物类型列表
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测类型对应矿物类型列表</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_TYPE_MINETYPE>> Entities([FromBody] KeywordFilter filter)
        {
            // Maps to POST api/BS/CheckTypeMinetype/Entities; the bound KeywordFilter goes
            // unchanged to WitEntities.
            return base.WitEntities(filter: filter);
        }

        /// <summary>
        /// 查询所有检测类型对应矿物类型列表(排序后)
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测类型对应矿物类型列表</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_TYPE_MINETYPE>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same input as Entities, sent to WitOrderEntities, so the ordering of the result is
            // set by that base method.
            return base.WitOrderEntities(filter: filter);
        }

        /// <summary>
        /// 分页查询所有检测类型对应矿物类型列表
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回PageResult结果，包含检测类型对应矿物类型分页列表</returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_TYPE_MINETYPE> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // Hands the KeywordPageFilter body to WitPaged and returns the resulting
            // PagedActionResult directly.
            return base.WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 分页查询所有检测类型对应矿物类型列表(排序后)
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测类型对应矿物类型列表</returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_TYPE_MINETYPE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Counterpart of Paged that calls WitOrderPaged with the same filter; both actions
            // return PagedActionResult.
            return base.WitOrderPaged(pageFilter: pageFilter);
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除指定ID的检测类型对应矿物类型
        /// </summary>
        /// <param name="id">指定检测类型对应矿物类型ID</param>
        /// <returns>返回Json结果，包含检测类型对应矿物类型删除结果</returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // As an HttpGet action whose id lacks [FromBody], id is read from outside the body;
            // GET api/BS/CheckTypeMinetype/Delete?id=x1 forwards "x1" to WitRealDelete unchecked.
            return base.WitRealDelete(id);
        }

        #endregion

        #region 编辑

        /// <summary>
        /// 编辑指定检测类型对应矿物类型信息
        /// </summary>
        /// <param name="entity">指定检测类型对应矿物类型实体</param>
        /// <returns>返回Json结果，包含检测类型对应矿物类型更新结果</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_TYPE_MINETYPE entity)
        {
            // The entity bound from the body is passed straight to WitUpdate; no validation or
            // defaulting happens here.
            return base.WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑检测类型对应矿物类型信息
        /// </summary>
        /// <param name="entity">指定检测类型对应矿物类型实体</param>
        /// <returns>返回Json结果，包含检测类型对应矿物类型更新结果</returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_CHECK_TYPE_MINETYPE> entity)
        {
            // Only Data from the BatchUpdateModel body is forwarded; when the body binds to null,
            // the null-conditional passes null to WitBantchUpdate instead of throwing.
            return base.WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除指定的检测类型对应矿物类型
        /// </summary>
        /// <param name="ids">指定检测类型对应矿物类型ID集合</param>
        /// <returns>返回Json结果，包含检测类型对应矿物类型删除结果</returns>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // The raw ids string is forwarded to WitRealBatchDelete; this action neither splits
            // nor validates it.
            return base.WitRealBatchDelete(ids);
        }

        #endregion

        #region 获得指定信息

        /// <summary>
        /// 获得指定检测类型对应矿物类型的信息
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含指定检测类型对应矿物类型的信息</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_TYPE_MINETYPE> Get([FromBody] KeywordFilter filter)
        {
            // Same KeywordFilter body as Entities, but WitEntity returns one
            // T_BS_CHECK_TYPE_MINETYPE rather than a list.
            return base.WitEntity(filter: filter);
        }

        #endregion

        #endregion
    }
}

/*
 * Routes requests under api/BS/CheckQuestion to inherited AuthorizeApiController methods for
 * T_BS_CHECK_QUESTION records. Each action binds its input, calls one base method with it and
 * returns that result as is, so behaviour such as filtering, paging, ordering and saving is not
 * implemented here. The class keeps no state, and its actions can be called in any order. Reads
 * and edits are POST requests with a JSON body; deletes are GET requests whose id or ids are not
 * read from the body.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 检测问题管理接口
    /// </summary>
    [Route("api/BS/CheckQuestion")]
    public class CheckQuestionController : AuthorizeApiController<T_BS_CHECK_QUESTION>
    {
        #region CRUD

        #region 查询

        /// <summary>
        /// 查询所有检测问题列表
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测问题列表</returns>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_QUESTION>> Entities([FromBody] KeywordFilter filter)
        {
            // Full path is POST api/BS/CheckQuestion/Entities; the KeywordFilter body is passed
            // unchanged to WitEntities.
            return base.WitEntities(filter: filter);
        }

        /// <summary>
        /// 查询所有检测问题列表(排序后)
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测问题列表</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_CHECK_QUESTION>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Same input as Entities, but the call goes to WitOrderEntities, which decides any
            // ordering of the returned list.
            return base.WitOrderEntities(filter: filter);
        }

        /// <summary>
        /// 分页查询所有检测问题列表
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回PageResult结果，包含检测问题分页列表</returns>
        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_CHECK_QUESTION> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // A KeywordPageFilter from the body is forwarded to WitPaged and its PagedActionResult
            // is returned without change.
            return base.WitPaged(pageFilter: pageFilter);
        }

        /// <summary>
        /// 分页查询所有检测问题列表(排序后)
        /// </summary>
        /// <param name="pageFilter">查询过滤条件</param>
        /// <returns>返回Json结果，包含检测问题列表</returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_QUESTION> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Mirrors Paged with WitOrderPaged in place of WitPaged; both return
            // PagedActionResult.
            return base.WitOrderPaged(pageFilter: pageFilter);
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除指定ID的检测问题
        /// </summary>
        /// <param name="id">指定检测问题ID</param>
        /// <returns>返回Json结果，包含检测问题删除结果</returns>
        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // GET action with id taken from outside the body, as in GET
            // api/BS/CheckQuestion/Delete?id=7, which passes "7" to WitRealDelete; nothing here
            // checks id first.
            return base.WitRealDelete(id);
        }

        #endregion

        #region 编辑

        /// <summary>
        /// 编辑指定检测问题信息
        /// </summary>
        /// <param name="entity">指定检测问题实体</param>
        /// <returns>返回Json结果，包含检测问题更新结果</returns>
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_QUESTION entity)
        {
            // Forwards the bound T_BS_CHECK_QUESTION to WitUpdate with no validation or changes in
            // this action.
            return base.WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑检测问题信息
        /// </summary>
        /// <param name="entity">指定检测问题实体</param>
        /// <returns>返回Json结果，包含检测问题更新结果</returns>
        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_CHECK_QUESTION> entity)
        {
            // Unwraps the BatchUpdateModel and forwards only Data; a null body gives null through
            // the null-conditional rather than an exception in this method.
            return base.WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除指定的检测问题
        /// </summary>
        /// <param name="ids">指定检测问题ID集合</param>
        /// <returns>返回Json结果，包含检测问题删除结果</returns>
        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // The single ids string goes raw to WitRealBatchDelete; any parsing of it is not done
            // in this action.
            return base.WitRealBatchDelete(ids);
        }

        #endregion

        #region 获得指定信息

        /// <summary>
        /// 获得指定检测问题的信息
        /// </summary>
        /// <param name="filter">查询过滤条件</param>
        /// <returns>返回Json结果，包含指定检测问题的信息</returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_QUESTION> Get([FromBody] KeywordFilter filter)
        {
            // Same KeywordFilter input as Entities, but WitEntity yields one T_BS_CHECK_QUESTION
            // instead of a list.
            return base.WitEntity(filter: filter);
        }

        #endregion

        #endregion
    }
}

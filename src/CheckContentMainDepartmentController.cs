/*
 * Handles T_BS_CHECK_CONTENT_MAIN_DEPARTMENT records through routes under
 * api/BS/CheckContentMainDepartment, with each action's segment appended, as in
 * api/BS/CheckContentMainDepartment/BatchDelete. The controller has no fields. Each action
 * forwards its bound request value in a single call to an inherited helper whose name starts with
 * Wit, and returns that helper's result as it is.
 */
using System.Collections.Generic;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api;

/// <summary>
/// 检查内容主表科室对应API
/// </summary>
[Route("api/BS/CheckContentMainDepartment")]
public class CheckContentMainDepartmentController : AuthorizeApiController<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT>
{
    #region Entities（本表检索）

    /// <summary>
    /// 获取实体列表
    /// </summary>
    [Route("Entities")]
    [HttpPost]
    public JsonActionResult<IEnumerable<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT>> Entities([FromBody] KeywordFilter filter)
    {
        // The null first argument leaves the body's KeywordFilter as the only input forwarded to
        // WitEntities.
        return WitEntities(null, filter);
    }

    #endregion

    #region OrderEntities（本表检索（排序））

    /// <summary>
    /// 获取排序实体列表
    /// </summary>
    [Route("OrderEntities")]
    [HttpPost]
    public JsonActionResult<IEnumerable<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT>> OrderEntities([FromBody] KeywordFilter filter)
    {
        // Takes the same input as Entities and differs only in calling WitOrderEntities.
        return WitOrderEntities(null, filter);
    }

    #endregion

    #region Paged（本表检索（分页））

    /// <summary>
    /// 获取分页信息
    /// </summary>
    [Route("Paged")]
    [HttpPost]
    public PagedActionResult<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT> Paged([FromBody] KeywordPageFilter pageFilter)
    {
        // WitPaged receives the KeywordPageFilter from the request body unchanged.
        return WitPaged(null, pageFilter);
    }

    #endregion

    #region OrderPaged（本表检索（分页，排序））

    /// <summary>
    /// 获取分页信息(排序)
    /// </summary>
    [Route("OrderPaged")]
    [HttpPost]
    public PagedActionResult<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
    {
        // Matches Paged except that it delegates to WitOrderPaged.
        return WitOrderPaged(null, pageFilter);
    }

    #endregion

    #region Delete（删除单条数据）

    /// <summary>
    /// 删除实体
    /// </summary>
    [Route("Delete")]
    [HttpGet]
    public JsonActionResult<bool> Delete(string id)
    {
        // The GET id comes from the query or route as a raw string, and this method does not check
        // it.
        return WitRealDelete(id);
    }

    #endregion

    #region Update（保存本表）

    /// <summary>
    /// 保存实体
    /// </summary>
    [Route("Update")]
    [HttpPost]
    public JsonActionResult<bool> Update([FromBody] T_BS_CHECK_CONTENT_MAIN_DEPARTMENT entity)
    {
        // Passes the whole entity bound from the JSON body to WitUpdate.
        return WitUpdate(entity);
    }

    #endregion

    #region BantchUpdate（批量保存本表）

    /// <summary>
    /// 批量保存实体
    /// </summary>
    [Route("BatchUpdate")]
    [HttpPost]
    public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT> entity)
    {
        // Because of the ?. operator, a null body becomes a null argument to WitBantchUpdate
        // rather than an exception in this action.
        return WitBantchUpdate(entity?.Data);
    }

    #endregion

    #region BantchDelete（批量删除数据）

    /// <summary>
    /// 批量删除实体
    /// </summary>
    [Route("BatchDelete")]
    [HttpGet]
    public JsonActionResult<bool> BatchDelete(string ids)
    {
        // The raw ids string is passed to WitRealBatchDelete as one value, without any splitting
        // here.
        return WitRealBatchDelete(ids);
    }

    #endregion

    #region Get（本表检索（获取实体））

    /// <summary>
    /// 获取实体
    /// </summary>
    [Route("Get")]
    [HttpPost]
    public JsonActionResult<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT> Get([FromBody] KeywordFilter filter)
    {
        // Uses the same filter as Entities, but returns a single entity from WitEntity.
        return WitEntity(null, filter);
    }

    #endregion
}

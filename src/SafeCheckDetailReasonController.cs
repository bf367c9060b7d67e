/*
 * Publishes endpoints for T_BS_SAFE_CHECK_DETAIL_REASON records, where each action is one call to
 * an inherited AuthorizeApiController helper with its bound argument. Reads accept a keyword
 * filter or a paging filter in a POST body. Updates accept an entity or a batch wrapper, and
 * deletes accept keys in a GET URL.
 */
using System.Collections.Generic;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api;

/// <summary>
/// With this prefix, the Get action resolves to api/BS/SafeCheckDetailReason/Get.
/// </summary>
[Route("api/BS/SafeCheckDetailReason")]
public class SafeCheckDetailReasonController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_REASON>
{
    [HttpPost]
    [Route("Entities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_REASON>> Entities([FromBody] KeywordFilter filter)
    {
        return WitEntities(null, filter);
    }

    [HttpPost]
    [Route("OrderEntities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_REASON>> OrderEntities([FromBody] KeywordFilter filter)
    {
        return WitOrderEntities(null, filter);
    }

    [HttpPost]
    [Route("Paged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_REASON> Paged([FromBody] KeywordPageFilter pageFilter)
    {
        // KeywordPageFilter carries the paging input, and WitPaged builds the PagedActionResult
        // from it, passing null as its first argument.
        return WitPaged(null, pageFilter);
    }

    [HttpPost]
    [Route("OrderPaged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_REASON> OrderPaged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitOrderPaged(null, pageFilter);
    }

    [HttpGet]
    [Route("Delete")]
    public JsonActionResult<bool> Delete(string id)
    {
        // Bound from the query string because the action is GET, as in Delete?id=..., with nothing
        // read from the body.
        return WitRealDelete(id);
    }

    [HttpPost]
    [Route("Update")]
    public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL_REASON entity)
    {
        return WitUpdate(entity);
    }

    [HttpPost]
    [Route("BatchUpdate")]
    public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL_REASON> entity)
    {
        // If the request has no body, entity?.Data evaluates to null and that null is what reaches
        // WitBantchUpdate.
        return WitBantchUpdate(entity?.Data);
    }

    [HttpGet]
    [Route("BatchDelete")]
    public JsonActionResult<bool> BatchDelete(string ids)
    {
        return WitRealBatchDelete(ids);
    }

    [HttpPost]
    [Route("Get")]
    public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_REASON> Get([FromBody] KeywordFilter filter)
    {
        // Returns a single record picked by the body filter, using the same null first argument as
        // the list actions.
        return WitEntity(null, filter);
    }
}

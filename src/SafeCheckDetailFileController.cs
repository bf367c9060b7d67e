/*
 * Maps nine HTTP actions for T_BS_SAFE_CHECK_DETAIL_FILE rows onto helpers inherited from
 * AuthorizeApiController, and each method is a one-line pass-through of its bound argument. Reads
 * and paged reads are POSTs that carry a filter in the JSON body. Deletes are GETs that carry
 * their keys in the URL.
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
/// Combined with each action route, Paged for example is served at
/// api/BS/SafeCheckDetailFile/Paged.
/// </summary>
[Route("api/BS/SafeCheckDetailFile")]
public class SafeCheckDetailFileController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_FILE>
{
    [HttpPost]
    [Route("Entities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_FILE>> Entities([FromBody] KeywordFilter filter)
    {
        return WitEntities(null, filter);
    }

    [HttpPost]
    [Route("OrderEntities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_FILE>> OrderEntities([FromBody] KeywordFilter filter)
    {
        return WitOrderEntities(null, filter);
    }

    [HttpPost]
    [Route("Paged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_FILE> Paged([FromBody] KeywordPageFilter pageFilter)
    {
        // Returns a PagedActionResult rather than a JsonActionResult, so the shape of the page
        // comes from the base helper.
        return WitPaged(null, pageFilter);
    }

    [HttpPost]
    [Route("OrderPaged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_FILE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitOrderPaged(null, pageFilter);
    }

    [HttpGet]
    [Route("Delete")]
    public JsonActionResult<bool> Delete(string id)
    {
        return WitRealDelete(id);
    }

    [HttpPost]
    [Route("Update")]
    public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL_FILE entity)
    {
        return WitUpdate(entity);
    }

    [HttpPost]
    [Route("BatchUpdate")]
    public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL_FILE> entity)
    {
        // When the body is missing, entity?.Data passes null along, which leaves that case to
        // WitBantchUpdate.
        return WitBantchUpdate(entity?.Data);
    }

    [HttpGet]
    [Route("BatchDelete")]
    public JsonActionResult<bool> BatchDelete(string ids)
    {
        // ids is a single URL string, and the way it is split into separate keys is decided by
        // WitRealBatchDelete.
        return WitRealBatchDelete(ids);
    }

    [HttpPost]
    [Route("Get")]
    public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_FILE> Get([FromBody] KeywordFilter filter)
    {
        return WitEntity(null, filter);
    }
}

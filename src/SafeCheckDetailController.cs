/*
 * Exposes web endpoints for T_BS_SAFE_CHECK_DETAIL records. Each action takes its bound input,
 * hands it to a Wit helper inherited from AuthorizeApiController, and returns that helper's result
 * unchanged. The controller keeps no state of its own, so filtering, ordering, paging and
 * persistence are all handled by the base class.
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
/// Action routes are appended to this prefix, so Entities is served at
/// api/BS/SafeCheckDetail/Entities.
/// </summary>
[Route("api/BS/SafeCheckDetail")]
public class SafeCheckDetailController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL>
{
    [HttpPost]
    [Route("Entities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL>> Entities([FromBody] KeywordFilter filter)
    {
        // The first argument is null here and in every other query action, so only the filter read
        // from the JSON body varies.
        return WitEntities(null, filter);
    }

    [HttpPost]
    [Route("OrderEntities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL>> OrderEntities([FromBody] KeywordFilter filter)
    {
        return WitOrderEntities(null, filter);
    }

    [HttpPost]
    [Route("Paged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL> Paged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitPaged(null, pageFilter);
    }

    [HttpPost]
    [Route("OrderPaged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL> OrderPaged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitOrderPaged(null, pageFilter);
    }

    [HttpGet]
    [Route("Delete")]
    public JsonActionResult<bool> Delete(string id)
    {
        // This is a GET action, so id comes from the request URL, as in Delete?id=..., rather than
        // from a body.
        return WitRealDelete(id);
    }

    [HttpPost]
    [Route("Update")]
    public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL entity)
    {
        return WitUpdate(entity);
    }

    [HttpPost]
    [Route("BatchUpdate")]
    public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL> entity)
    {
        // The null-conditional access passes null on to the helper when no body is bound, instead
        // of throwing here.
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
    public JsonActionResult<T_BS_SAFE_CHECK_DETAIL> Get([FromBody] KeywordFilter filter)
    {
        return WitEntity(null, filter);
    }
}

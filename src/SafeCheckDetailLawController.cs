/*
 * Serves query, update and delete endpoints for T_BS_SAFE_CHECK_DETAIL_LAW records by forwarding
 * each request to an inherited AuthorizeApiController helper. List, ordered list, paged, ordered
 * paged and single-record reads all take a keyword filter from the JSON body. Update actions take
 * the entity itself, and delete actions take keys from the URL.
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
/// Every action path hangs under this prefix, for example api/BS/SafeCheckDetailLaw/OrderPaged.
/// </summary>
[Route("api/BS/SafeCheckDetailLaw")]
public class SafeCheckDetailLawController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_LAW>
{
    [HttpPost]
    [Route("Entities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_LAW>> Entities([FromBody] KeywordFilter filter)
    {
        return WitEntities(null, filter);
    }

    [HttpPost]
    [Route("OrderEntities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_LAW>> OrderEntities([FromBody] KeywordFilter filter)
    {
        // Differs from Entities only in calling WitOrderEntities, so any ordering is applied by
        // that helper and not here.
        return WitOrderEntities(null, filter);
    }

    [HttpPost]
    [Route("Paged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_LAW> Paged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitPaged(null, pageFilter);
    }

    [HttpPost]
    [Route("OrderPaged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_LAW> OrderPaged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitOrderPaged(null, pageFilter);
    }

    [HttpGet]
    [Route("Delete")]
    public JsonActionResult<bool> Delete(string id)
    {
        // Because this is an HttpGet action, the id is read from the query string, e.g.
        // Delete?id=..., and not from a body.
        return WitRealDelete(id);
    }

    [HttpPost]
    [Route("Update")]
    public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL_LAW entity)
    {
        return WitUpdate(entity);
    }

    [HttpPost]
    [Route("BatchUpdate")]
    public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL_LAW> entity)
    {
        // Only the Data member of the wrapper reaches the helper, and a missing body yields null
        // rather than an exception here.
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
    public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_LAW> Get([FromBody] KeywordFilter filter)
    {
        // Returns one record, selected through the same KeywordFilter shape that the list actions
        // accept.
        return WitEntity(null, filter);
    }
}

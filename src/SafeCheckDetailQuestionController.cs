/*
 * Routes HTTP requests for T_BS_SAFE_CHECK_DETAIL_QUESTION rows to Wit helpers inherited from
 * AuthorizeApiController, and returns their results as they are. The class adds no fields, checks
 * or mapping, so every rule about filtering, paging, ordering or saving lives in the base
 * controller. Query actions bind a filter from the JSON body, while deletes bind their keys from
 * the URL.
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
/// The class prefix joins each action route, so BatchDelete is served at
/// api/BS/SafeCheckDetailQuestion/BatchDelete.
/// </summary>
[Route("api/BS/SafeCheckDetailQuestion")]
public class SafeCheckDetailQuestionController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_QUESTION>
{
    [HttpPost]
    [Route("Entities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_QUESTION>> Entities([FromBody] KeywordFilter filter)
    {
        return WitEntities(null, filter);
    }

    [HttpPost]
    [Route("OrderEntities")]
    public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_QUESTION>> OrderEntities([FromBody] KeywordFilter filter)
    {
        // Same input as Entities, but it goes through WitOrderEntities, and that helper decides
        // the order of results.
        return WitOrderEntities(null, filter);
    }

    [HttpPost]
    [Route("Paged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_QUESTION> Paged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitPaged(null, pageFilter);
    }

    [HttpPost]
    [Route("OrderPaged")]
    public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_QUESTION> OrderPaged([FromBody] KeywordPageFilter pageFilter)
    {
        return WitOrderPaged(null, pageFilter);
    }

    [HttpGet]
    [Route("Delete")]
    public JsonActionResult<bool> Delete(string id)
    {
        // id is bound from the request URL because the action answers GET, so a call looks like
        // Delete?id=....
        return WitRealDelete(id);
    }

    [HttpPost]
    [Route("Update")]
    public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL_QUESTION entity)
    {
        // The whole entity is read from the JSON body and passed through without any checks in
        // this controller.
        return WitUpdate(entity);
    }

    [HttpPost]
    [Route("BatchUpdate")]
    public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL_QUESTION> entity)
    {
        return WitBantchUpdate(entity?.Data);
    }

    [HttpGet]
    [Route("BatchDelete")]
    public JsonActionResult<bool> BatchDelete(string ids)
    {
        // Takes the keys as one string from the URL, and WitRealBatchDelete decides how that
        // string is parsed.
        return WitRealBatchDelete(ids);
    }

    [HttpPost]
    [Route("Get")]
    public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_QUESTION> Get([FromBody] KeywordFilter filter)
    {
        return WitEntity(null, filter);
    }
}

/*
 * Publishes endpoints for T_BS_SAFE_CHECK_RISK_AREA at api/BS/SafeCheckRiskArea plus each action's
 * own route segment. Every method is a thin pass-through to an inherited Wit helper. The paired
 * plain and Order variants of the list and paged reads differ only in which helper they call. The
 * controller keeps no fields, so nothing is shared between requests here.
 */
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 大排查风险区域表
    /// </summary>
    [Route("api/BS/SafeCheckRiskArea")]
    public class SafeCheckRiskAreaController : AuthorizeApiController<T_BS_SAFE_CHECK_RISK_AREA>
    {
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_RISK_AREA>> Entities([FromBody] KeywordFilter filter)
        {
            return WitEntities(null, filter);
        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_RISK_AREA>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_RISK_AREA> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // The KeywordPageFilter body carries the paging input, and the result is wrapped in
            // PagedActionResult.
            return WitPaged(null, pageFilter);
        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_RISK_AREA> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitOrderPaged(null, pageFilter);
        }

        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // This delete takes a single id from the query string of a GET request. A missing id
            // is passed on as null.
            return WitRealDelete(id);
        }

        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_RISK_AREA entity)
        {
            return WitUpdate(entity);
        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_RISK_AREA> entity)
        {
            // The body must be a BatchUpdateModel whose Data holds the rows. A null body gives
            // WitBantchUpdate a null argument.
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
        public JsonActionResult<T_BS_SAFE_CHECK_RISK_AREA> Get([FromBody] KeywordFilter filter)
        {
            // This is the last action in the class. It reuses KeywordFilter and a null first
            // argument like Entities, but returns one entity.
            return WitEntity(null, filter);
        }

    }
}

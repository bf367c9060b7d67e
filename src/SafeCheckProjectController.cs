/*
 * Routes api/BS/SafeCheckProject requests for T_BS_SAFE_CHECK_PROJECT to the generic base
 * controller. Each action passes its bound input to an inherited helper and returns that helper's
 * result unchanged. Reading, paging, updating and deleting therefore follow whatever rules the
 * base class applies.
 */
using System.Collections.Generic;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.Utility;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    [Route("api/BS/SafeCheckProject")]
    public class SafeCheckProjectController : AuthorizeApiController<T_BS_SAFE_CHECK_PROJECT>
    {

        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_PROJECT>> Entities([FromBody] KeywordFilter filter)
        {

            // Lists records matching the posted KeywordFilter; null is given as the helper's first
            // argument in each query action.
            return WitEntities(null, filter);

        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_PROJECT>> OrderEntities([FromBody] KeywordFilter filter)
        {

            return WitOrderEntities(null, filter);

        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_PROJECT> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            return WitPaged(null, pageFilter);

        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_PROJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {

            // Same input type as Paged, but served through the separate WitOrderPaged helper.
            return WitOrderPaged(null, pageFilter);

        }

        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {

            // GET-bound id; this action adds no validation before the delete helper runs.
            return WitRealDelete(id);

        }

        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_PROJECT entity)
        {

            // Forwards one posted T_BS_SAFE_CHECK_PROJECT to WitUpdate and reports its bool
            // result.
            return WitUpdate(entity);

        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_SAFE_CHECK_PROJECT> entity)
        {

            // Passes only the Data member of the batch model, or null when the body is absent.
            return WitBantchUpdate(entity?.Data);

        }

        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {

            // Takes ids as one query-string value, for example BatchDelete?ids=..., leaving any
            // parsing to the helper.
            return WitRealBatchDelete(ids);

        }


        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_SAFE_CHECK_PROJECT> Get([FromBody] KeywordFilter filter)
        {

            return WitEntity(null, filter);

        }


    }
}

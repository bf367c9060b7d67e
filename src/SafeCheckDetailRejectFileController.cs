/*
 * Serves HTTP endpoints for T_BS_SAFE_CHECK_DETAIL_REJECT_FILE records under
 * api/BS/SafeCheckDetailRejectFile. Every action is a one-line pass-through. The model binder
 * fills the parameter from the JSON body or the query string, and the matching inherited helper of
 * the generic base controller produces the result. How bad or empty input is handled is decided in
 * that base class.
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
    [Route("api/BS/SafeCheckDetailRejectFile")]
    public class SafeCheckDetailRejectFileController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE>
    {

        /// <summary>
        /// Reads use POST with [FromBody], so the KeywordFilter arrives as JSON in the request body
        /// rather than in the query string.
        /// </summary>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE>> Entities([FromBody] KeywordFilter filter)
        {

            return WitEntities(null, filter);

        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE>> OrderEntities([FromBody] KeywordFilter filter)
        {

            // Unlike Entities, this calls the separate WitOrderEntities helper; any difference in
            // the returned order is decided there.
            return WitOrderEntities(null, filter);

        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            return WitPaged(null, pageFilter);

        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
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
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL_REJECT_FILE entity)
        {

            return WitUpdate(entity);

        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE> entity)
        {

            // Only the Data member of the posted BatchUpdateModel reaches the helper, and a null
            // model yields null rather than an exception at this point.
            return WitBantchUpdate(entity?.Data);

        }

        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {

            // ids is a single query-string value; how it is split into separate identifiers is
            // left to WitRealBatchDelete.
            return WitRealBatchDelete(ids);

        }


        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_REJECT_FILE> Get([FromBody] KeywordFilter filter)
        {

            // Returns one entity instead of a list, using the same JSON filter body and null first
            // argument as Entities.
            return WitEntity(null, filter);

        }


    }
}

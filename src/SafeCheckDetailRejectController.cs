/*
 * Exposes HTTP endpoints for T_BS_SAFE_CHECK_DETAIL_REJECT records. Each action does no work of
 * its own: it forwards its bound argument to a helper inherited from
 * AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_REJECT> and returns that helper's result
 * unchanged. Response shape and failure handling therefore come from the base class.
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
    /// <summary>
    /// Action routes are appended to this prefix, so the list action resolves to POST
    /// api/BS/SafeCheckDetailReject/Entities.
    /// </summary>
    [Route("api/BS/SafeCheckDetailReject")]
    public class SafeCheckDetailRejectController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_REJECT>
    {

        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_REJECT>> Entities([FromBody] KeywordFilter filter)
        {

            // Every query action in this class passes null as the first argument; the filter read
            // from the JSON body carries the criteria.
            return WitEntities(null, filter);

        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_REJECT>> OrderEntities([FromBody] KeywordFilter filter)
        {

            return WitOrderEntities(null, filter);

        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_REJECT> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            // Paged actions take a KeywordPageFilter instead of a KeywordFilter and return a
            // PagedActionResult rather than a JSON list.
            return WitPaged(null, pageFilter);

        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_REJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {

            return WitOrderPaged(null, pageFilter);

        }

        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {

            // Declared as GET, so id is bound from the query string, for example Delete?id=5.
            return WitRealDelete(id);

        }

        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL_REJECT entity)
        {

            return WitUpdate(entity);

        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL_REJECT> entity)
        {

            // The null-conditional means a missing body or a null model hands null to the helper
            // instead of throwing a NullReferenceException here.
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
        public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_REJECT> Get([FromBody] KeywordFilter filter)
        {

            return WitEntity(null, filter);

        }


    }
}

/*
 * Provides HTTP endpoints for T_BS_SAFE_CHECK_DETAIL_USER records. Controller state, typing and
 * result building all live in the generic base controller. Each action here only binds its
 * argument and forwards it, unchanged, to the matching inherited helper.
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
    /// Combined with each action's Route, this gives paths such as api/BS/SafeCheckDetailUser/Paged
    /// and api/BS/SafeCheckDetailUser/Get.
    /// </summary>
    [Route("api/BS/SafeCheckDetailUser")]
    public class SafeCheckDetailUserController : AuthorizeApiController<T_BS_SAFE_CHECK_DETAIL_USER>
    {

        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_USER>> Entities([FromBody] KeywordFilter filter)
        {

            return WitEntities(null, filter);

        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_DETAIL_USER>> OrderEntities([FromBody] KeywordFilter filter)
        {

            return WitOrderEntities(null, filter);

        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_USER> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            // Page number and size travel inside KeywordPageFilter; this action does not check or
            // clamp them before forwarding.
            return WitPaged(null, pageFilter);

        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_DETAIL_USER> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {

            return WitOrderPaged(null, pageFilter);

        }

        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {

            // A single id arrives by GET query string and is passed straight to WitRealDelete,
            // with no check for null or empty here.
            return WitRealDelete(id);

        }

        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_DETAIL_USER entity)
        {

            return WitUpdate(entity);

        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_SAFE_CHECK_DETAIL_USER> entity)
        {

            // A request body without a usable model becomes a null argument to WitBantchUpdate,
            // because of the null-conditional access to Data.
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
        public JsonActionResult<T_BS_SAFE_CHECK_DETAIL_USER> Get([FromBody] KeywordFilter filter)
        {

            // The single-record counterpart of Entities, taking the same filter type and returning
            // one T_BS_SAFE_CHECK_DETAIL_USER.
            return WitEntity(null, filter);

        }


    }
}

/*
 * Maps api/BS/SafeCheckFile endpoints onto the inherited CRUD helpers of
 * AuthorizeApiController<T_BS_SAFE_CHECK_FILE>. Query actions read a filter from the JSON body.
 * Delete actions read identifiers from the query string. Update actions take entities from the
 * body.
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
    [Route("api/BS/SafeCheckFile")]
    public class SafeCheckFileController : AuthorizeApiController<T_BS_SAFE_CHECK_FILE>
    {

        /// <summary>
        /// Both list actions post a KeywordFilter and differ only in which base helper they call.
        /// </summary>
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_FILE>> Entities([FromBody] KeywordFilter filter)
        {

            return WitEntities(null, filter);

        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_FILE>> OrderEntities([FromBody] KeywordFilter filter)
        {

            return WitOrderEntities(null, filter);

        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_FILE> Paged([FromBody] KeywordPageFilter pageFilter)
        {

            // The null first argument and the KeywordPageFilter are forwarded as received; the
            // page contents and totals come from WitPaged.
            return WitPaged(null, pageFilter);

        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_FILE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {

            return WitOrderPaged(null, pageFilter);

        }

        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {

            // HttpGet binds id from the query string; the removal itself is carried out by
            // WitRealDelete.
            return WitRealDelete(id);

        }

        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_FILE entity)
        {

            // The whole posted entity is forwarded, so which of its fields are written is decided
            // by WitUpdate.
            return WitUpdate(entity);

        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] NORNEZA.BaseData.Domain.ApiModel.PF.BatchUpdateModel<T_BS_SAFE_CHECK_FILE> entity)
        {

            // Unwraps the batch model's Data before forwarding, and sends null if the body did not
            // bind to a model.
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
        public JsonActionResult<T_BS_SAFE_CHECK_FILE> Get([FromBody] KeywordFilter filter)
        {

            // Responds with a single T_BS_SAFE_CHECK_FILE selected by the posted filter.
            return WitEntity(null, filter);

        }


    }
}

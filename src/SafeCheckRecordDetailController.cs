/*
 * Maps routes under api/BS/SafeCheckRecordDetail to CRUD helpers of AuthorizeApiController for
 * T_BS_SAFE_CHECK_RECORD_DETAIL. Reads use POST with a filter body, single and batch deletes use
 * GET with query-string ids, and updates post the entity or a BatchUpdateModel. Each action
 * forwards its bound input unchanged, and any checking of that input happens in the helpers.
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
    /// 大排查任务事项落实表
    /// </summary>
    [Route("api/BS/SafeCheckRecordDetail")]
    public class SafeCheckRecordDetailController : AuthorizeApiController<T_BS_SAFE_CHECK_RECORD_DETAIL>
    {
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_RECORD_DETAIL>> Entities([FromBody] KeywordFilter filter)
        {
            // A null first argument is passed here and in every other read action of this
            // controller.
            return WitEntities(null, filter);
        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_RECORD_DETAIL>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_RECORD_DETAIL> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitPaged(null, pageFilter);
        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_RECORD_DETAIL> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitOrderPaged(null, pageFilter);
        }

        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // The id comes from the query string because the action is a GET and the parameter has
            // no binding attribute.
            return WitRealDelete(id);
        }
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_RECORD_DETAIL entity)
        {
            return WitUpdate(entity);
        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_RECORD_DETAIL> entity)
        {
            // The rows are taken from the wrapper's Data. A null body becomes a null argument
            // instead of an exception.
            return WitBantchUpdate(entity?.Data);
        }

        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // The whole ids string goes to WitRealBatchDelete unparsed.
            return WitRealBatchDelete(ids);
        }

        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_SAFE_CHECK_RECORD_DETAIL> Get([FromBody] KeywordFilter filter)
        {
            // WitEntity gets the same null-and-filter pair as the list reads, but returns a single
            // record.
            return WitEntity(null, filter);
        }
    }
}

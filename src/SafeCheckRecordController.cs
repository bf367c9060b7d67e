/*
 * Provides query, paging, single-fetch, update and delete endpoints for T_BS_SAFE_CHECK_RECORD
 * under api/BS/SafeCheckRecord. Each action delegates in one line to a generic helper inherited
 * from AuthorizeApiController. List and single-item reads share the KeywordFilter body type, and
 * paged reads use KeywordPageFilter. The controller holds no state, so the actions can be called
 * in any order.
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
    /// 大排查记录表
    /// </summary>
    [Route("api/BS/SafeCheckRecord")]
    public class SafeCheckRecordController : AuthorizeApiController<T_BS_SAFE_CHECK_RECORD>
    {
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_RECORD>> Entities([FromBody] KeywordFilter filter)
        {
            return WitEntities(null, filter);
        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_RECORD>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // This action differs from Entities only in the helper it calls, and the arguments are
            // the same.
            return WitOrderEntities(null, filter);
        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_RECORD> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitPaged(null, pageFilter);
        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_RECORD> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // Paged reads return PagedActionResult rather than JsonActionResult, so clients get a
            // different response wrapper than from the list endpoints.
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
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_RECORD entity)
        {
            // The posted body is bound directly as the entity, unlike BatchUpdate, which expects
            // the rows inside a BatchUpdateModel wrapper.
            return WitUpdate(entity);
        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_RECORD> entity)
        {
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
        public JsonActionResult<T_BS_SAFE_CHECK_RECORD> Get([FromBody] KeywordFilter filter)
        {
            // Get takes the same KeywordFilter as Entities but returns one T_BS_SAFE_CHECK_RECORD
            // through WitEntity.
            return WitEntity(null, filter);
        }
    }
}

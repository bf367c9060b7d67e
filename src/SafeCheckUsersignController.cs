/*
 * Offers endpoints for T_BS_SAFE_CHECK_USERSIGN at api/BS/SafeCheckUsersign, with reads, updates
 * and deletes each handed straight to an AuthorizeApiController helper. Clients post KeywordFilter
 * or KeywordPageFilter bodies to read, post the entity or a BatchUpdateModel to update, and send
 * ids in the query string to delete.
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
    /// 大排查人员签名表
    /// </summary>
    [Route("api/BS/SafeCheckUsersign")]
    public class SafeCheckUsersignController : AuthorizeApiController<T_BS_SAFE_CHECK_USERSIGN>
    {
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_USERSIGN>> Entities([FromBody] KeywordFilter filter)
        {
            // As in every read action here, null is passed first and the filter is passed
            // unchanged.
            return WitEntities(null, filter);
        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_USERSIGN>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_USERSIGN> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitPaged(null, pageFilter);
        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_USERSIGN> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // This is the ordered counterpart of Paged, with the same input and response type but
            // a different helper.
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
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_USERSIGN entity)
        {
            // The entity is bound from the JSON body and forwarded without checks in this method.
            return WitUpdate(entity);
        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_USERSIGN> entity)
        {
            return WitBantchUpdate(entity?.Data);
        }

        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // Ids come as one query-string value. The split into separate ids is done by
            // WitRealBatchDelete.
            return WitRealBatchDelete(ids);
        }

        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_SAFE_CHECK_USERSIGN> Get([FromBody] KeywordFilter filter)
        {
            // This returns a single T_BS_SAFE_CHECK_USERSIGN chosen through the same filter type
            // used by the list reads.
            return WitEntity(null, filter);
        }
    }
}

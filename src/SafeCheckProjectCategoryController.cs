/*
 * Serves HTTP endpoints for T_BS_SAFE_CHECK_PROJECT_CATEGORY records under
 * api/BS/SafeCheckProjectCategory, with each action route appended to that prefix, for example
 * api/BS/SafeCheckProjectCategory/Paged. Every action is a single call to an inherited helper of
 * AuthorizeApiController. Filtering, ordering, paging and storage all happen in those helpers, and
 * the class keeps no state of its own.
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
    /// 大排查检查项目类别表
    /// </summary>
    [Route("api/BS/SafeCheckProjectCategory")]
    public class SafeCheckProjectCategoryController : AuthorizeApiController<T_BS_SAFE_CHECK_PROJECT_CATEGORY>
    {
        [HttpPost]
        [Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_PROJECT_CATEGORY>> Entities([FromBody] KeywordFilter filter)
        {
            // Every query action in this class passes null as the first helper argument, so the
            // posted filter is the only input it supplies.
            return WitEntities(null, filter);
        }

        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_SAFE_CHECK_PROJECT_CATEGORY>> OrderEntities([FromBody] KeywordFilter filter)
        {
            return WitOrderEntities(null, filter);
        }

        [HttpPost]
        [Route("Paged")]
        public PagedActionResult<T_BS_SAFE_CHECK_PROJECT_CATEGORY> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitPaged(null, pageFilter);
        }

        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK_PROJECT_CATEGORY> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return WitOrderPaged(null, pageFilter);
        }

        [HttpGet]
        [Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // A GET parameter with no binding attribute is read from the query string, so a
            // request without id passes null to WitRealDelete.
            return WitRealDelete(id);
        }
        [HttpPost]
        [Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_SAFE_CHECK_PROJECT_CATEGORY entity)
        {
            return WitUpdate(entity);
        }

        [HttpPost]
        [Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_SAFE_CHECK_PROJECT_CATEGORY> entity)
        {
            // If the body binds to null, the null-conditional hands null to WitBantchUpdate
            // instead of throwing here.
            return WitBantchUpdate(entity?.Data);
        }

        [HttpGet]
        [Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string ids)
        {
            // All ids arrive as one query-string value, and WitRealBatchDelete decides how that
            // value is split into individual ids.
            return WitRealBatchDelete(ids);
        }

        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_SAFE_CHECK_PROJECT_CATEGORY> Get([FromBody] KeywordFilter filter)
        {
            return WitEntity(null, filter);
        }

    }
}

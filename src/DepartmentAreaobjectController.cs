/*
 * Exposes T_BS_DEPARTMENT_AREAOBJECT records over HTTP under api/BS/DepartmentAreaobject. Every
 * action is a one-line pass-through to an inherited Wit-prefixed helper of AuthorizeApiController,
 * so filtering, ordering, paging, persistence and the shape of the JSON result are all decided in
 * that base class. Reads take a KeywordFilter or KeywordPageFilter JSON body by POST. Deletes take
 * ids from the URL by GET. Updates post the entity or a BatchUpdateModel wrapper. The actions keep
 * no state of their own and need no call order.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using NORNEZA.BaseData.Domain.ApiModel.PF;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 部门区域关联检查对象
    /// </summary>
    [Route("api/BS/DepartmentAreaobject")]
    public class DepartmentAreaobjectController : AuthorizeApiController<T_BS_DEPARTMENT_AREAOBJECT>
    {   
        /// <summary>
        /// 查询实体集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Entities")]
        public JsonActionResult<IEnumerable<T_BS_DEPARTMENT_AREAOBJECT>> Entities([FromBody] KeywordFilter filter)
        {
            // Passes null as the first argument and hands the whole filter on, so the posted
            // KeywordFilter is the only caller input that shapes the list.
            return WitEntities(null, filter);
        }

         /// <summary>
        /// 查询实体正倒序集合
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderEntities")]
        public JsonActionResult<IEnumerable<T_BS_DEPARTMENT_AREAOBJECT>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Takes the same input as Entities but goes through the ordering helper, so any
            // ascending or descending choice is applied there.
            return WitOrderEntities(null, filter);
        }

        /// <summary>
        /// 分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Paged")]
        public PagedActionResult<T_BS_DEPARTMENT_AREAOBJECT> Paged([FromBody] KeywordPageFilter pageFilter)
        {
            // KeywordPageFilter carries page settings as well as keywords, and the helper returns
            // the page wrapped in PagedActionResult.
            return WitPaged(null, pageFilter);
        }

        /// <summary>
        /// 带正倒序分页查询实体集合
        /// </summary>
        /// <param name="pageFilter">关键字分页查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_DEPARTMENT_AREAOBJECT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            // This is the paged form of OrderEntities, with paging and ordering both resolved by
            // the base helper.
            return WitOrderPaged(null, pageFilter);
        }

        /// <summary>
        /// 删除指定实体数据
        /// </summary>
        /// <param name="id">编号集合</param>
        /// <returns></returns>
        [HttpGet, Route("Delete")]
        public JsonActionResult<bool> Delete(string id)
        {
            // The id comes from the URL because this is a GET with no body binding, and the bool
            // result is returned as the helper gives it.
            return WitRealDelete(id);
        }

        /// <summary>
        /// 根据实体对象编号号更新实体信息
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
        [HttpPost, Route("Update")]
        public JsonActionResult<bool> Update([FromBody] T_BS_DEPARTMENT_AREAOBJECT entity)
        {
            // The posted entity goes to the helper without any check here, so the helper decides
            // which stored record it matches.
            return WitUpdate(entity);
        }

        /// <summary>
        /// 批量编辑实体数据
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <returns></returns>
         [HttpPost, Route("BatchUpdate")]
        public JsonActionResult<bool> BatchUpdate([FromBody] BatchUpdateModel<T_BS_DEPARTMENT_AREAOBJECT>? entity)
        {
            // The null-conditional operator means a missing body reaches the helper as null Data
            // instead of throwing here; only Data is read from the wrapper.
            return WitBantchUpdate(entity?.Data);
        }

        /// <summary>
        /// 批量删除实体数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [HttpGet, Route("BatchDelete")]
        public JsonActionResult<bool> BatchDelete(string? ids)
        {
            // All ids travel as one nullable string from the URL, so splitting it and handling
            // null or empty input are left to the helper.
            return WitRealBatchDelete(ids);
        }

        /// <summary>
        /// 查询实体对象,根据编号
        /// </summary>
        /// <param name="filter">关键字查询过滤</param>
        /// <returns></returns>
        [HttpPost, Route("Get")]
        public JsonActionResult<T_BS_DEPARTMENT_AREAOBJECT> Get([FromBody]KeywordFilter filter)
        {
            // Reads a single record from a KeywordFilter posted in the body rather than from an id
            // parameter.
            return WitEntity(null, filter);
        }
    }
}

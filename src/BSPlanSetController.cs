/*
 * Serves plan-setting records over HTTP POST through three endpoints: a paged list that ignores
 * data-permission rules, a single-record lookup, and a save. The save takes the two child lists
 * off the incoming entity and checks that every department row has a department. It then updates
 * the parent and batch-saves each non-empty child list inside one UnifiedCommit callback.
 */
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 计划设置
    /// </summary>
    [Route("api/BS/BSPlanSet")]
    public class BSPlanSetController : AuthorizeApiController<T_BS_PLAN_SET>
    {
        /// <summary>
        /// 查询排序分页
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedDescription")]
        public PagedActionResult<T_BS_PLAN_SET> OrderPagedDescription([FromBody] KeywordPageFilter pageFilter)
        {
            //不进行数据权限过滤
            pageFilter.IgnoreDataRule = true;
            // The first argument is null, so the page is shaped by pageFilter alone, with
            // IgnoreDataRule already set to true above.
            var result = GetOrderPageEntities(null, pageFilter);

            //分页查询
            if (result.TotalCount > 0)
            {
                // Only when rows exist is Data turned into a list; with a total of zero it is
                // returned as it came.
                result.Data = result.Data.ToList();
            }
            return result;
        }

        /// <summary>
        /// 根据过滤条件获取实体项
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns>部门实体项</returns>
        [HttpPost]
        [Route("GetInfo")]
        public JsonActionResult<T_BS_PLAN_SET> Get([FromBody] KeywordFilter filter)
        {
            var result = WitEntity(null, filter);
            try
            {
            }
            catch (Exception)
            {
                return result;
            }
            return result;
        }

        /// <summary>
        /// 保存计划设置
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_PLAN_SET? entity)
        {
            // Any exception thrown in this body, such as the missing-department one below, stops
            // the save before the commit block runs.
            return SafeExecute(() =>
            {
                // Both child lists are moved into locals and cleared on the parent, so the parent
                // update below gets no child collections; the lists are saved on their own
                // afterward.
                var ListSetObject = entity.Nav_ListSetObject;
                entity.Nav_ListSetObject = null;
                var ListSetDepObject = entity.Nav_ListSetDepObject;
                entity.Nav_ListSetDepObject = null;

                // This is a 1-based row counter for the error text; if the third department row
                // has no DEPARTMENT_ID, the message ends in "行：3！".
                int count = 1;
                if (ListSetDepObject != null && ListSetDepObject.Any())
                    foreach (var setDepObj in ListSetDepObject)
                    {
                        // Every department row is given the HiddenDanger check object, whatever
                        // value it arrived with.
                        setDepObj.CHECKOBJECT = MS.Domain.Enums.BSMineTypeEnum.HiddenDanger;

                        if (!setDepObj.DEPARTMENT_ID.HasValue)
                        {
                            throw new Exception("请设置部门，行：" + count.ToString() + "！");
                        }
                        count++;
                    }

                // All three writes use the NoCommit variants and run in one UnifiedCommit
                // callback, so they are committed together.
                UnifiedCommit(() =>
                {
                    if (entity != null) UpdateEntityNoCommit(entity);
                    if (ListSetObject != null && ListSetObject.Any()) BantchSaveEntityNoCommit(ListSetObject);
                    if (ListSetDepObject != null && ListSetDepObject.Any()) BantchSaveEntityNoCommit(ListSetDepObject);
                });
                // Reached only if the commit block returns without throwing.
                return true;
            });
        }
    }
}

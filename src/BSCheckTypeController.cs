/*
 * Serves check types over HTTP. FullUpdate checks a posted check type, its check levels and its
 * production-unit links, then saves all three in one commit. OrderPaged pages check types, keeping
 * only those linked to the session's mine types. Both actions do their work inside the base
 * controller's SafeExecute or SafeGetPagedData wrappers.
 */
using NORNEZA.BaseData.Domain;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>   
    /// <para>功能：检查类型Controller</para>   
    /// <para>描述：本代码由框架生成</para>   
    /// </summary>
    [Route("api/BS/BSCheckType")]
    public class BSCheckTypeController : AuthorizeApiController<T_BS_CHECK_TYPE>
    {
        /// <summary>
        /// 全量修改检查类别
        /// </summary>
        /// <param name="entity">默认参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_CHECK_TYPE entity)
        {
            return SafeExecute(() =>
            {
                // Levels flagged IS_DELETED stay in the full list so their flags are saved as
                // well, but only live levels are checked. The request is refused only when both
                // lists are null or empty.
                var listCheckTypeLevelAll = entity.Nav_ListCheckTypeLevel?.ToList();
                var listCheckTypeLevel = listCheckTypeLevelAll?.FindAll(e => !e.IS_DELETED);
                if ((listCheckTypeLevel == null || listCheckTypeLevel.Count < 1) && (listCheckTypeLevelAll == null || listCheckTypeLevelAll.Count < 1))
                { throw new Exception("请新增检查层级!"); }
                var ListMineType = entity.Nav_ListMineType;
                // The production-unit links are taken off the check type here and written by their
                // own batch save below.
                entity.Nav_ListMineType = null;
                if (ListMineType == null) { throw new Exception("请选择生产单元!"); }
                // The checks run only when there are two or more live levels; a single level
                // passes unchecked.
                if (listCheckTypeLevel.Count > 1)
                {
                    T_BS_CHECK_TYPE_LEVEL model = null;
                    for (int i = 0; i < listCheckTypeLevel.Count; i++)
                    {
                        // Looks for another live level of the same check type with a different ID
                        // but the same CODE. Nav_CheckType is loaded so the error can name that
                        // check type.
                        model = GetEntity<T_BS_CHECK_TYPE_LEVEL>(e => e.CHECK_TYPE_ID == listCheckTypeLevel[i].CHECK_TYPE_ID && e.ID != listCheckTypeLevel[i].ID && e.CODE == listCheckTypeLevel[i].CODE
                        && !e.IS_DELETED, new string[] { "Nav_CheckType" });
                        if (model != null) { throw new Exception("行【" + (i + 1) + "】编号在系统中【" + model.Nav_CheckType.NAME + "】有重复不能重复!"); }
                        // Pairwise scan for repeated level enums: with three rows where rows 1 and
                        // 3 share CheckLevel_ENUMS_ID, it stops at i=0, j=2 and reports items 1
                        // and 3.
                        for (int j = i + 1; j < listCheckTypeLevel.Count; j++)
                        {
                            if (listCheckTypeLevel[i].CheckLevel_ENUMS_ID == listCheckTypeLevel[j].CheckLevel_ENUMS_ID)
                            {
                                throw new Exception("检查层级第【" + (i + 1) + "】项与第【" + (j + 1) + "】项不能重复!");
                            }
                        }
                    }
                }
                foreach (var item in ListMineType)
                {
                    // Each link row is saved without its loaded enum object.
                    item.Nav_Enums = null;
                }
                // The NoCommit saves share one UnifiedCommit, so the check type, its levels and
                // its links are written together.
                UnifiedCommit(() =>
                {

                    if (entity != null)
                        UpdateEntityNoCommit(entity);
                    if (listCheckTypeLevelAll.Any()) BantchSaveEntityNoCommit(listCheckTypeLevelAll);
                    if (ListMineType != null && ListMineType.Any()) BantchSaveEntityNoCommit(ListMineType);
                });
                return true;
            });
        }

        /// <summary>
        /// 检查类别分页排序
        /// </summary>
        /// <param name="pageFilter">默认参数,有特殊修改再说</param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_CHECK_TYPE> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData(result =>
            {
                Expression<Func<T_BS_CHECK_TYPE, bool>> filter = null;
                // MineType is a comma-separated list of integers. When it is empty, filter stays
                // null and no mine-type limit applies.
                var mType = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.MineType;
                if (!String.IsNullOrEmpty(mType))
                {
                    List<int> listiMineType = new List<int>();
                    // Value 0 is always added: "1,3" gives [0,1,3] and "2" gives [2,0]. A
                    // non-numeric part makes int.Parse throw.
                    if (mType.Contains(","))
                    {
                        listiMineType.Add(0);
                        List<string> listMineTypeText = new List<string>();
                        listMineTypeText = mType.Split(",", StringSplitOptions.RemoveEmptyEntries).ToList();
                        listMineTypeText.ForEach(str => listiMineType.Add(int.Parse(str)));
                    }
                    else
                    {
                        listiMineType.Add(int.Parse(mType));
                        listiMineType.Add(0);
                    }
                    var listCheckType = GetEntities<T_BS_CHECK_TYPE_MINETYPE>(e => listiMineType.Contains(e.Nav_Enums.VALUE), null, new string[] { "Nav_Enums" });
                    // If no link row matches, filter stays null and the page is not narrowed.
                    if (listCheckType != null && listCheckType.Any())
                    {
                        // Link rows without a CHECK_TYPE_ID are dropped and repeated IDs are
                        // merged before they become the Contains filter.
                        List<Guid> listCheckTypeID = listCheckType.Where(e => e.CHECK_TYPE_ID != null).Select(e => (Guid)e.CHECK_TYPE_ID).Distinct().ToList();
                        filter = e => listCheckTypeID.Contains(e.ID);
                    }
                }
                var data = GetOrderPageEntities(filter, pageFilter);
                result.Data = data.Data;
                result.TotalCount = data.TotalCount;
            });
        }
    }
}

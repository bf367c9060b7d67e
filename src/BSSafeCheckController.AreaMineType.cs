/*
 * Returns a page of risk areas narrowed by mine type. The mine type comes from the first
 * CHECKOBJECT rule, searched in the first filter group and then in the top-level rules; if neither
 * gives one, the current user's mine types are used. Mine types are matched to production units,
 * then to departments, and areas are kept when their department is one of those or unset. The
 * remaining filter then drives ordering and paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.Utility;
using Autofac;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安标情况
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        [HttpPost]
        [Route("OrderPagedAreaMineType")]
        public PagedActionResult<T_HM_RISK_AREA> OrderPagedAreaMineType([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_HM_RISK_AREA>(result =>
            {
                // A null filter leaves the area list unnarrowed, which is the result when neither
                // the filter nor the user's department gives a mine type, or no production unit
                // matches it.
                Expression<Func<T_HM_RISK_AREA, bool>> expression = null;
                List<int> listMineType = new List<int>();
                // Only the first group is inspected.
                if (pageFilter.FilterGroup.Groups.Count() > 0)
                {
                    var groups = pageFilter.FilterGroup.Groups.ToList()[0];
                    if (groups.Rules.Count() > 0)
                    {
                        foreach (var rule in groups.Rules)
                        {
                            if (rule.Field == "CHECKOBJECT")
                            {
                                try
                                {
                                    // A value that fails to parse is skipped, but the rule is
                                    // still removed below.
                                    listMineType.Add(int.Parse(rule.Value.ToString()));
                                }
                                catch
                                { }
                                // Removing the rule keeps it out of the filter passed to
                                // GetOrderPageEntities; the break ends the loop at the first
                                // match.
                                groups.Rules.Remove(rule);
                                break;
                            }
                        }
                    }
                }
                // Top-level rules are read only when the group gave no mine type.
                if (listMineType.Count() == 0 && pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Any())
                {
                    foreach (var item in pageFilter.FilterGroup.Rules)
                    {
                        if (item.Field == "CHECKOBJECT")
                        {
                            try
                            {
                                listMineType.Add(int.Parse(item.Value.ToString()));
                                // Here the rule is removed only after a successful parse, so an
                                // unparseable CHECKOBJECT rule stays in the filter.
                                pageFilter.FilterGroup.Rules.Remove(item);
                            }
                            catch
                            { }
                            break;
                        }
                    }
                }
                if (listMineType.Count == 0)
                {
                    listMineType = UserService.GetMineType(null);
                }
                if (listMineType != null && listMineType.Count > 0)
                {
                    // For example, mine type 2 selects units whose enum VALUE is 2, and their
                    // DEPARTMENT_ID values feed the next query.
                    var unitList = GetEntities<T_FM_DEPARTMENT_PRODUCTION_UNIT>(e => e.Nav_Enums != null && listMineType.Contains(e.Nav_Enums.VALUE), null, "Nav_Enums");
                    if (unitList != null && unitList.Any())
                    {
                        List<Guid> listDepID = unitList.Select(e => e.DEPARTMENT_ID).ToList();

                        // Departments with no MineType are also kept, besides those linked to a
                        // matched unit.
                        var list = GetEntities<T_FM_DEPARTMENT>(e => e.MineType == null || listDepID.Contains(e.ID));
                        List<Guid> listDepId = new List<Guid>();
                        if (list != null && list.Any())
                        {
                            listDepId = list.Select(e => e.ID).ToList();
                        }

                        if (listDepId.Count > 0)
                        {
                            // Areas without a department always pass.
                            expression = e => e.DEPARTMENT_ID == null || listDepId.Contains(e.DEPARTMENT_ID.Value);
                        }
                        else
                        {
                            // With no department matched, only areas without a department are
                            // returned.
                            expression = e => e.DEPARTMENT_ID == null;
                        }
                    }
                }
                var tmp = GetOrderPageEntities<T_HM_RISK_AREA>(expression, pageFilter);
                result.Data = tmp.Data;
                result.TotalCount = tmp.TotalCount;
            });
        }
    }
}

/*
 * Serves a POST endpoint that loads one safety check record by the posted keyword filter and
 * returns it with its child collections filled in. The filter's include list is trimmed so the
 * main query skips the list and file navigations, which are then loaded by separate queries keyed
 * on the record's ID. A record counts as new when none is found or when it is a pending
 * plan-created record with no check time. If a plan-created record is pending and has no detail
 * rows, detail rows and their area, project, category and law rows are generated from the matching
 * check-main rows. App requests also get a description text for the check object.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// BSSafeCheckController
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetInfo")]
        public JsonActionResult<T_BS_SAFE_CHECK> GetInfo([FromBody] KeywordFilter filter)
        {
            // The whole body runs inside SafeExecute, and the object returned from the lambda
            // becomes the JsonActionResult payload.
            return SafeExecute(() =>
            {
                // This is set before any load, so it applies to the GetEntity call below.
                filter.IgnoreDataRule = true;

                // includeAll keeps the caller's original list, because filter.Include is replaced
                // with a new list rather than changed. The later check for "Nav_ListLaw" relies on
                // that, since "Nav_ListLaw" contains "Nav_List" and is removed from
                // filter.Include.
                var includeAll = filter.Include;
                var includeWithoutChildChild = new List<string>();
                foreach (var item in filter.Include)
                {
                    // This is a substring match, so nested paths go too:
                    // "Nav_ListSafeCheckDetail.Nav_CheckArea" and "Nav_Files.Nav_ImgFile" are
                    // dropped, while "Nav_User" is kept.
                    if (item.Contains("Nav_List") ||
                        item.Contains("Nav_Files") ||
                        item.Contains("Nav_PlanSet"))
                    {
                        continue;
                    }
                    includeWithoutChildChild.Add(item);
                }
                // The main entity query then loads only the kept paths; the dropped collections
                // are filled by explicit queries further down.
                filter.Include = includeWithoutChildChild;

                var safecheck = new T_BS_SAFE_CHECK();
                try
                {
                    // If loading fails, the error is passed on to the caller.
                    safecheck = GetEntity<T_BS_SAFE_CHECK>(null, filter);
                }
                catch
                {
                    throw;
                }
                var isnew = false;
                // Example: a found record with CHECKTIME null, STATUSPLAN equal to 待完成 and
                // CREACTTYPE equal to 计划任务创建 is treated as new even though it exists, so its
                // stored child rows are not read.
                if (safecheck == null || (safecheck.CHECKTIME == null && safecheck.STATUSPLAN == (int)BSStatusPlanEnum.待完成 && safecheck.CREACTTYPE == CREACTTYPEEnum.计划任务创建))
                {
                    isnew = true;
                }
                if (isnew)
                {
                    // A record that was found keeps its loaded fields (ID, department, check type
                    // and level, check object), which the generation step below reads; only a
                    // missing record is replaced by a blank one.
                    safecheck ??= new T_BS_SAFE_CHECK();
                    // New records get empty child lists rather than null, so callers can enumerate
                    // them directly.
                    safecheck.Nav_ListCheckRiskArea = new List<T_BS_SAFE_CHECK_RISK_AREA>();
                    safecheck.Nav_ListCheckProject = new List<T_BS_SAFE_CHECK_PROJECT>();
                    safecheck.Nav_ListCheckProjectCategory = new List<T_BS_SAFE_CHECK_PROJECT_CATEGORY>();
                    safecheck.Nav_Files = new List<T_BS_SAFE_CHECK_FILE>();
                }
                else
                {
                    // Each child collection is read by SAFE_CHECK_ID with its own include path,
                    // replacing whatever the filter-based load put there.
                    safecheck.Nav_ListCheckRiskArea = GetEntities<T_BS_SAFE_CHECK_RISK_AREA>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_RiskArea" }).ToList();
                    safecheck.Nav_ListCheckProject = GetEntities<T_BS_SAFE_CHECK_PROJECT>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_CheckProject" }).ToList();
                    safecheck.Nav_ListCheckProjectCategory = GetEntities<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_CheckProjectCategory" }).ToList();
                    safecheck.Nav_Files = GetEntities<T_BS_SAFE_CHECK_FILE>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_ImgFile.Nav_File" }).ToList();
                }

                if (!isnew)
                {
                    // Detail rows are sorted by ROW_NO so the returned order matches the numbering
                    // given when they were generated.
                    var listDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_CheckArea", "Nav_CheckProject", "Nav_CheckProjectCategory", "Nav_CheckQuestion" }).OrderBy(e => e.ROW_NO).ToList();

                    if (listDetail != null && listDetail.Any())
                    {
                        // All detail-user rows for the check are fetched in one query and then
                        // spread over the details in memory.
                        var listDetailUser = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == safecheck.ID);
                        if (listDetailUser != null && listDetailUser.Any())
                        {
                            var listUserID = listDetailUser.Select(e => e.USER_ID);
                            // Users are fetched in one query by the collected IDs and matched to
                            // each entry below; an entry whose user is not found gets a null
                            // Nav_User.
                            var listUser = GetEntities<T_FM_USER>(e => listUserID.Contains(e.ID));
                            foreach (var item in listDetailUser)
                            {
                                item.Nav_User = listUser.FirstOrDefault(e => e.ID == item.USER_ID);
                            }

                            foreach (var item in listDetail)
                            {
                                // Descending order on ISMAINCHECK puts entries with the larger
                                // value first; details with no matching user rows get an empty
                                // list.
                                item.Nav_ListCheckDetailUser = listDetailUser.Where(e => e.SAFE_CHECK_DETAIL_ID == item.ID).OrderByDescending(e => e.ISMAINCHECK).ToList();
                            }
                        }

                        // Law rows are loaded only when the caller asked for Nav_ListLaw;
                        // otherwise each detail's Nav_ListLaw is left as loaded.
                        if (includeAll.Contains("Nav_ListLaw"))
                        {
                            var listDetailID = listDetail.Select(e => e.ID);
                            var listDetailLaw = GetEntities<T_BS_SAFE_CHECK_DETAIL_LAW>(e => listDetailID.Contains(e.CHECK_DETAIL_ID), null);
                            if (listDetailLaw != null && listDetailLaw.Any())
                            {
                                foreach (var item in listDetail)
                                {
                                    // Laws are matched by CHECK_DETAIL_ID, so a detail with no
                                    // laws gets an empty list here.
                                    item.Nav_ListLaw = listDetailLaw.Where(e => e.CHECK_DETAIL_ID == item.ID).ToList();
                                }
                            }
                        }

                        if (listDetail != null && listDetail.Any())
                        {
                            safecheck.Nav_ListSafeCheckDetail = listDetail.ToList();
                            // Each detail's user list is sorted again by ISMAINCHECK, highest
                            // first.
                            safecheck.Nav_ListSafeCheckDetail.ForEach(c =>
                            {
                                if (c.Nav_ListCheckDetailUser != null && c.Nav_ListCheckDetailUser.Any())
                                {
                                    c.Nav_ListCheckDetailUser = c.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                                }
                            });
                        }
                        else
                        {
                            safecheck.Nav_ListSafeCheckDetail = new List<T_BS_SAFE_CHECK_DETAIL>();
                        }

                        // After this assignment Nav_ListSafeCheckDetail holds listDetail, the list
                        // sorted by ROW_NO.
                        safecheck.Nav_ListSafeCheckDetail = listDetail;
                    }
                    else
                    {
                        // A check with no stored details returns an empty list, which lets the
                        // generation condition below fire.
                        safecheck.Nav_ListSafeCheckDetail = new List<T_BS_SAFE_CHECK_DETAIL>();
                    }
                }

                // Generation runs only for a plan-created record in the 待完成 state whose detail
                // list is null or empty.
                if (safecheck.CREACTTYPE == CREACTTYPEEnum.计划任务创建 && safecheck.STATUSPLAN == (int)BSStatusPlanEnum.待完成 && (safecheck.Nav_ListSafeCheckDetail == null || !safecheck.Nav_ListSafeCheckDetail.Any()))
                {


                    // Candidate check-main rows must be enabled, not deleted, have question, type,
                    // project and category IDs, match the check's type and type level, and have at
                    // least one department link.
                    Expression<Func<T_BS_CHECK_MAIN, bool>> exp = e => !e.IS_DELETED && e.ENABLE_STATUS == (int)BSEnableStatusEnum.Enable
                                         && e.CHECK_QUESTION_ID.HasValue && e.CHECK_TYPE_ID.HasValue && e.CHECK_PROJECT_ID.HasValue && e.CHECK_PROJECT_CATEGORY_ID.HasValue
                                         && e.CHECK_TYPE_ID == safecheck.CHECK_TYPE_ID && e.CHECK_TYPE_LEVEL_ID == safecheck.CHECK_TYPE_LEVEL_ID && e.Nav_ListMainDep.Any();
                    // A CHECKOBJECT of 0 leaves the check object unfiltered; any other value must
                    // match exactly.
                    if (safecheck.CHECKOBJECT != 0)
                    {
                        exp = exp.And(e => e.CHECKOBJECT == safecheck.CHECKOBJECT);
                    }

                    // Ordering by risk area and then NUM fixes the order in which detail rows are
                    // numbered.
                    var listcheckmain = GetEntities<T_BS_CHECK_MAIN>(exp, null, new string[] { "Nav_RiskArea", "Nav_CheckProject", "Nav_CheckProjectCategory", "Nav_ListMainDep" })
                                  .OrderBy(e => e.RISK_AREA_ID).ThenBy(e => e.NUM);

                    if (listcheckmain != null && listcheckmain.Any())
                    {
                        //查询有存检查材料的数据，再查材料对应的规范
                        var listMainID = listcheckmain.Where(e => e.CHECKPROOF != null && e.CHECKPROOF.Length > 0).Select(e => e.ID);
                        IEnumerable<T_BS_CHECK_MAIN_LAW>? listMainLaw = null;
                        if (listMainID != null && listMainID.Any())
                        {
                            // Every check-main law row is read with its standard, and the rows are
                            // then filtered in memory to the collected IDs.
                            var listAllMainLaw = GetEntities<T_BS_CHECK_MAIN_LAW>(e => true, null, "Nav_Standard");
                            if (listAllMainLaw != null && listAllMainLaw.Any())
                            {
                                listMainLaw = listAllMainLaw.Where(e => listMainID.Contains(e.CHECK_MAIN_ID));
                            }
                            else
                            {
                                listMainLaw = new List<T_BS_CHECK_MAIN_LAW>();
                            }
                        }

                        IEnumerable<T_BS_CHECK_MAIN_LAW>? listItemLaw = null;

                        //新创建检查明细
                        List<T_BS_SAFE_CHECK_DETAIL> listCheckDetail = new List<T_BS_SAFE_CHECK_DETAIL>();
                        List<T_BS_SAFE_CHECK_RISK_AREA> listCheckDeRiskArea = new List<T_BS_SAFE_CHECK_RISK_AREA>();
                        List<T_BS_SAFE_CHECK_PROJECT> listCheckProject = new List<T_BS_SAFE_CHECK_PROJECT>();
                        List<T_BS_SAFE_CHECK_PROJECT_CATEGORY> listCheckProjectCategory = new List<T_BS_SAFE_CHECK_PROJECT_CATEGORY>();
                        T_BS_SAFE_CHECK_DETAIL? checkDetail = null;

                        // liNum grows only when a detail is added, so ROW_NO runs 1..n without
                        // gaps. Example: five candidates, one with no department link and one
                        // duplicate, give ROW_NO 1, 2, 3.
                        int liNum = 0;

                        foreach (var item in listcheckmain)
                        {
                            // A candidate is used only if one of its non-deleted department links
                            // matches the check's DEPARTMENTID.
                            var listDetpnetMain = item.Nav_ListMainDep.Where(e => e.IS_DELETED == false && e.DEPARTMENT_ID == safecheck.DEPARTMENTID);
                            if (listDetpnetMain == null || !listDetpnetMain.Any())
                            {
                                continue;
                            }

                            //如果本次检查的检查表中已经包含了相同的检查内容则跳过
                            if (!item.CHECK_PROJECT_ID.HasValue)
                            {
                                continue;
                            }

                            // Two candidates count as duplicates when risk area, project,
                            // category, content and proof text all match; only the first is kept.
                            checkDetail = listCheckDetail.FirstOrDefault(e => e.RISK_AREA_ID == item.RISK_AREA_ID && e.CHECK_PROJECT_ID == item.CHECK_PROJECT_ID && e.CHECK_PROJECT_CATEGORY_ID == item.CHECK_PROJECT_CATEGORY_ID && e.CHECKCONTENT == item.CHECKCONTENT && e.CHECKPROOF == item.CHECKPROOF);
                            if (checkDetail != null)
                            {
                                continue;
                            }

                            liNum++;

                            var detailitoem = new T_BS_SAFE_CHECK_DETAIL();
                            // Each generated detail gets a new Guid, and the law rows below point
                            // to it through CHECK_DETAIL_ID.
                            detailitoem.ID = Guid.NewGuid();
                            detailitoem.ROW_NO = liNum;
                            detailitoem.ORG_ID = item.ORG_ID;
                            detailitoem.SAFE_CHECK_ID = safecheck.ID;
                            detailitoem.Nav_SafeCheck = safecheck;

                            detailitoem.CHECK_MAIN_ID = item.ID;
                            detailitoem.Nav_CheckMain = item;

                            // A generated detail starts with no result, no users, CHECKTYPE 0 and
                            // ISAUTOLOAD true.
                            detailitoem.ISMAINCHANGE = false;
                            detailitoem.Nav_ListCheckDetailUser = null;
                            detailitoem.CHECKTYPE = 0;
                            detailitoem.CHECKRESULT = null;
                            detailitoem.QUESTION_LEVEL = item.QUESTION_LEVEL;
                            detailitoem.RISK_AREA_ID = item.RISK_AREA_ID;
                            detailitoem.Nav_CheckArea = item.Nav_RiskArea;
                            detailitoem.CHECK_PROJECT_ID = item.CHECK_PROJECT_ID;
                            detailitoem.Nav_CheckProject = item.Nav_CheckProject;
                            detailitoem.CHECK_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_CATEGORY_ID;
                            detailitoem.Nav_CheckProjectCategory = item.Nav_CheckProjectCategory;
                            detailitoem.CHECKCONTENT = item.CHECKCONTENT;
                            detailitoem.CHECKPROOF = item.CHECKPROOF;
                            // The numeric SERIOUS_RISK from the check-main row is cast directly to
                            // BSSeriousRiskEnum.
                            detailitoem.SERIOUS_RISK = (BSSeriousRiskEnum)item.SERIOUS_RISK;
                            detailitoem.ISAUTOLOAD = true;
                            detailitoem.DEPARTMENT_ID = safecheck.DEPARTMENTID;
                            //获取检查内容id
                            detailitoem.CHECK_CONTENTS_ID = item.CHECK_CONTENTS_ID;
                            listCheckDetail.Add(detailitoem);

                            // One risk area row is added per distinct RISK_AREA_ID; candidates
                            // with no risk area add none.
                            if (item.RISK_AREA_ID.HasValue && listCheckDeRiskArea.FirstOrDefault(e => e.RISK_AREA_ID == item.RISK_AREA_ID.Value) == null)
                            {
                                var detailRiskAreaitoem = new T_BS_SAFE_CHECK_RISK_AREA();
                                detailRiskAreaitoem.ID = Guid.NewGuid();
                                detailRiskAreaitoem.ORG_ID = item.ORG_ID;
                                detailRiskAreaitoem.SAFE_CHECK_ID = safecheck.ID;
                                detailRiskAreaitoem.Nav_SafeCheck = safecheck;

                                detailRiskAreaitoem.RISK_AREA_ID = item.RISK_AREA_ID!.Value;
                                detailRiskAreaitoem.Nav_RiskArea = item.Nav_RiskArea;
                                listCheckDeRiskArea.Add(detailRiskAreaitoem);
                            }
                            // The earlier skip ensures CHECK_PROJECT_ID has a value here, so only
                            // the distinct-project test decides whether a row is added.
                            if (!item.CHECK_PROJECT_ID.HasValue || listCheckProject.FirstOrDefault(e => e.CHECK_PROJECT_ID == item.CHECK_PROJECT_ID.Value) == null)
                            {
                                var detailCheckProjectitoem = new T_BS_SAFE_CHECK_PROJECT();
                                detailCheckProjectitoem.ID = Guid.NewGuid();
                                detailCheckProjectitoem.ORG_ID = item.ORG_ID;
                                detailCheckProjectitoem.SAFE_CHECK_ID = safecheck.ID;
                                detailCheckProjectitoem.Nav_SafeCheck = safecheck;
                                detailCheckProjectitoem.CHECK_PROJECT_ID = item.CHECK_PROJECT_ID.Value;
                                detailCheckProjectitoem.Nav_CheckProject = item.Nav_CheckProject;
                                listCheckProject.Add(detailCheckProjectitoem);
                            }
                            // The query filter ensures CHECK_PROJECT_CATEGORY_ID has a value, so
                            // one category row is added per distinct category.
                            if (!item.CHECK_PROJECT_CATEGORY_ID.HasValue || listCheckProjectCategory.FirstOrDefault(e => e.CHECK_PROJECT_CATEGORY_ID == item.CHECK_PROJECT_CATEGORY_ID.Value) == null)
                            {
                                var detailCheckProjectCateitoem = new T_BS_SAFE_CHECK_PROJECT_CATEGORY();
                                detailCheckProjectCateitoem.ID = Guid.NewGuid();
                                detailCheckProjectCateitoem.ORG_ID = item.ORG_ID;
                                detailCheckProjectCateitoem.SAFE_CHECK_ID = safecheck.ID;
                                detailCheckProjectCateitoem.Nav_SafeCheck = safecheck;
                                detailCheckProjectCateitoem.CHECK_PROJECT_CATEGORY_ID = item.Nav_CheckProjectCategory.ID;
                                detailCheckProjectCateitoem.Nav_CheckProjectCategory = item.Nav_CheckProjectCategory;
                                listCheckProjectCategory.Add(detailCheckProjectCateitoem);
                            }

                            // Law rows are copied only for details that have proof text, matching
                            // the set used for the law lookup.
                            if (!string.IsNullOrEmpty(detailitoem.CHECKPROOF))
                            {
                                if (listMainLaw != null && listMainLaw.Any())
                                {
                                    listItemLaw = listMainLaw.Where(e => e.CHECK_MAIN_ID == item.ID);
                                }

                                if (listItemLaw != null && listItemLaw.Any())
                                {
                                    detailitoem.Nav_ListLaw = new List<T_BS_SAFE_CHECK_DETAIL_LAW>();
                                    foreach (var law in listItemLaw)
                                    {
                                        // Each copied law gets a new ID and keeps the standard of
                                        // the check-main law it came from.
                                        var itemlaw = new T_BS_SAFE_CHECK_DETAIL_LAW();
                                        itemlaw.ID = Guid.NewGuid();
                                        itemlaw.ORG_ID = item.ORG_ID;
                                        itemlaw.STANDARD_ID = law.STANDARD_ID;
                                        itemlaw.Nav_Standard = law.Nav_Standard;
                                        itemlaw.CHECK_DETAIL_ID = detailitoem.ID;
                                        detailitoem.Nav_ListLaw.Add(itemlaw);
                                    }
                                }
                            }

                        }
                        // The four generated lists replace the collections on the returned record.
                        safecheck.Nav_ListSafeCheckDetail = listCheckDetail;
                        safecheck.Nav_ListCheckRiskArea = listCheckDeRiskArea;
                        safecheck.Nav_ListCheckProject = listCheckProject;
                        safecheck.Nav_ListCheckProjectCategory = listCheckProjectCategory;
                    }
                }


                // The check object description is filled only when the request headers mark an App
                // request and CHECKOBJECT has a value.
                if (safecheck != null && safecheck.CHECKOBJECT != null && DataHelper.GetRequestType(Request.Headers) == APIRequestType.App)
                {
                    // The numeric CHECKOBJECT is cast to BSMineTypeEnum, and the description comes
                    // from GetDescription on that value.
                    safecheck.CHECKOBJECT_DESCRIPTION = ((BSMineTypeEnum)safecheck.CHECKOBJECT!.Value).GetDescription();
                }

                return safecheck!;
            });
        }

    }
}

/*
 * Serves two linked endpoints for risk and hidden-danger statistics. OrderPagedRISKINFO filters
 * submitted content rows and risk areas, joins them, and groups identical rows into counted, paged
 * summary entries. It gives each entry a composite ID built from '_'-separated parts.
 * GetListRiskDetail takes that ID back, splits it into the same parts, and loads the individual
 * content rows behind one summary entry. It then adds their parent submissions and, where present,
 * the linked safe-check time and inspector names.
 */
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.ApiModel.BS;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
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
    ///  安全风险隐患管理模块
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        #region 种类统计 集团公司按企业检索风险隐患及安全整改、安全检查检索详情

        /// <summary>
        /// 集团公司按企业检索风险隐患及安全整改、安全检查检索详情
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
         [Route("OrderPagedRISKINFO"), HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_INFO> OrderPagedRISKINFO(
            [FromBody] KeywordPageFilter pageFilter)
        {
            // The lambda fills result's TotalCount and Data; the method only returns what
            // SafeGetPagedData builds around it.
            return SafeGetPagedData<T_BS_RISK_SUBMIT_CONTENT_INFO>(result =>
            {
                //条件实体
                Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> checkItem = e => !e.IS_DELETED && e.CHECK_QUESTION_ID.HasValue;
                // Content rows and areas are queried separately, so each gets its own predicate,
                // and each filter rule narrows only one of them.
                Expression<Func<T_HM_RISK_AREA, bool>> riskItem = e => !e.IS_DELETED;
                //获取参数条件
                if (pageFilter.FilterGroup.Rules.Count > 0)
                {
                    var flist = pageFilter.FilterGroup.Rules;
                    // Field names are matched exactly, and a rule with any other field name adds
                    // no condition.
                    foreach (var item in flist)
                    {
                        //如果field不为空，value为空 则跳过
                        if (item.Value == null || string.IsNullOrEmpty(item.Value.ToString()))
                        {
                            continue;
                        }
                        // strVal is declared per rule, so each lambda below captures its own rule's
                        // value; the trim keeps leading or trailing spaces from blocking a Contains
                        // match.
                        var strVal = item.Value.ToString().Trim();
                        //风险范畴名称
                        if (item.Field == "AREANAME")
                        {
                            // Narrowing areas also drops content rows, because the join below
                            // keeps only rows whose area survived this filter.
                            riskItem = riskItem.And(e => e.NAME.Contains(strVal));
                            continue;
                        }
                        //隐患描述       
                        if (item.Field == "CHECKCONTENT")
                        {
                            checkItem = checkItem.And(e => e.CHECKCONTENT.Contains(strVal));
                            continue;
                        }
                        //隐患描述       
                        if (item.Field == "DESCREPTION")
                        {
                            checkItem = checkItem.And(e => e.DESCREPTION.Contains(strVal));
                            continue;
                        }
                        //判断等级     
                        if (item.Field == "QUESTION_LEVEL")
                        {
                            // A level that does not parse as an int is caught and ignored, so
                            // "abc" applies no level filter at all.
                            try
                            {
                                var level = int.Parse(strVal);

                                if (level == 0)
                                {
                                    continue; //0为全部
                                }
                                else
                                {
                                    checkItem = checkItem.And(e => e.QUESTION_LEVEL == level);
                                    continue;
                                }
                            }
                            catch
                            {
                            }
                        }

                    }
                }

                // The content query sets IgnoreDataRule, but the area query below keeps the
                // default filter behaviour.
                var filter = new BaseFilter(pageFilter.OrgId);
                // Only these columns are asked for, and the grouping key below is built from them.
                filter.SelectField = new List<string> { "ID", "QUESTION_LEVEL", "RISK_AREA_ID", "CHECKCONTENT", "DESCREPTION" };
                filter.IgnoreDataRule = true;
                var listTemp = GetEntities(checkItem, filter);

                //风险范畴
                var filterRisk = new BaseFilter(pageFilter.OrgId);
                filterRisk.SelectField = new List<string> { "ID", "NAME" };
                var listRisk = GetEntities(riskItem, filterRisk, null);

                // This is an inner join, so content rows with no area or an unmatched area are
                // left out. Grouping on the anonymous object uses its value equality, so rows with
                // the same level, area, name, content, description and QID become one entry whose
                // COUNTRISK is the row count.
                var apiList = listTemp
                    .Join(listRisk, rc => rc.RISK_AREA_ID, are => are.ID, (rc, are) => new { rc, are })
                    .Select(c => new
                    {
                        c.rc.QUESTION_LEVEL,
                        c.are.NAME,
                        c.rc.RISK_AREA_ID,
                        c.rc.CHECKCONTENT,
                        c.rc.DESCREPTION,
                        QID = c.rc.CHECK_QUESTION_ID.HasValue ? c.rc.CHECK_QUESTION_ID.Value : Guid.Empty,
                    })
                    .GroupBy(c => c)
                    .Select(temp => new T_BS_RISK_SUBMIT_CONTENT_INFO()
                    {
                        AREA_ID = temp.Key.RISK_AREA_ID,
                        AREANAME = temp.Key.NAME,
                        CHECKCONTENT = temp.Key.CHECKCONTENT,
                        DESCREPTION = temp.Key.DESCREPTION,
                        QUESTION_LEVEL = temp.Key.QUESTION_LEVEL,
                        DESCREPTIONNEW = temp.Key.DESCREPTION,
                        COUNTRISK = temp.Count(),
                        QID = temp.Key.QID
                    });


                // TotalCount is the number of grouped entries, not source rows. apiList is a
                // deferred query, so this Count and the paging below each evaluate it.
                result.TotalCount = apiList.Count();
                // Page numbers start at 1, so PageIndex 2 with Limit 10 skips 10 entries and takes
                // the next 10. Entries are sorted by most frequent first, then by level, then by
                // area name.
                var data = apiList
                    .OrderByDescending(e => e.COUNTRISK)
                    .ThenBy(e => e.QUESTION_LEVEL)
                    .ThenBy(e => e.AREANAME)
                    .Skip((pageFilter.PageIndex - 1) * pageFilter.Limit)
                    .Take(pageFilter.Limit).ToList();
                // Request type 2 is the browser (RequestType.Web), which gets the level's enum description
                // as display text, as in the other routes that test for 2.
                bool isApp = DataHelper.GetRequestType(Request.Headers) == 2 ? true : false;
                foreach (var item in data)
                {
                    // GetListRiskDetail splits this ID back on '_', giving for example
                    // "qid_areaid_content_desc_3". A null level turns into an empty last part, and
                    // a null area becomes Guid.Empty.
                    item.ID = item.QID.ToString() + "_" +
                        (item.AREA_ID.HasValue ? item.AREA_ID.Value : Guid.Empty).ToString() + "_" +
                        item.CHECKCONTENT + "_" +                        
                        item.DESCREPTION + "_" +
                        item.QUESTION_LEVEL.ToString();

                    //APP端需要特殊处理  危险等级
                    if (isApp)
                    {
                        // The enum cast is made only for a positive level, so null or 0 leaves
                        // QUESTION_LEVEL_SHOW unset.
                        if (item.QUESTION_LEVEL.HasValue && item.QUESTION_LEVEL.Value > 0)
                        {
                            item.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)item.QUESTION_LEVEL.Value).GetDescription();
                        }
                    }
                }
                result.Data = data;  //获取
            });
        }
        #endregion

        #region 风险隐患及安全整改、检查点击跳转详情     

        /// <summary>
        /// 风险隐患及安全整改、检查点击跳转详情
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
         [Route("GetListRiskDetail"), HttpPost]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DETAIL> GetListRiskDetail(
            [FromBody] KeywordPageFilter pageFilter)
        {
            // All query values come from the single "ID" rule made by OrderPagedRISKINFO; any
            // other rule field is ignored.
            return SafeGetPagedData<T_BS_RISK_SUBMIT_CONTENT_DETAIL>(result =>
            {
                // These defaults remain when no usable ID rule is present, and the check below
                // then throws.
                Guid QUESTION_ID = Guid.Empty; //问题ID 分组使用的
                Guid AREAID = Guid.Empty;  //风险范畴ID
                string CHECKCONTENT = string.Empty;  //隐患描述
                string DESCREPTION = string.Empty;  //问题描述
                int? QUESTION_LEVEL = null;//危险等级

                if (pageFilter.FilterGroup.Rules.Count > 0)
                {
                    var flist = pageFilter.FilterGroup.Rules;
                    foreach (var item in flist)
                    {
                        if (item.Field == "ID")
                        {
                            var idValue = item.Value.ToString();
                            //避免前端传递错误参数 导致list（json）数据有误
                            if (idValue.IndexOf('_') > -1)
                            {
                                // Parts come back in the order OrderPagedRISKINFO joins them:
                                // question ID, area ID, check content, description, level. Content
                                // and description may hold '_' themselves, so the parts between
                                // the area ID and the level are matched as one text below.
                                string[] idArray = idValue.Split('_');
                                // Fewer than five parts cannot hold question, area, content,
                                // description and level, so the request is rejected.
                                if (idArray.Length < 5)
                                    throw new Exception("获取参数有误！");
                                QUESTION_ID = new Guid(idArray[0]);
                                AREAID = new Guid(idArray[1]);
                                CHECKCONTENT = idArray[2];
                                // For "q_a_c_d_x_3" the split yields six parts, so this joins two
                                // parts from index 3, giving the description "d_x".
                                DESCREPTION = string.Join("_", idArray, 3, idArray.Length - 4);
                                // An empty last part means the list row had no level, and the
                                // level filter is then left off.
                                if (!string.IsNullOrEmpty(idArray[idArray.Length - 1]))
                                {
                                    // A non-numeric last part makes int.Parse throw, which fails
                                    // the whole request.
                                    QUESTION_LEVEL = int.Parse(idArray[idArray.Length - 1]);
                                }
                            }
                        }
                    }
                }
                // An ID without '_' leaves these empty, so it ends up here as well.
                if (AREAID == Guid.Empty || string.IsNullOrEmpty(CHECKCONTENT) || string.IsNullOrEmpty(DESCREPTION))
                {
                    throw new Exception("获取参数有误！");
                }

                Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> whereLambda = e => !e.IS_DELETED && e.RISK_AREA_ID.HasValue;
                // A summary row's question ID must match exactly, so rows with a different
                // CHECK_QUESTION_ID never appear under it.
                whereLambda = whereLambda.And(e => e.CHECK_QUESTION_ID == QUESTION_ID);

                if (QUESTION_LEVEL.HasValue)
                    whereLambda = whereLambda.And(e => QUESTION_LEVEL.Value == e.QUESTION_LEVEL);
                //风险范畴作为一次
                if (AREAID != Guid.Empty)
                    whereLambda = whereLambda.And(e => e.RISK_AREA_ID.Value == AREAID);
                //检查内容二次，问题描述最后
                whereLambda = whereLambda.And(e => CHECKCONTENT + "_" + DESCREPTION == e.CHECKCONTENT + "_" + e.DESCREPTION);
                // IgnoreDataRule is set here too, matching the summary query that made the ID.
                var filter = new BaseFilter(pageFilter.OrgId);
                filter.IgnoreDataRule = true;
                // Department and actual-deal user navigations are loaded together with each
                // content row.
                var listContent = GetEntities(whereLambda, filter, "Nav_Department", "Nav_UserActualDeal");

                #region 敲击内容合集
                //详情总条数
                if (listContent == null || listContent.Count() <= 0)
                {
                    // No match returns a null Data rather than an empty list.
                    result.TotalCount = 0;
                    result.Data = null;
                }
                else
                {
                    // Distinct parent submission IDs let a single query load every submission,
                    // with its user, check type and level enums.
                    var listSubmitID = listContent.Select(e => e.RISK_SUBMIT_ID.Value).Distinct();
                    var listSubmit = GetEntities<T_BS_RISK_SUBMIT>(e => listSubmitID.Contains(e.ID),filter, "Nav_User", "Nav_CheckType", "Nav_CheckTypeLevel.Nav_Enums");

                    // Each content row pairs with its own submission, so TotalCount counts content
                    // rows.
                    var apiList = listContent
                        .Join(listSubmit, c => c.RISK_SUBMIT_ID, sub => sub.ID, (c, sub) => new T_BS_RISK_SUBMIT_CONTENT_DETAIL(c, sub));

                    result.TotalCount = apiList.Count();
                    // Sorting happens here, before CHECKTYPE_TIME is replaced below, so the order
                    // follows the value set by the detail constructor.
                    var data = apiList.OrderByDescending(e => e.CHECKTYPE_TIME).ToList();

                    #region 找到对应的隐患排查 SAFE_CHECK_DETAIL_ID 然后将人员ID数组转在成人员名字字符串 

                    // This stays a deferred query over data, so Any and the Contains below
                    // enumerate it again.
                    var listCheckID = data.Where(e => e.SAFE_CHECK_DETAIL_ID.HasValue).Select(e => e.SAFE_CHECK_DETAIL_ID);
                    //隐患排查存在的数据
                    if (listCheckID != null && listCheckID.Any())
                    {
                        // A null filter is passed here, unlike the two queries above.
                        var listCheck = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => listCheckID.Contains(e.ID),
                           null, "Nav_SafeCheck", "Nav_ListCheckDetailUser.Nav_User");
                        T_BS_SAFE_CHECK_DETAIL check = null;
                        foreach (var item in data)
                        {
                            if (!item.SAFE_CHECK_DETAIL_ID.HasValue)
                                continue;
                            // Each detail looks up its check in the loaded list; a missing match
                            // leaves the row's time and users unchanged.
                            check = listCheck.FirstOrDefault(e => e.ID == item.SAFE_CHECK_DETAIL_ID.Value);
                            var usersName = string.Empty;
                            if (check != null)
                            {
                                // The detail's time is overwritten with the parent safe check's
                                // CHECKTIME.
                                item.CHECKTYPE_TIME = check.Nav_SafeCheck.CHECKTIME;
                                usersName = string.Empty;
                                foreach (var u in check.Nav_ListCheckDetailUser)
                                {
                                    // Names are joined with commas and no leading separator, so
                                    // two users give "A,B".
                                    usersName += (string.IsNullOrEmpty(usersName) ? "" : ",") + u.Nav_User.NAME;
                                }
                                if (!string.IsNullOrEmpty(usersName))
                                {
                                    // With no users, CHECKTYPE_USERS keeps the value set by the
                                    // constructor.
                                    item.CHECKTYPE_USERS = usersName;
                                }
                            }
                        }
                    }

                    #endregion

                    // Data holds every matched row, because no Skip or Take is applied in this
                    // method.
                    result.Data = data;  //获取
                }
                #endregion
            });
        }

        #endregion
    }
}

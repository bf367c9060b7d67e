/*
 * Builds the row list for a safety-check sheet's detail view by merging saved detail rows with the
 * enabled check-template rows that the request's filter selects. GetExpression reads the filter
 * rules and turns the Parameter fields into a predicate on T_BS_CHECK_MAIN. It also returns the
 * sheet id taken from Keyword, and GetGuid splits the comma-separated id lists it needs.
 * OrderPagedSafeCheckDetail loads the matching templates, then the sheet and its saved rows for
 * those templates. It then appends a new unsaved row for each template that no saved or already
 * added row matches. All rows are returned in one list, with no skip or take applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Utility;
using NORNEZA.MS.Domain.Enums;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// BSSafeCheckController
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 分页明细排序
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedSafeCheckDetail")]
        public PagedActionResult<T_BS_SAFE_CHECK_DETAIL> OrderPagedSafeCheckDetail([FromBody] KeywordPageFilter pageFilter)
        {
            // The lambda fills result.TotalCount and result.Data; SAFE_CHECK_ID comes back from
            // GetExpression as Guid.Empty when the filter has no Keyword rule.
            return SafeGetPagedData<T_BS_SAFE_CHECK_DETAIL>(result=>
            {
                Guid SAFE_CHECK_ID = Guid.Empty;
                Expression<Func<T_BS_CHECK_MAIN, bool>> exp = GetExpression(pageFilter, "OrderPagedSafeCheckDetail", out SAFE_CHECK_ID);

                // Only template rows linked to a question become detail rows.
                exp = exp.And(e => e.CHECK_QUESTION_ID != null);

                List<T_BS_CHECK_MAIN> list = GetEntities<T_BS_CHECK_MAIN>(exp, null,
                                       "Nav_CheckProject",
                                        "Nav_CheckQuestion",
                                        "Nav_CheckProjectCategory"
                                       , "Nav_RiskArea"
                    ).OrderBy(e => e.RISK_AREA_ID).ThenBy(e => e.NUM).ToList();

                // TotalCount is the number of matching template rows, so it can differ from Data's
                // length when saved rows match no current template or several templates match one
                // row.
                result.TotalCount = list.Count;

                List<T_BS_SAFE_CHECK_DETAIL> ltDATA = new List<T_BS_SAFE_CHECK_DETAIL>();

                T_BS_SAFE_CHECK_DETAIL ed = null;

                var listTemp = list.ToList();
                var entity = GetEntity<T_BS_SAFE_CHECK>(SAFE_CHECK_ID);

                // With an empty sheet id this still runs and matches only details whose
                // SAFE_CHECK_ID is Guid.Empty.
                Expression<Func<T_BS_SAFE_CHECK_DETAIL, bool>> SCD_EXP = e => e.SAFE_CHECK_ID == SAFE_CHECK_ID;

                if (SAFE_CHECK_ID != Guid.Empty && listTemp.Any())
                {
                    List<Guid> listMainID = listTemp.Select(e => e.ID).ToList();
                    // Restricts saved rows to the templates just loaded, so rows for templates now
                    // disabled, deleted or outside the filter are not fetched by this query.
                    SCD_EXP = SCD_EXP.And(e => e.CHECK_MAIN_ID.HasValue && listMainID.Contains(e.CHECK_MAIN_ID.Value));
                }
                // Saved rows are ordered by area, then by their stored ROW_NO.
                var temp = GetEntities<T_BS_SAFE_CHECK_DETAIL>(SCD_EXP, null,
                                        "Nav_SafeCheck",
                                        "Nav_CheckMain",
                                        "Nav_CheckArea",
                                        "Nav_CheckProject",
                                        "Nav_CheckProjectProjectCategory",
                                        "Nav_CheckProjectCategory",
                                        "Nav_CheckQuestion",
                                       "Nav_ListCheckDetailUser.Nav_User"
                    )
                    .OrderBy(e => e.RISK_AREA_ID).ThenBy(e => e.ROW_NO);

                // The saved rows replace the navigation list only when some exist and the sheet
                // was found; without a Keyword, GetEntity gets Guid.Empty and entity may be null.
                if (entity != null && temp != null && temp.Any())
                {
                    entity.Nav_ListSafeCheckDetail = temp.ToList();
                }


                if (entity != null && entity.Nav_ListSafeCheckDetail != null && entity.Nav_ListSafeCheckDetail.Any())
                {
                    ltDATA.AddRange(entity.Nav_ListSafeCheckDetail);
                }

                // Saved rows stay first in ltDATA, and new rows follow in template order (area,
                // then NUM).
                for (int i = 0; i < listTemp.Count; i++)
                {
                    // A template counts as covered when a row has the same area, project,
                    // category, content and proof. Because ltDATA also holds rows added earlier in
                    // this loop, two templates equal on these five fields yield a single new row.
                    ed = ltDATA.FirstOrDefault(e => e.RISK_AREA_ID == listTemp[i].RISK_AREA_ID
                    && e.CHECK_PROJECT_ID == listTemp[i].CHECK_PROJECT_ID
                    && e.CHECK_PROJECT_CATEGORY_ID == listTemp[i].CHECK_PROJECT_CATEGORY_ID
                    && e.CHECKCONTENT == listTemp[i].CHECKCONTENT
                    && e.CHECKPROOF == listTemp[i].CHECKPROOF);

                    if (ed != null)
                    {
                        continue;
                    }
                    T_BS_SAFE_CHECK_DETAIL sd = new T_BS_SAFE_CHECK_DETAIL();
                    sd.ID = Guid.NewGuid();
                    // ROW_NO is the template's position in the sorted list, not its position in
                    // ltDATA. Example: with three templates where only the second is saved, the
                    // new rows get ROW_NO 1 and 3.
                    sd.ROW_NO = i + 1;
                    sd.SAFE_CHECK_ID = SAFE_CHECK_ID;
                    sd.Nav_SafeCheck = entity;

                    sd.CHECK_MAIN_ID = listTemp[i].ID;
                    sd.Nav_CheckMain = listTemp[i];
                    // This writes onto the loaded template entity itself; level 0 gives an empty
                    // description, and any other value is cast to BSQuestionLevelEnum for its
                    // description.
                    sd.Nav_CheckMain.QUESTION_LEVE_DESCRIPTION = listTemp[i].QUESTION_LEVEL == 0 ? "" : ((BSQuestionLevelEnum)listTemp[i].QUESTION_LEVEL).GetDescription();

                    sd.RISK_AREA_ID = listTemp[i].RISK_AREA_ID;
                    sd.Nav_CheckArea = listTemp[i].Nav_RiskArea;

                    sd.CHECK_PROJECT_ID = listTemp[i].CHECK_PROJECT_ID;
                    sd.Nav_CheckProject = listTemp[i].Nav_CheckProject;

                    sd.CHECK_PROJECT_PROJECT_CATEGORY_ID = listTemp[i].CHECK_PROJECT_PROJECT_CATEGORY_ID;
                    sd.Nav_CheckProjectProjectCategory = listTemp[i].Nav_CheckProjectProjectCategory;

                    sd.CHECK_PROJECT_CATEGORY_ID = listTemp[i].CHECK_PROJECT_CATEGORY_ID;
                    sd.Nav_CheckProjectCategory = listTemp[i].Nav_CheckProjectCategory;

                    sd.CHECK_QUESTION_ID = listTemp[i].CHECK_QUESTION_ID;
                    sd.Nav_CheckQuestion = listTemp[i].Nav_CheckQuestion;

                    sd.CHECKCONTENT = listTemp[i].CHECKCONTENT;
                    sd.CHECKPROOF = listTemp[i].CHECKPROOF;
                    // SERIOUS_RISK is stored as a number on the template and cast straight to the
                    // enum here.
                    sd.SERIOUS_RISK = (BSSeriousRiskEnum)listTemp[i].SERIOUS_RISK;
                    sd.CHECKTYPE = 0;
                    sd.REMARK_RESULT = string.Empty;
                    sd.QUESTION_LEVEL = listTemp[i].QUESTION_LEVEL;
                    // The new row's department comes from the caller's session, while its
                    // organisation comes from the request filter.
                    sd.DEPARTMENT_ID = AppContext.CurrentSession.DepartmentID;

                    sd.CHECK_CONTENTS_ID = listTemp[i].CHECK_CONTENTS_ID;
                    sd.ORG_ID = pageFilter.OrgId;

                    // New rows start with no assigned users.
                    sd.Nav_ListCheckDetailUser = new List<T_BS_SAFE_CHECK_DETAIL_USER>();

                    ltDATA.Add(sd);
                }

                result.Data = ltDATA;

            });
        }

        /// <summary>
        /// Splits IdS on chr and parses each piece with Guid.Parse, keeping the first occurrence of
        /// each id in order, so "a,b,a" gives [a, b]. Null, empty or "undefined" input gives an
        /// empty list. A piece that is not a Guid, including the empty piece from a trailing
        /// separator, makes Guid.Parse throw.
        /// </summary>
        [NonAction]
        public List<Guid> GetGuid(string IdS, char chr = ',')
        {
            List<Guid> strGuid = new List<Guid>();
            if (string.IsNullOrEmpty(IdS) || IdS.Contains("undefined"))
            {
                return strGuid;
            }
            Guid id = Guid.Empty;
            var listStr = IdS.Split(chr).ToList();

            for (int i = 0; i < listStr.Count; i++)
            {
                id = Guid.Parse(listStr[i]);
                if (!strGuid.Contains(id))
                {
                    strGuid.Add(id);
                }
            }
            return strGuid;
        }

        /// <summary>
        /// 解析参数
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <param name="funcName"></param>
        /// <param name="SAFE_CHECK_ID"></param>
        /// <returns></returns>
        [NonAction]
        public Expression<Func<T_BS_CHECK_MAIN, bool>> GetExpression(KeywordPageFilter pageFilter, string funcName, out Guid SAFE_CHECK_ID)
        {

            // Every query built here starts from enabled, not deleted templates.
            Expression<Func<T_BS_CHECK_MAIN, bool>> exp = e => e.ENABLE_STATUS == (int)BSEnableStatusEnum.Enable && e.IS_DELETED == false;

            List<FilterRule> ltExp = new List<FilterRule>();


            // When groups exist, only the first group's rules are read, and top-level rules are
            // then ignored.
            if (pageFilter.FilterGroup.Groups.Count > 0)
            {
                ltExp = pageFilter.FilterGroup.Groups.ToList()[0].Rules.ToList();
            }
            else if (pageFilter.FilterGroup.Rules.Count > 0)
            {
                ltExp = pageFilter.FilterGroup.Rules.ToList();
            }

            Guid CHECK_TYPE_ID = Guid.Empty;
            Guid CHECK_TYPE_LEVEL_ID = Guid.Empty;
            int CHECKOBJECT = 0;

            var listAreaID = new List<Guid>();
            var listProjectID = new List<Guid>();
            var listProjectCategoryID = new List<Guid>();

            // The out parameter is set before the loop so it keeps Guid.Empty when no Keyword rule
            // is present.
            SAFE_CHECK_ID = Guid.Empty;

            for (int i = 0; i < ltExp.Count; i++)
            {
                switch (ltExp[i].Field)
                {
                    case "Parameter1":
                        // 检查内容ID
                        listProjectCategoryID =  GetGuid(ltExp[i].Value.ToString(),',');
                        break;
                    case "Parameter2":
                        // （检查类别）ID
                        CHECK_TYPE_ID = new Guid(ltExp[i].Value.ToString());
                        break;
                    case "Parameter3":
                        // 人员类型,设备类型，工程类型
                        CHECKOBJECT = ltExp[i].Value.ToString() == "" ? 0 : int.Parse(ltExp[i].Value.ToString());
                        break;
                    case "Parameter4":
                        // 检查类型（级别）ID
                        CHECK_TYPE_LEVEL_ID = new Guid(ltExp[i].Value.ToString());
                        break;
                    case "Parameter5":
                        // 区域ID
                        listAreaID = GetGuid(ltExp[i].Value.ToString(), ',');

                        break;
                    case "Parameter6":
                        // 检查项ID
                        listProjectID = GetGuid(ltExp[i].Value.ToString(), ',');
                        break;
                    case "Keyword":
                        // 检查表主键
                        SAFE_CHECK_ID = new Guid(ltExp[i].Value.ToString());
                        break;
                }
            }

            // funcName chooses how many filters apply, from type only for OrderPagedArea up to
            // type, area, project and content for the detail view; any other name keeps just the
            // base filter.
            switch (funcName)
            {
                //区域
                case "OrderPagedArea":
                    if (CHECKOBJECT != 0)
                        exp = exp.And(e => e.CHECKOBJECT == CHECKOBJECT);

                    // Type and level are always compared, so a filter missing Parameter2 or
                    // Parameter4 matches only templates whose ids equal Guid.Empty.
                    exp = exp.And(e => (e.CHECK_TYPE_LEVEL_ID == CHECK_TYPE_LEVEL_ID && e.CHECK_TYPE_ID == CHECK_TYPE_ID));

                    break;

                //检查项
                case "OrderPagedProject":
                    if (CHECKOBJECT != 0)
                        exp = exp.And(e => e.CHECKOBJECT == CHECKOBJECT);

                    exp = exp.And(e => (e.CHECK_TYPE_LEVEL_ID == CHECK_TYPE_LEVEL_ID && e.CHECK_TYPE_ID == CHECK_TYPE_ID));

                    // An empty id list makes Contains false for every row, so a missing Parameter5
                    // returns no templates.
                    exp = exp.And(e => e.RISK_AREA_ID.HasValue && listAreaID.Contains(e.RISK_AREA_ID.Value));
                    break;

                //检查内容
                case "OrderPagedProjectCategory":
                    if (CHECKOBJECT != 0)
                        exp = exp.And(e => e.CHECKOBJECT == CHECKOBJECT);

                    exp = exp.And(e => (e.CHECK_TYPE_LEVEL_ID == CHECK_TYPE_LEVEL_ID && e.CHECK_TYPE_ID == CHECK_TYPE_ID));

                    exp = exp.And(e => e.RISK_AREA_ID.HasValue && listAreaID.Contains(e.RISK_AREA_ID.Value));

                    exp = exp.And(e => e.CHECK_PROJECT_ID.HasValue && listProjectID.Contains(e.CHECK_PROJECT_ID.Value));

                    break;

                //详细页面
                case "OrderPagedSafeCheckDetail":
                    if (CHECKOBJECT != 0)
                        exp = exp.And(e => e.CHECKOBJECT == CHECKOBJECT);

                    exp = exp.And(e => (e.CHECK_TYPE_LEVEL_ID == CHECK_TYPE_LEVEL_ID && e.CHECK_TYPE_ID == CHECK_TYPE_ID));

                    exp = exp.And(e => e.RISK_AREA_ID.HasValue && listAreaID.Contains(e.RISK_AREA_ID.Value));
                    
                    exp = exp.And(e => e.CHECK_PROJECT_ID.HasValue && listProjectID.Contains(e.CHECK_PROJECT_ID.Value));

                    // This tests the loaded category's ID rather than CHECK_PROJECT_CATEGORY_ID
                    // itself, after checking that the foreign key has a value.
                    exp = exp.And(e => e.CHECK_PROJECT_CATEGORY_ID.HasValue && listProjectCategoryID.Contains(e.Nav_CheckProjectCategory.ID ));

                    break;
                default:
                    break;
            }

            return exp;
        }
    }
}

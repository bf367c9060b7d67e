/*
 * Serves paged lists of check questions to several screens. GetCheckDetailDESCREPTION reads field
 * rules from the first filter group and a keyword from the second. It matches enabled, non-deleted
 * check-main rows on risk area, type level, project, category and content, and returns their
 * linked questions alongside a question loaded by a fixed ID; if no main row matches, it falls
 * back to library questions found through check contents, and then to the fixed-ID question set
 * alone. GetRejectCheckDetailDESCREPTION runs the same main-row match but takes its criteria from
 * a safe-check detail record. OrderPagedDisDemand removes duplicate demands and pages in memory,
 * while OrderPagedRisk pages through the base helper and sets a serious-risk flag from each
 * question's level.
 */
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 审查查出问题和安全检查中问题管理
    /// </summary>
    [Route("api/BS/BSCheckQuestion")]
    public class BSCheckQuestionController : AuthorizeApiController<T_BS_CHECK_QUESTION>
    {
        /// <summary>
        /// 审查查出问题分页查询（根据检查时间、检查问题搜索）
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetCheckDetailDESCREPTION")]
        public PagedActionResult<T_BS_CHECK_QUESTION> GetCheckDetailDESCREPTION([FromBody] KeywordPageFilter pageFilter)
        {
              // Every path through this callback that does not throw sets both result.Data and
              // result.TotalCount; no branch leaves them unset.
              return base.SafeGetPagedData<T_BS_CHECK_QUESTION>(result =>
              {
                  var listID = new List<Guid>();
                  // listID holds only the fixed ID, and the resulting query is reused below as the
                  // default question set, which is either combined with other results or returned
                  // on its own.
                  listID.Add(new Guid("55555555-5555-5555-5555-555555555555"));//不应设置检查项
                                                                              //查询不应设置单独查询
                  var IListDefaultQuestion = GetEntities<T_BS_CHECK_QUESTION>(e => listID.Contains(e.ID));

                  // With no filter groups at all, the final else branch returns the default
                  // question set alone.
                  if (pageFilter.FilterGroup.Groups.Count > 0)
                  {
                      //筛选条件组
                      var filterGroup = pageFilter.FilterGroup.Groups.ToList();
                      // The first group supplies field rules and the optional second group
                      // supplies the keyword; any groups beyond the second are never read.
                      var filters = filterGroup[0].Rules;
                      var keywordfilters = filterGroup.Count > 1 ? filterGroup[1].Rules : null;
                      // 存储每个字段的值
                      Guid RISK_AREA_ID = Guid.Empty;
                      // An unset field stays Guid.Empty and is still compared in the main-row
                      // filter rather than skipped, so it matches only rows whose column holds
                      // that empty value.
                      Guid CHECK_PROJECT_ID = Guid.Empty;
                      Guid CHECK_PROJECT_CATEGORY_ID = Guid.Empty;
                      Guid CHECK_TYPE_LEVEL_ID = Guid.Empty;
                      Guid SAFE_CHECK_ID = Guid.Empty;
                      Guid DEPARTMENT_ID = Guid.Empty;
                      String CHECKCONTENT = string.Empty;
                      String CHECKCONTENTSearch = string.Empty;
                      BSMineTypeEnum? CHECKOBJECT = null;

                      // A value that cannot be parsed throws here and ends the request.
                      try
                      {
                          // Rules whose Field matches no case are ignored, and if a field appears
                          // twice, the later rule's value wins.
                          foreach (var filter in filters)
                          {
                              switch (filter.Field)
                              {

                                  case "RISK_AREA_ID":
                                      RISK_AREA_ID = new Guid(filter.Value.ToString());
                                      break;
                                  case "CHECK_PROJECT_ID":
                                      CHECK_PROJECT_ID = new Guid(filter.Value.ToString());
                                      break;
                                  case "CHECK_PROJECT_CATEGORY_ID":
                                      CHECK_PROJECT_CATEGORY_ID = new Guid(filter.Value.ToString());
                                      break;
                                  case "CHECKCONTENT":
                                      CHECKCONTENT = filter.Value.ToString();
                                      break;
                                  case "CHECK_TYPE_LEVEL_ID":
                                      CHECK_TYPE_LEVEL_ID = new Guid(filter.Value.ToString());
                                      break;
                                  case "SAFE_CHECK_ID":
                                      SAFE_CHECK_ID = new Guid(filter.Value.ToString());
                                      break;
                                  case "DEPARTMENT_ID":
                                      DEPARTMENT_ID = new Guid(filter.Value.ToString());
                                      break;
                                  case "CHECKOBJECT":
                                      // The value is parsed as an integer and cast to the enum; C#
                                      // enum casts do no range check, so for example "7" is
                                      // accepted even if 7 is not a defined member.
                                      CHECKOBJECT = (BSMineTypeEnum)int.Parse(filter.Value.ToString());
                                      break;
                              }
                          }
                      }
                      catch{ throw; }
                      // 检查查询使用专业和条款类型为空,根据SAFE_CHECK_ID获取使用专业和条款类型
                      if (CHECK_TYPE_LEVEL_ID == Guid.Empty && SAFE_CHECK_ID != Guid.Empty)
                      {
                          // This path runs only when no type level was given, and it reads .Value,
                          // so the safe check must exist and have CHECK_TYPE_LEVEL_ID set.
                          var safeCheck = GetEntity<T_BS_SAFE_CHECK>(SAFE_CHECK_ID);
                          CHECK_TYPE_LEVEL_ID = safeCheck.CHECK_TYPE_LEVEL_ID.Value;
                      }
                      if (keywordfilters != null && keywordfilters.Any())
                      {
                          // Only the first rule of the keyword group is used, and its Field name
                          // is not checked.
                          CHECKCONTENTSearch = keywordfilters.ToList()[0].Value.ToString();
                      }
                      // All conditions must hold together; CHECK_QUESTION_ID != null keeps only
                      // main rows that point at a question.
                      Expression<Func<T_BS_CHECK_MAIN, bool>> filterMain = e => e.RISK_AREA_ID == RISK_AREA_ID && e.CHECK_TYPE_LEVEL_ID == CHECK_TYPE_LEVEL_ID && e.CHECK_PROJECT_ID == CHECK_PROJECT_ID
                                          && e.CHECK_PROJECT_CATEGORY_ID == CHECK_PROJECT_CATEGORY_ID
                                          && e.CHECKCONTENT == CHECKCONTENT && !e.IS_DELETED
                                          && e.ENABLE_STATUS == (int)BSEnableStatusEnum.Enable
                                          && e.CHECK_QUESTION_ID != null; //是否不合格，existingNonCompliances
                      if (!string.IsNullOrEmpty(CHECKCONTENTSearch))
                      {
                          // The keyword is a substring match on the linked question's description,
                          // so main rows without a linked question drop out.
                          filterMain = filterMain.And(e => e.Nav_CheckQuestion != null && e.Nav_CheckQuestion.DESCREPTION.Contains(CHECKCONTENTSearch));
                      }
                      // Each matching main row is projected to its linked question (loaded through
                      // the Nav_CheckQuestion include), and Distinct is applied to the projected
                      // questions.
                      var IListQuestions = GetEntities<T_BS_CHECK_MAIN>(filterMain, null, new System.String[] { "Nav_CheckQuestion" }).Select(e => e.Nav_CheckQuestion).Distinct();
                      if (IListQuestions != null && IListQuestions.Any())
                      {
                          //查询主表信息
                          var IListmain = GetEntities<T_BS_CHECK_MAIN>(filterMain).Distinct();
                          List<T_BS_CHECK_QUESTION> IListResultQuestion = new List<T_BS_CHECK_QUESTION>();
                          // When default questions exist, they come first in the result and the
                          // matched questions follow.
                          if (IListDefaultQuestion != null && IListDefaultQuestion.Any())
                          {
                              IListResultQuestion = IListDefaultQuestion.ToList();
                              if (!string.IsNullOrEmpty(CHECKCONTENTSearch))
                                  IListResultQuestion = IListResultQuestion.FindAll(e => e.DESCREPTION.Contains(CHECKCONTENTSearch));
                              foreach (var item in IListQuestions)
                              {
                                  // FirstOrDefault picks one matching main row per question; if
                                  // several main rows share the question, the others are not
                                  // attached.
                                  item.Nav_Main = IListmain.FirstOrDefault(e => e.CHECK_QUESTION_ID == item.ID);
                              }
                              IListResultQuestion.AddRange(IListQuestions.ToList());
                          }
                          else
                          {
                              IListResultQuestion = IListQuestions.ToList();
                          }
                          result.Data = IListResultQuestion;
                          // TotalCount counts only the matched questions, not the prepended
                          // defaults; with 3 matched and 1 default, Data holds 4 items while
                          // TotalCount is 3.
                          result.TotalCount = IListQuestions.Count();
                      }
                      else
                      {
                          // Fallback when no main row matched: it tries library questions through
                          // check contents, and isNoData routes every failed step to the default
                          // set.
                          bool isNoData = false;//判断是否存在数据
                          // The object type is taken from the safe check only when the request did
                          // not supply one.
                          if (!CHECKOBJECT.HasValue && SAFE_CHECK_ID != Guid.Empty)
                          {
                              var safeCheck = GetEntity<T_BS_SAFE_CHECK>(SAFE_CHECK_ID);
                              if (safeCheck != null && safeCheck.CHECKOBJECT.HasValue)
                              {
                                  CHECKOBJECT = (BSMineTypeEnum)safeCheck.CHECKOBJECT.Value;
                              }
                          }
                          if (CHECKOBJECT.HasValue)//根据检查内容的name查询检查内容信息
                          {
                              // Contents must match the content name exactly and have the same
                              // object type; both sides are compared as nullable ints.
                              Expression<Func<T_BS_CHECK_CONTENTS, bool>> lambda = e => e.CHECKCONTENT == CHECKCONTENT && (int?)e.CHECKOBJECT == (int?)CHECKOBJECT;
                              var econtents = GetEntities<T_BS_CHECK_CONTENTS>(lambda);
                              if (econtents != null && econtents.Any())
                              {
                                  Expression<Func<T_BS_CHECK_QUESTION, bool>> filterQuestion = e => !e.IS_DELETED ;
                                  var listContentIDs = econtents.Select(e => e.ID).ToList();
                                  // Both branches restrict questions to the found content IDs; a
                                  // single ID uses a plain equality test, while several use
                                  // Contains and skip questions with no content ID.
                                  if (econtents.Count() == 1)
                                  {
                                      filterQuestion = filterQuestion.And(e => listContentIDs[0] == e.CHECK_CONTENTS_ID);
                                  }
                                  else
                                  {
                                      filterQuestion = filterQuestion.And(e => e.CHECK_CONTENTS_ID != null && listContentIDs.Contains(e.CHECK_CONTENTS_ID.Value));
                                  }
                                  //存在筛选查询
                                  if (!string.IsNullOrEmpty(CHECKCONTENTSearch))
                                  {
                                      filterQuestion = filterQuestion.And(e => e.DESCREPTION.Contains(CHECKCONTENTSearch));
                                  }
                                  // ToList loads the library questions so the default questions
                                  // can be appended in memory.
                                  var IListLibraryQuestion = GetEntities<T_BS_CHECK_QUESTION>(filterQuestion).ToList();
                                  if (IListLibraryQuestion != null && IListLibraryQuestion.Any())
                                  {
                                      // Here the defaults are appended after the library
                                      // questions, and TotalCount includes both; with 5 library
                                      // questions and 1 matching default, Data and TotalCount are
                                      // both 6.
                                      IListLibraryQuestion.AddRange(string.IsNullOrEmpty(CHECKCONTENTSearch) ? IListDefaultQuestion : IListDefaultQuestion.Where(e => e.DESCREPTION.Contains(CHECKCONTENTSearch)));
                                      result.TotalCount = IListLibraryQuestion.Count;
                                      result.Data = IListLibraryQuestion;
                                  }
                                  else isNoData = true;
                              }
                              else isNoData = true;
                          }
                          else isNoData = true;
                          // Reached when there is no object type, no matching content, or no
                          // library question; only the keyword-filtered default set is returned.
                          if (isNoData)
                          {
                              if (!string.IsNullOrEmpty(CHECKCONTENTSearch))
                              {
                                  // ToList loads the defaults before filtering, so the substring
                                  // test runs in memory.
                                  IListDefaultQuestion = IListDefaultQuestion.ToList().FindAll(e => e.DESCREPTION.Contains(CHECKCONTENTSearch));
                              }
                              result.TotalCount = IListDefaultQuestion.Count();
                              result.Data = IListDefaultQuestion;
                          }
                      }
                  }
                  else
                  {
                      // Without filter groups, neither the keyword nor any field rule applies.
                      result.TotalCount = IListDefaultQuestion.Count();
                      result.Data = IListDefaultQuestion;
                  }
                  //类型数据
                  if (result.Data != null && result.Data.Any())
                  {
                      // Only Web requests get level descriptions added; other request types
                      // receive the data unchanged.
                      int requestType = DataHelper.GetRequestType(this.Request.Headers);
                      if (requestType == (int)RequestTypeEnum.Web)
                      {
                          //枚举数据动态添加描述
                          result.Data = GetEnumsShow(result.Data);
                      }
                  }
              });
        }

        /// <summary>
        /// Writes a display text onto the linked main row of each question, changing the items in
        /// place and returning the same sequence. Questions without Nav_Main, such as the default
        /// and library ones, are left as they are, and a level of 0 or less gets no text.
        /// </summary>
        private IEnumerable<T_BS_CHECK_QUESTION> GetEnumsShow(IEnumerable<T_BS_CHECK_QUESTION> IListQuestion)
        {
            if (IListQuestion != null && IListQuestion.Any())
            {
                foreach (var item in IListQuestion)
                {
                    if (item.Nav_Main != null && item.Nav_Main.QUESTION_LEVEL > 0)
                    {
                        // The integer level is cast to BSQuestionLevelEnum, and GetDescription
                        // turns it into the display text.
                        item.Nav_Main.QUESTION_LEVE_DESCRIPTION = (((BSQuestionLevelEnum)item.Nav_Main.QUESTION_LEVEL).GetDescription());
                    }
                }
            }
            return IListQuestion;
        }

        /// <summary>
        /// 需求分解单中查检问题分页查询（根据检查时间、检查问题搜索）
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPagedDisDemand")]
        public PagedActionResult<T_BS_CHECK_QUESTION> OrderPagedDisDemand([FromBody] KeywordPageFilter pageFilter)
        {
            return base.SafeGetPagedData<T_BS_CHECK_QUESTION>(result =>
            {
                // Loads every question that matches pageFilter and keeps only ID and DEMAND, with
                // DESCREPTION blanked. DistinctBy keeps the first question for each DEMAND value.
                var listBSCheckQuestion = GetEntities<T_BS_CHECK_QUESTION>(null, pageFilter, null).Select(e => new T_BS_CHECK_QUESTION
                {
                    ID = e.ID, DEMAND = e.DEMAND, DESCREPTION = ""
                }).DistinctBy(e => e.DEMAND).ToList();
                // The total is the number of distinct demands before paging.
                result.TotalCount = listBSCheckQuestion.Count;
                // In-memory paging with a 1-based PageIndex; PageIndex 2 and Limit 10 skip 10
                // items and return items 11 to 20.
                result.Data = listBSCheckQuestion.Skip((pageFilter.PageIndex - 1) * pageFilter.Limit).Take(pageFilter.Limit).ToList();
            });
        }

        /// <summary>
        /// 风险分析中查检问题分页查询（根据检查时间、检查问题搜索）
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPagedRisk")]
        public PagedActionResult<T_BS_CHECK_QUESTION> OrderPagedRisk([FromBody] KeywordPageFilter pageFilter)
        {
            return base.SafeGetPagedData<T_BS_CHECK_QUESTION>(result =>
            {
                // Paging and the total come from the base helper; this method only changes the
                // returned items.
                var listall = this.GetOrderPageEntities<T_BS_CHECK_QUESTION>(null, pageFilter, null);
                result.Data = listall.Data;
                if (result.Data != null && result.Data.Any())
                {
                    foreach (var e in result.Data)
                    {
                        // Only BigRisk counts as heavy risk; every other level, including unset
                        // ones, counts as little.
                        if (e.QUESTION_LEVEL == BSQuestionLevelEnum.BigRisk)
                        {
                            // The flag is stored as the integer value of BSSeriousRiskEnum,
                            // overwriting whatever SERIOUS_RISK held before.
                            e.SERIOUS_RISK = (int)BSSeriousRiskEnum.Yes;
                        }
                        else
                        {
                            e.SERIOUS_RISK = (int)BSSeriousRiskEnum.No;
                        }
                    }
                }
                // The total comes from the paged query and does not depend on the flag loop.
                result.TotalCount = listall.TotalCount;
            });
        }

        /// <summary>
        /// 整改复查不合格的问题分页查询（根据检查时间、检查问题搜索）
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetRejectCheckDetailDESCREPTION")]
        public PagedActionResult<T_BS_CHECK_QUESTION> GetRejectCheckDetailDESCREPTION([FromBody] KeywordPageFilter pageFilter)
        {
            // The detail ID is read from any rule named "ID" in any group, and the last one found
            // wins; with none, ID stays Guid.Empty.
            return base.SafeGetPagedData<T_BS_CHECK_QUESTION>(result =>
            {
                //筛选条件
                var ID = new Guid();
                if (pageFilter.FilterGroup.Groups.Count > 0)
                {
                    //筛选条件及关键字组    
                    var Groups = pageFilter.FilterGroup.Groups;
                    foreach (var filterGroup in Groups)
                    {
                        foreach (var filter in filterGroup.Rules)
                        {
                            if (filter.Field == "ID")
                            {
                                ID = new Guid(filter.Value.ToString());
                            }

                        }
                    }
                }
                //根据检查iD查询检查内容
                var item = GetEntity<T_BS_SAFE_CHECK_DETAIL>(ID);
                // 检查查询使用专业和条款类型为空,根据SAFE_CHECK_ID获取使用专业和条款类型
                Guid CHECK_TYPE_LEVEL_ID = Guid.Empty;
                // All lookup criteria below come from the safe-check detail, not from filter
                // rules, apart from the keyword.
                string CHECKCONTENTSearch = string.Empty;
                // Reading .Value requires the detail to have a risk area, project, category and
                // department set.
                var RISK_AREA_ID = item.RISK_AREA_ID.Value;
                var CHECK_PROJECT_ID = item.CHECK_PROJECT_ID.Value;
                var CHECK_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_CATEGORY_ID.Value;
                var SAFE_CHECK_ID = item.SAFE_CHECK_ID;
                var DEPARTMENT_ID = item.DEPARTMENT_ID.Value;
                var CHECKCONTENT = item.CHECKCONTENT;
                // CHECK_TYPE_LEVEL_ID was just set to Guid.Empty, so this branch runs whenever the
                // detail has a non-empty SAFE_CHECK_ID.
                if (CHECK_TYPE_LEVEL_ID == Guid.Empty && SAFE_CHECK_ID != Guid.Empty)
                {
                    var safeCheck = GetEntity<T_BS_SAFE_CHECK>(SAFE_CHECK_ID);
                    CHECK_TYPE_LEVEL_ID = safeCheck.CHECK_TYPE_LEVEL_ID.Value;
                }
                // 单独查询不合格项的问题内容
                var QuestionId = new Guid("55555555-5555-5555-5555-555555555555");
                // This question is added to the results in the matched branch and is checked
                // against the keyword in the else branch.
                var Question = GetEntity<T_BS_CHECK_QUESTION>(QuestionId);
                if (pageFilter.FilterGroup.Groups.Count > 0)
                {

                    var filterGroup = pageFilter.FilterGroup.Groups.ToList();
                    // As in GetCheckDetailDESCREPTION, only the second group's first rule supplies
                    // the keyword.
                    var keywordfilters = filterGroup.Count > 1 ? filterGroup[1].Rules : null;

                    if (keywordfilters != null && keywordfilters.Any())
                    {
                        CHECKCONTENTSearch = keywordfilters.ToList()[0].Value.ToString();
                    }
                }
                // Same main-row filter as in GetCheckDetailDESCREPTION, built from the detail's
                // values.
                Expression<Func<T_BS_CHECK_MAIN, bool>> filterMain = e => e.RISK_AREA_ID == RISK_AREA_ID && e.CHECK_TYPE_LEVEL_ID == CHECK_TYPE_LEVEL_ID && e.CHECK_PROJECT_ID == CHECK_PROJECT_ID
                                      && e.CHECK_PROJECT_CATEGORY_ID == CHECK_PROJECT_CATEGORY_ID
                                      && e.CHECKCONTENT == CHECKCONTENT && !e.IS_DELETED && e.ENABLE_STATUS == (int)BSEnableStatusEnum.Enable
                                      && e.CHECK_QUESTION_ID != null; //是否不合格，existingNonCompliances
                if (!string.IsNullOrEmpty(CHECKCONTENTSearch))
                {

                    filterMain = filterMain.And(e => e.Nav_CheckQuestion != null && e.Nav_CheckQuestion.DESCREPTION.Contains(CHECKCONTENTSearch));
                }
                var IListQuestions =
                GetEntities<T_BS_CHECK_MAIN>(
                            filterMain, null, new System.String[] { "Nav_CheckQuestion" })
                .Select(e => e.Nav_CheckQuestion).Distinct();
                // Multi-line query: it projects matching main rows to their linked questions and
                // applies Distinct to them.
                if (IListQuestions != null && IListQuestions.Any())
                {
                    //查询主表信息
                    var IListmain = GetEntities<T_BS_CHECK_MAIN>(filterMain).Distinct();
                    // The fixed question is placed first, and a keyword that it does not contain
                    // removes it.
                    List<T_BS_CHECK_QUESTION> IListQuestion = new List<T_BS_CHECK_QUESTION>() { Question };
                    if (!string.IsNullOrEmpty(CHECKCONTENTSearch))
                        IListQuestion = IListQuestion.FindAll(e => e.DESCREPTION.Contains(CHECKCONTENTSearch));
                    foreach (var itemQuestion in IListQuestions)
                    {
                        // Each question is linked to the first main row with its ID, so several
                        // main rows for one question still give one Nav_Main.
                        itemQuestion.Nav_Main = IListmain.FirstOrDefault(e => e.CHECK_QUESTION_ID == itemQuestion.ID);
                    }
                    IListQuestion.AddRange(IListQuestions.ToList());
                    result.Data = IListQuestion;
                    // As in the other method, TotalCount excludes the fixed question, so Data can
                    // hold one more item than the total.
                    result.TotalCount = IListQuestions.Count();
                    // The condition depends only on matched questions, so the level text is set
                    // only when at least one matched.
                    if (result.TotalCount > 0)
                    {
                        // For Web requests, QUESTION_LEVEL_SHOW is set on every item, including
                        // the fixed question; a level of 0 or less gets an empty string.
                        int requestType = DataHelper.GetRequestType(this.Request.Headers);
                        if (requestType == (int)RequestTypeEnum.Web)
                        {
                            foreach (var e in result.Data)
                            {
                                if (e.QUESTION_LEVEL > 0)
                                    e.QUESTION_LEVEL_SHOW = e.QUESTION_LEVEL.GetDescription();
                                else
                                    e.QUESTION_LEVEL_SHOW = "";
                            }
                        }

                    }
                }
                else
                {
                    // With no matched main rows, the fixed question is returned only when a
                    // keyword was given and its description contains it; with no keyword, the
                    // result is empty with a total of 0.
                    if (!string.IsNullOrEmpty(CHECKCONTENTSearch))
                    {
                        if (Question.DESCREPTION.Contains(CHECKCONTENTSearch))
                        {
                            result.TotalCount = 1;
                            result.Data = new List<T_BS_CHECK_QUESTION>() { Question };
                        }
                        else { result.TotalCount = 0; result.Data = new List<T_BS_CHECK_QUESTION>(); }
                    }
                    else { result.TotalCount = 0; result.Data = new List<T_BS_CHECK_QUESTION>(); }

                }
            });

        }

    }
}

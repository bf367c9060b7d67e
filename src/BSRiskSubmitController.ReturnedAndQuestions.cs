/*
 * Returns a rejected hazard-inspection submission with its content rows, and serves paged lists of
 * check questions with duplicates removed, taken from check main records. GetBack first treats the
 * posted ID as a notice ID on content rows. If no rows match, it loads the notice itself and reads
 * all content rows of that notice's submission. GetListContentRiskQuestionReason is a helper that
 * attaches reason records to content rows using a single query. The two paging actions turn check
 * main records into their questions, keep one entry per question ID, and page the result in
 * memory.
 */
namespace NORNEZA.BS.WebApi.Controllers.Api
{
	using NORNEZA.Infrastructure.Core;
    using NORNEZA.Utility;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using NORNEZA.MS.Domain.Entities.BS;

    /// <summary>
    ///     隐患排查提交
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        ///  获取单条数据
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetBack")]
        public JsonActionResult<T_BS_RISK_SUBMIT> GetBack([FromBody]KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // Only the first rule is read, and its value must be a Guid string. An empty rule
                // list or a value that is not a Guid throws here.
                var qryParams = filter.FilterGroup.Rules.ToList();
                //驳回从ID是SUBMITNOTICEID
                var detailID = new Guid(qryParams[0].Value.ToString());
                // This empty entity is what the action returns when neither lookup finds anything.
                var detailEntity = new T_BS_RISK_SUBMIT();
                var detailContentList = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e =>
                    e.RISK_SUBMIT_NOTICE_ID == detailID, null, "Nav_SafeCheckDetail", "Nav_ListRiskQuestionReason.Nav_RiskReason", "Nav_User", "Nav_Department", "Nav_Files.Nav_ImgFile.Nav_File", "Nav_DepartmentDeal", "Nav_UserDeal", "Nav_UserCheck");
                var riskSubmitID = Guid.Empty;
                //如果是检查表列表，则加载整个检查表的数据
                if (detailContentList != null && detailContentList.Any())
                {
                    var detailContents = detailContentList.ToList();
                    // The submission is taken from the first content row. .Value throws if that
                    // row has no RISK_SUBMIT_ID.
                    riskSubmitID = detailContents[0].RISK_SUBMIT_ID.Value;
                    detailEntity = GetEntity<T_BS_RISK_SUBMIT>(riskSubmitID, "Nav_Check", "Nav_Check", "Nav_CheckTypeLevel.Nav_Enums", "Nav_Files.Nav_ImgFile.Nav_File");

                    foreach (var bsRiskSubmitContent in detailContents)
                    {
                        // Errors from the cast or the description lookup are swallowed. A level
                        // with no description leaves QUESTION_LEVEL_SHOW unset instead of failing
                        // the whole response.
                        try
                        {
                            bsRiskSubmitContent.QUESTION_LEVEL_SHOW = EnumExtensions.GetDescription((MS.Domain.Enums.BSQuestionLevelEnum)bsRiskSubmitContent.QUESTION_LEVEL);
                        }
                        catch
                        {
                        }
                    }
                    detailEntity.Nav_ListRiskSubmitContent = detailContents;
                }
                else
                {
                    // Fallback: the ID is read as the notice's own key. This branch then loads
                    // every content row of the notice's submission, not only the rows linked to
                    // the notice.
                    var notice = GetEntity<T_BS_RISK_SUBMIT_NOTICE>(detailID);
                    //取出对应的检查填报ID给检查 填报子表项使用
                    if (notice != null && notice.RISK_SUBMIT_ID.HasValue)
                    {
                        detailEntity =
                            GetEntity<T_BS_RISK_SUBMIT>(notice.RISK_SUBMIT_ID.Value, "Nav_Check", "Nav_Check", "Nav_CheckTypeLevel.Nav_Enums", "Nav_Files.Nav_ImgFile.Nav_File");
                        //驳回列表
                        detailContentList = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(
                            e => e.RISK_SUBMIT_ID == notice.RISK_SUBMIT_ID.Value, null,
                            "Nav_SafeCheckDetail", "Nav_ListRiskQuestionReason.Nav_RiskReason", "Nav_User", "Nav_Department", "Nav_Files.Nav_ImgFile.Nav_File", "Nav_DepartmentDeal", "Nav_UserDeal", "Nav_UserCheck");

                        foreach (var bsRiskSubmitContent in detailContentList.ToList())
                        {
                            // Unlike the first branch, there is no try here, so a failed
                            // description lookup ends the request.
                            bsRiskSubmitContent.QUESTION_LEVEL_SHOW = EnumExtensions.GetDescription((MS.Domain.Enums.BSQuestionLevelEnum)bsRiskSubmitContent.QUESTION_LEVEL);
                            // Only this branch copies the notice's APPROVE_ID onto each row.
                            bsRiskSubmitContent.APPROVE_ID = notice.APPROVE_ID;
                        }
                        detailEntity.Nav_ListRiskSubmitContent = detailContentList.ToList();
                    }
                }
                // The result is still the empty placeholder if the notice is missing or has no
                // RISK_SUBMIT_ID.
                return detailEntity;
            });
        }

        /// <summary>
        /// NonAction keeps this public method from being exposed as a route. A null or empty list
        /// does nothing. If no reasons exist at all, no item is changed. Otherwise every item gets
        /// its matching reasons, or an empty list if it has none.
        /// </summary>
        [NonAction]
        public void GetListContentRiskQuestionReason(List<T_BS_RISK_SUBMIT_CONTENT> listContent)
        {
            if (listContent != null && listContent.Count > 0)
            {
                var listContentID = listContent.Select(e => e.ID).ToList();
                var  allDatas = this.GetEntities<T_BS_RISK_SUBMIT_CONTENT_REASON>(e => listContentID.Contains(e.RISK_SUBMIT_CONTENT_ID), null, "Nav_RiskReason");
                if (allDatas.Any())
                {
                    var allDataList = allDatas.ToList();

                    foreach (var item in listContent)
                    {
                        // FindAll scans every fetched reason for each item. Cost grows with the
                        // number of items times the number of reasons.
                        item.Nav_ListRiskQuestionReason= allDataList.FindAll(e => e.RISK_SUBMIT_CONTENT_ID == item.ID);
                    }
                }

            }
        }
        [HttpPost]
        [Route("OrderPagedDistinctCheckContent")]
        public PagedActionResult<T_BS_CHECK_QUESTION> OrderPagedDistinctCheckContent([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_QUESTION>(result =>
            {
                // The base filter keeps rows that are not deleted, belong to the caller's org and
                // link to a question.
                Expression<Func<T_BS_CHECK_MAIN, bool>> filter = e => !e.IS_DELETED
                && e.ORG_ID == pageFilter.OrgId
                && e.Nav_CheckQuestion != null;
                var DESCREPTION = string.Empty;
                if (pageFilter.FilterGroup.Groups != null && pageFilter.FilterGroup.Groups.Any())
                {
                    var filterGroup = pageFilter.FilterGroup.Groups.ToList();
                    // Only the first filter group is searched for a DESCREPTION rule.
                    if (filterGroup[0].Rules.Count > 0)
                    {
                        var fg = filterGroup[0].Rules.ToList();
                        // The loop runs over a copy of the rules, so removing a rule from the
                        // original list does not disturb it. The DESCREPTION rule is taken out of
                        // the group and becomes a Contains test on the linked question's
                        // description.
                        foreach (var filterRule in fg)
                        {
                            
                            if (filterRule.Field == "DESCREPTION") {
                                DESCREPTION = filterRule.Value.ToString();
                                filterGroup[0].Rules.Remove(filterRule);
                                pageFilter.FilterGroup.Groups = filterGroup;
                                // An empty value still removes the rule, but adds no condition.
                                if (DESCREPTION.Length > 0)
                                {
                                    filter = filter.And(e => e.Nav_CheckQuestion.DESCREPTION.Contains(DESCREPTION));
                                }
                            }
                        }
                    }
                }
                // Several check main rows can share a question. The rows are reduced to one per
                // question ID and sorted by description.
                var checkQuestionList = GetEntities<T_BS_CHECK_MAIN>(filter, pageFilter)
                    .Select(e => new { Nav_CheckQuestion = e.Nav_CheckQuestion, QUESTION_LEVEL = e.QUESTION_LEVEL }).Where(e => e.Nav_CheckQuestion != null).DistinctBy(e => e.Nav_CheckQuestion.ID).OrderBy(e=>e.Nav_CheckQuestion.DESCREPTION);
                // TotalCount counts distinct questions, not check main rows.
                result.TotalCount = checkQuestionList.Count();
                var resultList=new List<T_BS_CHECK_QUESTION>();
                // PageIndex starts at 1. For example, PageIndex 3 with Limit 20 skips 40 rows and
                // takes 20, which gives rows 41–60.
                var pageList = (checkQuestionList)
                    .Skip((pageFilter.PageIndex - 1) * pageFilter.Limit)
                    .Take(pageFilter.Limit).ToList();
                foreach (var item in pageList)
                {
                    resultList.Add(item.Nav_CheckQuestion);
                }
                result.Data = resultList;
            });
        }
        [HttpPost]
        [Route("OrderPagedCheckQuestion")]
        public PagedActionResult<T_BS_CHECK_QUESTION> OrderPagedCheckQuestion([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_QUESTION>(result =>
            {
                // Unlike the action above, there is no org or description filter here.
                Expression<Func<T_BS_CHECK_MAIN, bool>> filter = e => !e.IS_DELETED && e.Nav_CheckQuestion != null;
                // The list of distinct questions is fully loaded before paging, and no ordering is
                // set here.
                var checkQuestionList = GetEntities<T_BS_CHECK_MAIN>(filter, pageFilter, "Nav_CheckQuestion")
                    .Select(e => e.Nav_CheckQuestion).DistinctBy(e => e.ID).ToList();
                result.TotalCount = checkQuestionList.Count;
                // Paging uses the same 1-based arithmetic as above, applied to the loaded list.
                var finalList = checkQuestionList
                    .Skip((pageFilter.PageIndex - 1) * pageFilter.Limit)
                    .Take(pageFilter.Limit).ToList();
                result.Data = finalList;
            });
        }
    }
}

/*
 * Builds one read-only summary of a safety check and its rectification work from a single filter
 * rule, returned as a T_BS_SAFE_CHECK_SUM_ALL. The rule named "ID" carries two Guids joined by an
 * underscore: a check ID and a submit ID, and either half may be empty. With a check ID, the
 * method loads the check record, its child lists, its checklist rows, the rows with problems and
 * the two approvals. With only a submit ID, it builds problem rows in memory from the risk
 * submission content. A submit ID also attaches rectification records with their files and
 * approvals. Every user ID met along the way is gathered, loaded once with signature files, and
 * bound back onto the objects that refer to it.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.ApiModel.BS;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险隐患分析管控API服务
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 查询单个数据
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSum")]
        public JsonActionResult<T_BS_SAFE_CHECK_SUM_ALL> GetSum([FromBody] KeywordFilter filter)
        {
            // Every validation failure below is raised as an exception inside the lambda given to
            // SafeExecute, so how a bad request reaches the caller depends on SafeExecute.
            return SafeExecute(() =>
            {

                // A missing or empty rule list is rejected before any parsing or database access
                // happens.
                if ((filter.FilterGroup.Rules == null || !filter.FilterGroup.Rules.Any()))
                {
                    throw new Exception("获取参数有误！");
                }
                string strID = string.Empty;
                // Each rule whose Field is exactly "ID" overwrites strID. If several rules match,
                // the last one wins, and a rule named "id" in another case is ignored.
                foreach (var rul in filter.FilterGroup.Rules)
                {
                    if (rul.Field == "ID")
                    {
                        strID = rul.Value.ToString();
                    }
                }
                // Having no "ID" rule, or one whose value converts to an empty string, counts as
                // bad input.
                if (string.IsNullOrEmpty(strID))
                {
                    throw new Exception("获取参数有误！");
                }
                // The value must split into exactly two parts. "a_b" passes, while "a" or "a_b_c"
                // is rejected. An empty half is allowed, so "_" followed by a Guid means no check
                // ID and a submit ID only.
                var arrID = strID.Split('_');
                if (arrID.Length != 2)
                {
                    throw new Exception("获取参数有误！");
                }
                Guid checkID = Guid.Empty;
                Guid submitID = Guid.Empty;
                // An empty half leaves its Guid at Guid.Empty, and that value later picks the
                // branch. A non-empty half that is not a valid Guid makes the constructor throw,
                // and that error is replaced here with a generic message.
                try
                {
                    if (!string.IsNullOrEmpty(arrID[0]))
                    {
                        checkID = new Guid(arrID[0]);
                    }
                    if (!string.IsNullOrEmpty(arrID[1]))
                    {
                        submitID = new Guid(arrID[1]);
                    }
                }
                catch
                {
                    throw new Exception("获取传参有误！");
                }
                // retSum is filled step by step. listAllUserID gathers every user referenced
                // anywhere, so that names and signature files can be fetched in one query at the
                // end instead of once per object.
                T_BS_SAFE_CHECK_SUM_ALL retSum = new T_BS_SAFE_CHECK_SUM_ALL();
                List<Guid> listAllUserID = new List<Guid>();
                //1.排查记录主表信息
                if (checkID != Guid.Empty)
                {
                    // The check is loaded with its type and type level. Its areas, projects,
                    // categories and files are each queried by SAFE_CHECK_ID and assigned only
                    // when the query returns rows, so an empty set leaves those navigations as the
                    // entity already had them.
                    var safecheck = GetEntity<T_BS_SAFE_CHECK>(checkID, new string[] { "Nav_CheckType", "Nav_CheckTypeLevel" });
                    var ListCheckRiskArea = GetEntities<T_BS_SAFE_CHECK_RISK_AREA>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_RiskArea" });
                    var ListCheckProject = GetEntities<T_BS_SAFE_CHECK_PROJECT>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_CheckProject" });
                    var ListCheckProjectCategory = GetEntities<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_CheckProjectCategory" });
                    var ListFiles = GetEntities<T_BS_SAFE_CHECK_FILE>(e => e.SAFE_CHECK_ID == safecheck.ID, null, new string[] { "Nav_ImgFile.Nav_File" });
                    if (ListCheckRiskArea != null && ListCheckRiskArea.Any())
                    {
                        safecheck.Nav_ListCheckRiskArea = ListCheckRiskArea.ToList();
                    }
                    if (ListCheckProject != null && ListCheckProject.Any())
                    {
                        safecheck.Nav_ListCheckProject = ListCheckProject.ToList();
                    }
                    if (ListCheckProjectCategory != null && ListCheckProjectCategory.Any())
                    {
                        safecheck.Nav_ListCheckProjectCategory = ListCheckProjectCategory.ToList();
                    }
                    if (ListFiles != null && ListFiles.Any())
                    {
                        safecheck.Nav_Files = ListFiles.ToList();
                    }
                    // The level's enum entry is fetched on its own and only when both the level ID
                    // on the check and the enum ID on the level have values.
                    if (safecheck.CHECK_TYPE_LEVEL_ID.HasValue && safecheck.Nav_CheckTypeLevel.CheckLevel_ENUMS_ID.HasValue)
                    {
                        safecheck.Nav_CheckTypeLevel.Nav_Enums = GetEntity<T_FM_ENUMS>(safecheck.Nav_CheckTypeLevel.CheckLevel_ENUMS_ID.Value);
                    }
                    retSum.Nav_SafeCheck = safecheck;
                    //2.安全排查记录的详细表信息
                    var ListSafeCheckDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == checkID,
                        null, new string[] { "Nav_ListCheckDetailUser", "Nav_CheckArea", "Nav_CheckProject", "Nav_CheckProjectCategory" }).OrderBy(e => e.ROW_NO);
                    // Checklist rows come ordered by ROW_NO, and that order carries into both the
                    // full list and the problem list built from it.
                    if (ListSafeCheckDetail != null && ListSafeCheckDetail.Any())
                    {
                        retSum.Nav_ListSafeCheckDetail = ListSafeCheckDetail.ToList();
                        foreach (var item in retSum.Nav_ListSafeCheckDetail)
                        {
                            if (item.Nav_ListCheckDetailUser != null && item.Nav_ListCheckDetailUser.Any())
                            {
                                // Each row's users are ordered by ISMAINCHECK descending, so main
                                // checkers (true) come before the others. Each user ID joins the
                                // shared list only if it is not already there.
                                item.Nav_ListCheckDetailUser = item.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                                foreach (var itemU in item.Nav_ListCheckDetailUser)
                                {
                                    if (!listAllUserID.Contains(itemU.USER_ID))
                                    {
                                        listAllUserID.Add(itemU.USER_ID);
                                    }
                                }
                            }
                        }
                    }
                    //3.获取排查上报审批信息
                    if (safecheck.APPROVE_ID.HasValue)
                    {
                        // The report approval's nodes are sorted by NUM to give the approval
                        // order. Every approver ID is appended without a duplicate check, because
                        // duplicates are collapsed by Distinct before the user query.
                        var approve = GetEntity<T_PF_APPROVE>(safecheck.APPROVE_ID.Value, new string[] { "Nav_ApproveDetails" });
                        approve.Nav_ApproveDetails = approve.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();
                        retSum.Nav_ApproveApply = approve;
                        var listApproveDetailsID = approve.Nav_ApproveDetails.Where(e => e.APPROVE_USER_ID.HasValue)
                            .Select(e => e.APPROVE_USER_ID.Value);
                        listAllUserID.AddRange(listApproveDetailsID);
                    }

                    //3.安全排查记录的清单内容表信息
                    List<Guid> listDetailUserID = new List<Guid>();
                    // This pass appends every row's user IDs again. listDetailUserID is replaced
                    // for each row, and the repeated IDs are removed later by Distinct.
                    if (retSum.Nav_ListSafeCheckDetail != null && retSum.Nav_ListSafeCheckDetail.Any())
                    {
                        foreach (var item in retSum.Nav_ListSafeCheckDetail)
                        {
                            if (item.Nav_ListCheckDetailUser != null && item.Nav_ListCheckDetailUser.Any())
                            {
                                listDetailUserID = item.Nav_ListCheckDetailUser.Select(e => e.USER_ID).ToList();
                                listAllUserID.AddRange(listDetailUserID);
                            }
                        }
                        // A row counts as a problem when its numeric CHECKRESULT is greater than
                        // the "no problem found" enum value. Problem rows are then ordered by
                        // ADDRESS. The list holds the same row objects as Nav_ListSafeCheckDetail,
                        // so anything attached to a problem row is visible through both lists.
                        retSum.Nav_ListSafeCheckDetailRisk = retSum.Nav_ListSafeCheckDetail.Where(e => e.CHECKRESULT > (int)MS.Domain.Enums.CHECKRESULTEnum.未发现问题).OrderBy(e => e.ADDRESS).ToList();
                    }
                    //4.安全排查记录的清单里有问题的问题详细
                    if (retSum.Nav_ListSafeCheckDetailRisk != null && retSum.Nav_ListSafeCheckDetailRisk.Any())
                    {
                        // Issues for the whole check are loaded once, skipping any whose
                        // SAFE_CHECK_QUESTION_ID equals this fixed Guid. Each problem row then
                        // takes its own issues by SAFE_CHECK_DETAIL_ID.
                        Guid guidWu = new Guid("55555555-5555-5555-5555-555555555555");
                        var listDetailRiskQuestion = GetEntities<T_BS_SAFE_CHECK_DETAIL_QUESTION>(e => e.SAFE_CHECK_ID == checkID && e.SAFE_CHECK_QUESTION_ID != guidWu, null, new string[] { "Nav_Question" });
                        //提交ID为空,是原始数据清单(还未提交清单的)
                        if (submitID == Guid.Empty)
                        {
                            // With no submit ID, causes come from the checklist's own cause table.
                            // They are queried once for all problem-row IDs and split per row in
                            // memory, so a row with no causes gets an empty list.
                            IEnumerable<Guid> listDetailRiskID = retSum.Nav_ListSafeCheckDetailRisk.Select(e => e.ID);
                            if (listDetailRiskID != null && listDetailRiskID.Any())
                            {
                                var listDetailRiskReason = GetEntities<T_BS_SAFE_CHECK_DETAIL_REASON>(e => listDetailRiskID.Contains(e.CHECK_DETAIL_ID), null, new string[] { "Nav_RiskReason" });
                                foreach (var item in retSum.Nav_ListSafeCheckDetailRisk)
                                {
                                    item.Nav_ListCheckDetailReason = listDetailRiskReason.Where(e => e.CHECK_DETAIL_ID == item.ID).ToList();
                                    // Issues are assigned only when at least one was loaded.
                                    // Otherwise each row keeps Nav_ListCheckDetailQuestion as it
                                    // was loaded.
                                    if (listDetailRiskQuestion != null && listDetailRiskQuestion.Any())
                                    {
                                        item.Nav_ListCheckDetailQuestion = listDetailRiskQuestion.Where(e => e.SAFE_CHECK_DETAIL_ID == item.ID).ToList();
                                    }
                                }
                            }
                        }
                        else
                        {
                            //反之，提交ID为有效值，清单明细从风险上报表获取
                            var listSubmitContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.SAFE_CHECK_ID == checkID, null, new string[] { "Nav_ListRiskQuestionReason.Nav_RiskReason" });
                            // With a submit ID, submission content is loaded by check ID and
                            // matched to each problem row through SAFE_CHECK_DETAIL_ID, taking the
                            // first match. A row with no matching content keeps its own address,
                            // and this branch attaches no causes or issues to it.
                            foreach (var item in retSum.Nav_ListSafeCheckDetailRisk)
                            {
                                var submitContent = listSubmitContent.FirstOrDefault(e => e.SAFE_CHECK_DETAIL_ID == item.ID);
                                if (submitContent != null)
                                {
                                    // The submitted address replaces the row's address. The
                                    // ADDRESS sort of the problem list was done earlier, so the
                                    // list order still follows the addresses the rows had before
                                    // this overwrite.
                                    item.ADDRESS = submitContent.ADDRESS;
                                    // Causes are taken from the submission only when it carries
                                    // at least one; a submitted row with no causes keeps its
                                    // original causes. Issues are attached either way.
                                    if (submitContent.Nav_ListRiskQuestionReason != null && submitContent.Nav_ListRiskQuestionReason.Count > 0)
                                    {
                                        // The submitted causes are turned into cause objects built
                                        // in memory for the response. They carry the row's ID as
                                        // CHECK_DETAIL_ID, so consumers see the same shape as in
                                        // the no-submit branch.
                                        var detailReasons = new List<T_BS_SAFE_CHECK_DETAIL_REASON>();
                                        foreach (var itemQuestion in submitContent.Nav_ListRiskQuestionReason)
                                        {
                                            detailReasons.Add(new T_BS_SAFE_CHECK_DETAIL_REASON
                                            {
                                                CHECK_DETAIL_ID = item.ID,
                                                RISK_REASON_ID = itemQuestion.RISK_REASON_ID,
                                                Nav_RiskReason = itemQuestion.Nav_RiskReason ?? null,
                                            });
                                        }
                                        item.Nav_ListCheckDetailReason = detailReasons;
                                    }
                                    if (listDetailRiskQuestion != null && listDetailRiskQuestion.Any())
                                    {
                                        item.Nav_ListCheckDetailQuestion = listDetailRiskQuestion.Where(e => e.SAFE_CHECK_DETAIL_ID == item.ID).ToList();
                                    }
                                }
                            }
                        }
                    }
                    //5.安全排查纠正验收审批
                    if (safecheck.APPROVE_CHECKAUDIT_ID.HasValue)
                    {
                        // The corrective acceptance approval is handled like the report approval:
                        // its nodes are sorted by NUM, it is stored on the result, and its
                        // approvers are appended for the user query.
                        var approve = GetEntity<T_PF_APPROVE>(safecheck.APPROVE_CHECKAUDIT_ID.Value, new string[] { "Nav_ApproveDetails" });
                        approve.Nav_ApproveDetails = approve.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();
                        retSum.Nav_ApproveCheck = approve;
                        var listApproveDetailsID = approve.Nav_ApproveDetails.Where(e => e.APPROVE_USER_ID.HasValue)
                            .Select(e => e.APPROVE_USER_ID.Value);
                        listAllUserID.AddRange(listApproveDetailsID);
                    }
                }
                else
                {
                    // With no check ID and no submit ID, nothing is loaded here, and the method
                    // returns an almost empty summary unless rectification data follows.
                    if (submitID != Guid.Empty)
                    {
                        //反之，检查ID为空传递，检查ID为无效值；提交ID有效值
                        var listSubmitContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == submitID, null, new string[] { "Nav_ListRiskQuestionReason.Nav_RiskReason", "Nav_Question" });
                        if (listSubmitContent != null && listSubmitContent.Any())
                        {
                            List<T_BS_SAFE_CHECK_DETAIL> listSafeCheckDetailRisk = new List<T_BS_SAFE_CHECK_DETAIL>();
                            foreach (var item in listSubmitContent)
                            {
                                // Each submission content row becomes a checklist-row object that
                                // reuses the content's ID and is marked with the problem result.
                                // Nav_ListSafeCheckDetail stays unset in this path, so the later
                                // checker binding and sign lists are skipped.
                                T_BS_SAFE_CHECK_DETAIL safeCheckDetailRisk = new T_BS_SAFE_CHECK_DETAIL();
                                safeCheckDetailRisk.ID = item.ID;
                                safeCheckDetailRisk.ORG_ID = item.ORG_ID;
                                safeCheckDetailRisk.RISK_AREA_ID = item.RISK_AREA_ID;
                                safeCheckDetailRisk.Nav_CheckArea = item.Nav_RiskArea;
                                safeCheckDetailRisk.CHECKCONTENT = item.CHECKCONTENT;
                                safeCheckDetailRisk.CHECKRESULT = (int)MS.Domain.Enums.CHECKRESULTEnum.问题;//添加排查结果风险状态
                                if (item.Nav_ListRiskQuestionReason != null && item.Nav_ListRiskQuestionReason.Any())
                                {
                                    List<T_BS_SAFE_CHECK_DETAIL_REASON> ListReason = new List<T_BS_SAFE_CHECK_DETAIL_REASON>();
                                    foreach (var itemReason in item.Nav_ListRiskQuestionReason)
                                    {
                                        // Each cause keeps the submission cause's own ID, and no
                                        // CHECK_DETAIL_ID is set on it.
                                        T_BS_SAFE_CHECK_DETAIL_REASON reason = new T_BS_SAFE_CHECK_DETAIL_REASON();
                                        reason.ID = itemReason.ID;
                                        reason.RISK_REASON_ID = itemReason.RISK_REASON_ID;
                                        reason.Nav_RiskReason = itemReason.Nav_RiskReason;
                                        ListReason.Add(reason);
                                    }
                                    safeCheckDetailRisk.Nav_ListCheckDetailReason = ListReason;
                                }
                                if (item.CHECK_QUESTION_ID.HasValue)
                                {
                                    List<T_BS_SAFE_CHECK_DETAIL_QUESTION> ListQuestion = new List<T_BS_SAFE_CHECK_DETAIL_QUESTION>();
                                    // A content row yields at most one issue. Its ID, detail ID
                                    // and check ID are all filled with the content row's ID.
                                    ListQuestion.Add(new T_BS_SAFE_CHECK_DETAIL_QUESTION
                                    {
                                        ID = item.ID,
                                        ORG_ID = item.ORG_ID,
                                        SAFE_CHECK_DETAIL_ID = item.ID,
                                        SAFE_CHECK_ID = item.ID,
                                        SAFE_CHECK_QUESTION_ID = item.CHECK_QUESTION_ID,
                                        Nav_Question = item.Nav_Question,
                                    });
                                    safeCheckDetailRisk.Nav_ListCheckDetailQuestion = ListQuestion;
                                }
                                safeCheckDetailRisk.QUESTION_LEVEL = item.QUESTION_LEVEL;
                                safeCheckDetailRisk.ADDRESS = item.ADDRESS;
                                listSafeCheckDetailRisk.Add(safeCheckDetailRisk);
                            }
                            // The problem list keeps the order the submission content was returned
                            // in. Unlike the check branch, no ADDRESS sort is applied here.
                            retSum.Nav_ListSafeCheckDetailRisk = listSafeCheckDetailRisk;
                        }
                    }

                }
                //整改记录及其附件、审批信息
                if (submitID != Guid.Empty)
                {
                    // Rectification records are read whenever a submit ID is given, in either
                    // branch. Each record brings its submission content and that content's
                    // department deal.
                    var listSubmitDeal = GetEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL>(e => e.RISK_SUBMIT_ID == submitID, null, new string[] { "Nav_SubmitContent.Nav_DepartmentDeal" });
                    if (listSubmitDeal != null && listSubmitDeal.Any())
                    {
                        //按整改记录ID获取附件
                        var listDealID = listSubmitDeal.Select(e => e.ID);
                        // Process photos and acceptance photos are each fetched in one query over
                        // the set of record IDs. Only file rows whose record ID has a value can
                        // match.
                        var listDealFile = GetEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID.HasValue && listDealID.Contains(e.RISK_SUBMIT_CONTENT_DEAL_ID.Value), null, new string[] { "Nav_ImgFile.Nav_File" });
                        var listDealFileAfter = GetEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID.HasValue && listDealID.Contains(e.RISK_SUBMIT_CONTENT_DEAL_ID.Value), null, new string[] { "Nav_ImgFile.Nav_File" });
                        // The result list is ordered by each record's submission content address,
                        // so every record is expected to have its Nav_SubmitContent loaded.
                        retSum.Nav_ListRiskSubmitContentDeal = listSubmitDeal.OrderBy(e => e.Nav_SubmitContent.ADDRESS).ToList();
                        // User IDs are added without duplicates. The actual dealer is added once
                        // DEALSITUATION numerically reaches Dealed. The dealer and the checker are
                        // added only when ISDEALSIGN or ISCHECKSIGN is set, so an unsigned role
                        // gets no name later.
                        foreach (var item in listSubmitDeal)
                        {
                            //收集去重的整改责任人员到列表
                            if (item.DEALSITUATION >= (int)MS.Domain.Enums.DealSituation.Dealed && item.ACTUAL_DEAL_USER_ID.HasValue
                                && !listAllUserID.Contains(item.ACTUAL_DEAL_USER_ID.Value))
                            {
                                listAllUserID.Add(item.ACTUAL_DEAL_USER_ID.Value);
                            }
                            if (item.ISDEALSIGN && item.DEAL_USER_ID.HasValue
                                && !listAllUserID.Contains(item.DEAL_USER_ID.Value))
                            {
                                listAllUserID.Add(item.DEAL_USER_ID.Value);
                            }
                            if (item.ISCHECKSIGN && item.CHECK_USER_ID.HasValue
                                && !listAllUserID.Contains(item.CHECK_USER_ID.Value))
                            {
                                listAllUserID.Add(item.CHECK_USER_ID.Value);
                            }

                            //绑定附件文件信息到整改明细
                            var listDealFileTemp = listDealFile.Where(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == item.ID);//整改过程图
                            // A record gets file lists only when matching files exist. Otherwise
                            // Nav_Files and Nav_FilesAfter are left untouched.
                            if (listDealFileTemp != null && listDealFileTemp.Any())
                            {
                                item.Nav_Files = listDealFileTemp.ToList();
                            }

                            var listDealFileTempAfter = listDealFileAfter.Where(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == item.ID);//验收复查图
                            if (listDealFileTempAfter != null && listDealFileTempAfter.Any())
                            {
                                item.Nav_FilesAfter = listDealFileTempAfter.ToList();
                            }
                        }
                        //绑定整改审核信息
                        var listApproveID = retSum.Nav_ListRiskSubmitContentDeal.Where(e => e.APPROVE_ID.HasValue).
                            Select(e => e.APPROVE_ID.Value);
                        // All rectification approvals are loaded in one query. Their nodes are
                        // sorted by NUM, and each node's approver is added to the shared list if
                        // not already present.
                        if (listApproveID != null && listApproveID.Any())
                        {
                            var listApprove = GetEntities<T_PF_APPROVE>(e => listApproveID.Contains(e.ID), null, new string[] { "Nav_ApproveDetails" });
                            foreach (var item in listApprove)
                            {
                                item.Nav_ApproveDetails = item.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();
                                foreach (var itemU in item.Nav_ApproveDetails)
                                {
                                    if (itemU.APPROVE_USER_ID.HasValue && !listAllUserID.Contains(itemU.APPROVE_USER_ID.Value))
                                    {
                                        listAllUserID.Add(itemU.APPROVE_USER_ID.Value);
                                    }
                                }
                            }
                            //绑定审批信息到风险审批明细
                            foreach (var item in retSum.Nav_ListRiskSubmitContentDeal)
                            {
                                if (item.APPROVE_ID.HasValue)
                                {
                                    // A record gets the approval whose ID matches its APPROVE_ID.
                                    // If no approval matches, Nav_ApproveCheckAudit keeps whatever
                                    // value it had.
                                    var itemApprove = listApprove.FirstOrDefault(e => e.ID == item.APPROVE_ID.Value);
                                    if (itemApprove != null)
                                    {
                                        item.Nav_ApproveCheckAudit = itemApprove;
                                    }
                                }
                            }
                        }
                    }
                }
                //6.单独获取用户姓名和手写签名
                if (listAllUserID != null && listAllUserID.Any())
                {
                    // Distinct collapses the duplicates appended by the AddRange steps above. For
                    // example, a checker listed on two rows and on the report approval ends up as
                    // one ID.
                    listAllUserID = listAllUserID.Distinct().ToList();
                }
                IEnumerable<T_FM_USER> ListUser = null;
                // With no user IDs, ListUser stays null and every name and signature binding below
                // is skipped.
                if (listAllUserID.Count > 0)
                {
                    ListUser = GetEntities<T_FM_USER>(e => listAllUserID.Contains(e.ID), null, new string[] { "Nav_UserSignFiles.Nav_ImgFile.Nav_File" });
                }
                if (ListUser != null && ListUser.Any())
                {
                    //审批整改审批绑定用户角色信息
                    if (retSum.Nav_ApproveApply != null && retSum.Nav_ApproveApply.Nav_ApproveDetails != null && retSum.Nav_ApproveApply.Nav_ApproveDetails.Any())
                    {
                        foreach (var item in retSum.Nav_ApproveApply.Nav_ApproveDetails)
                        {
                            // Nodes still in the Wait state get no approver bound. Only nodes that
                            // have moved past waiting show a name and signature.
                            if (item.NODE_APPROVE_STATUS == (int)EnumApproveNodeStatus.Wait)
                            {
                                continue;
                            }
                            var user = ListUser.FirstOrDefault(e => e.ID == item.APPROVE_USER_ID);
                            if (user != null)
                            {
                                item.Nav_ApproveUser = user;
                            }
                        }
                    }
                    //检查项详情问题按 检查人员基础数据绑定
                    if (retSum.Nav_ListSafeCheckDetail != null && retSum.Nav_ListSafeCheckDetail.Any())
                    {
                        // Every checklist user gets Nav_User when a match is loaded. The
                        // apply-sign list takes each distinct user whose SAFECHECKSTATE has a
                        // value at or above NoStart, in first-seen order. A user ID with no loaded
                        // record is still marked as seen, so it is never added later.
                        List<T_FM_USER> listApplyUser = new List<T_FM_USER>();
                        List<Guid> listApplyUserID = new List<Guid>();
                        foreach (var item in retSum.Nav_ListSafeCheckDetail)
                        {
                            if (item.Nav_ListCheckDetailUser != null && item.Nav_ListCheckDetailUser.Any())
                            {
                                foreach (var itemU in item.Nav_ListCheckDetailUser)
                                {
                                    var itemUser = ListUser.FirstOrDefault(e => e.ID == itemU.USER_ID);
                                    if (itemUser != null)
                                    {
                                        itemU.Nav_User = itemUser;
                                    }
                                    if (itemU.SAFECHECKSTATE.HasValue && itemU.SAFECHECKSTATE.Value >= (int)SafeCheckDetailUserState.NoStart && !listApplyUserID.Contains(itemU.USER_ID))
                                    {
                                        listApplyUserID.Add(itemU.USER_ID);
                                        if (itemUser != null)
                                        {
                                            listApplyUser.Add(itemUser);
                                        }
                                    }

                                }
                            }
                        }
                        retSum.Nav_ListApplySign = listApplyUser;
                    }

                    //检查项详情问题按 检查人员基础数据绑定
                    if (retSum.Nav_ListSafeCheckDetail != null && retSum.Nav_ListSafeCheckDetail.Any())
                    {
                        // The check-sign list takes each distinct user with ISCHECK set, in
                        // first-seen order. Because each row's users were sorted with main
                        // checkers first, a main checker appears before the others from the same
                        // row.
                        List<T_FM_USER> listCheckUser = new List<T_FM_USER>();
                        List<Guid> listCheckUserID = new List<Guid>();
                        foreach (var item in retSum.Nav_ListSafeCheckDetail)
                        {
                            if (item.Nav_ListCheckDetailUser != null && item.Nav_ListCheckDetailUser.Any())
                            {
                                foreach (var itemU in item.Nav_ListCheckDetailUser)
                                {
                                    if (itemU.ISCHECK && !listCheckUserID.Contains(itemU.USER_ID))
                                    {
                                        listCheckUserID.Add(itemU.USER_ID);
                                        var itemUser = ListUser.FirstOrDefault(e => e.ID == itemU.USER_ID);
                                        if (itemUser != null)
                                        {
                                            listCheckUser.Add(itemUser);
                                        }
                                    }
                                }
                            }
                        }
                        retSum.Nav_ListCheckSign = listCheckUser;
                    }
                    //审批整改审批绑定用户角色信息
                    if (retSum.Nav_ApproveCheck != null && retSum.Nav_ApproveCheck.Nav_ApproveDetails != null && retSum.Nav_ApproveCheck.Nav_ApproveDetails.Any())
                    {
                        // The acceptance approval follows the same rule as the report approval:
                        // waiting nodes are skipped and the other nodes get their approver.
                        foreach (var item in retSum.Nav_ApproveCheck.Nav_ApproveDetails)
                        {
                            if (item.NODE_APPROVE_STATUS == (int)EnumApproveNodeStatus.Wait)
                            {
                                continue;
                            }
                            var user = ListUser.FirstOrDefault(e => e.ID == item.APPROVE_USER_ID);
                            if (user != null)
                            {
                                item.Nav_ApproveUser = user;
                            }
                        }
                    }
                    //风险整改信息绑定用户姓名
                    if (retSum.Nav_ListRiskSubmitContentDeal != null && retSum.Nav_ListRiskSubmitContentDeal.Any())
                    {
                        // Role names are bound when the record is dealt (at least Dealed, not
                        // Reject, with an actual dealer ID) or when either sign flag is set.
                        foreach (var item in retSum.Nav_ListRiskSubmitContentDeal)
                        {
                            //按各角色状态绑定用户姓名
                            if ((item.DEALSITUATION >= (int)MS.Domain.Enums.DealSituation.Dealed &&
                                item.DEALSITUATION != (int)MS.Domain.Enums.DealSituation.Reject
                                && item.ACTUAL_DEAL_USER_ID.HasValue)
                                || item.ISDEALSIGN || item.ISCHECKSIGN)
                            {
                                // The actual dealer is looked up whichever part of the condition
                                // matched. For example, with ISDEALSIGN set and DEALSITUATION
                                // below Dealed, the lookup finds a user only if that ID was
                                // gathered by another step.
                                var userDealAct = ListUser.FirstOrDefault(e => e.ID == item.ACTUAL_DEAL_USER_ID);
                                if (userDealAct != null)
                                {
                                    item.Nav_UserActualDeal = userDealAct;
                                }
                                if (item.ISDEALSIGN)
                                {
                                    var userDeal = ListUser.FirstOrDefault(e => e.ID == item.DEAL_USER_ID);
                                    if (userDeal != null)
                                    {
                                        item.Nav_UserDeal = userDeal;
                                    }
                                }
                                if (item.ISCHECKSIGN)
                                {
                                    var userCheck = ListUser.FirstOrDefault(e => e.ID == item.CHECK_USER_ID);
                                    if (userCheck != null)
                                    {
                                        item.Nav_UserCheck = userCheck;
                                    }
                                }
                            }


                            // Each record with an APPROVE_ID gets approvers on its non-waiting
                            // approval nodes, which were already sorted by NUM.
                            if (item.APPROVE_ID.HasValue
                                && item.Nav_ApproveCheckAudit.Nav_ApproveDetails != null
                                && item.Nav_ApproveCheckAudit.Nav_ApproveDetails.Any())
                            {
                                foreach (var itemA in item.Nav_ApproveCheckAudit.Nav_ApproveDetails)
                                {
                                    if (itemA.NODE_APPROVE_STATUS == (int)EnumApproveNodeStatus.Wait)
                                    {
                                        continue;
                                    }
                                    //绑定审批人信息
                                    var user = ListUser.FirstOrDefault(e => e.ID == itemA.APPROVE_USER_ID);
                                    if (user != null)
                                    {
                                        itemA.Nav_ApproveUser = user;
                                    }
                                }
                            }
                        }
                    }
                    //审批整改审批绑定用户角色信息
                    if (retSum.Nav_ApproveRisk != null && retSum.Nav_ApproveRisk.Nav_ApproveDetails != null && retSum.Nav_ApproveRisk.Nav_ApproveDetails.Any())
                    {
                        //审批绑定审批人信息
                        foreach (var item in retSum.Nav_ApproveRisk.Nav_ApproveDetails)
                        {
                            // Nav_ApproveRisk follows the same node rule as the other approvals:
                            // waiting nodes are skipped, and the others get their approver when
                            // that user was loaded.
                            if (item.NODE_APPROVE_STATUS == (int)EnumApproveNodeStatus.Wait)
                            {
                                continue;
                            }
                            var user = ListUser.FirstOrDefault(e => e.ID == item.APPROVE_USER_ID);
                            if (user != null)
                            {
                                item.Nav_ApproveUser = user;
                            }
                        }
                    }
                }
                // The assembled summary is returned whether or not any part was found. Sections
                // with no data stay null or keep their default values.
                return retSum;
            });
        }
    }
}

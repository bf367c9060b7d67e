/*
 * Loads one safety check and prepares it for display for two POST endpoints, and
 * GetCheckInfo034ShowPrint also keeps one signature per signer, reloads the detail lines with
 * project and question navigation, and attaches each line's files. Both endpoints run inside
 * SafeExecute and load the check with GetEntity. They then make follow-up queries for the
 * detail-user join rows and their user records, using one org-scoped filter whose field projection
 * is swapped between queries, and join the results onto the detail lines in memory. Enum codes
 * become description text, and detail lines, approval steps and checker lists are sorted before
 * the check is returned.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api;

public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
{
    /// <summary>
    /// 根据检查Id查询检查信息表(多个)
    /// </summary>
    /// <param name="filter">过滤器，用于传入检查查询条件</param>
    /// <returns>安全检查任务信息</returns>
    [HttpPost]
    [Route("GetCheckInfo034ShowPrint")]
    public JsonActionResult<T_BS_SAFE_CHECK> GetCheckInfo034ShowPrint([FromBody] KeywordFilter filter)
    {
        // The lambda's work runs inside SafeExecute, and its return value becomes the result of
        // the JsonActionResult.
        return SafeExecute(() =>
        {
            // Only the first rule is inspected: if that rule is an ID rule with an empty value, no
            // query is run and null is returned. An empty rule list skips this test and goes on to
            // the lookup.
            if (filter.FilterGroup.Rules.Count > 0 &&
                filter.FilterGroup.Rules.ToList()[0].Field == "ID" &&
                filter.FilterGroup.Rules.ToList()[0].Value.ToString() == "")
                return null;
            //安全检查信息
            var result = GetEntity(null, filter);
            //检查人签名去重
            if (result.Nav_ListCheckUserSign != null && result.Nav_ListCheckUserSign.Any())
            {
                // Keeps one signature per signer: once the list is sorted newest first, the first
                // row seen for each SUSER_ID wins. For example, if user A has rows created at
                // times 1 and 2, only the time-2 row is kept.
                var userSignlist = new List<T_BS_SAFE_CHECK_USERSIGN>();
                var userSignids = new List<Guid>();
                // This descending sort must run before the loop, because the loop keeps the first
                // occurrence of each signer.
                result.Nav_ListCheckUserSign = result.Nav_ListCheckUserSign.OrderByDescending(e => e.CREATE_TIME).ToList();
                foreach (var i in result.Nav_ListCheckUserSign)
                    if (!userSignids.Contains(i.SUSER_ID))
                    {
                        userSignlist.Add(i);
                        userSignids.Add(i.SUSER_ID);
                    }
                result.Nav_ListCheckUserSign = userSignlist;
            }
            //检查明细
            result.Nav_ListSafeCheckDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(
                e => e.SAFE_CHECK_ID == result.ID, null,
                "Nav_CheckProject",
                "Nav_ListCheckDetailQuestion.Nav_Question").ToList();
            // This captures the IDs of the freshly reloaded detail lines, and it feeds the single
            // batched file query further down.
            var checkDetailIds = result.Nav_ListSafeCheckDetail.Select(i => i.ID).Distinct();
            //检查明细检查人员中间表
            var tempFilter = new BaseFilter(result.ORG_ID);
            // The projection limits the join rows to these columns. ISMAINCHECK is needed for the
            // main-checker-first sort at the end.
            tempFilter.SelectField = new List<string>()
            {
                "USER_ID",
                "SAFE_CHECK_DETAIL_ID",
                "SAFE_CHECK_ID",
                "ISMAINCHECK"
            };
            // All join rows for the whole check are read in one query, and they are split per
            // detail line below instead of querying each line.
            var CheDetailUsers = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(i => result.ID == i.SAFE_CHECK_ID, tempFilter);
            var cheDetailUsersIds = CheDetailUsers.Select(i => i.USER_ID).ToList().Distinct();
            // The same filter (same ORG_ID) is reused, and its projection is replaced so the user
            // query returns only the name and the signature image file paths.
            tempFilter.SelectField = new List<string>()
            {
                "Nav_UserSignFiles.Nav_ImgFile.Nav_File.FILE_PATH",
                "NAME"
            };
            var CheDetailUsersList = GetEntities<T_FM_USER>(i => cheDetailUsersIds.Contains(i.ID), tempFilter);
            foreach (var item in CheDetailUsers)
            {
                // A join row whose user is not found in the user query keeps a null Nav_User.
                item.Nav_User = CheDetailUsersList.FirstOrDefault(i => i.ID == item.USER_ID);
            }
            // Each detail line gets only the join rows whose SAFE_CHECK_DETAIL_ID matches its ID.
            // A line with no matching rows gets an empty list.
            foreach (var item in result.Nav_ListSafeCheckDetail)
                item.Nav_ListCheckDetailUser = CheDetailUsers.Where(i => i.SAFE_CHECK_DETAIL_ID == item.ID).ToList();

            //检查对象
            result.CHECKOBJECT_DESCRIPTION = result.CHECKOBJECT == null
                ? ""
                : ((BSMineTypeEnum)result.CHECKOBJECT.Value).GetDescription();
            //按照序列号排序
            result.Nav_ListSafeCheckDetail =
                result.Nav_ListSafeCheckDetail.OrderBy(e => e.ROW_NO).ToList();
            //合格照片
            var resultRes = GetEntities<T_BS_SAFE_CHECK_DETAIL_FILE>(e => checkDetailIds.Contains(e.SAFE_CHECK_DETAIL_ID), null,
                "Nav_ImgFile.Nav_File").ToList();
            // Starts as an empty list so that the per-line FindAll below gives each line an empty
            // file list when no files were found.
            List<T_BS_SAFE_CHECK_DETAIL_FILE> Files = new List<T_BS_SAFE_CHECK_DETAIL_FILE>();
            if (resultRes != null && resultRes.Count > 0 && resultRes != null && resultRes.Count > 0)
            {
                Files = resultRes.ToList();
            }
            // Enum descriptions are set only for codes greater than zero. A null or zero code
            // leaves the existing description field unchanged.
            foreach (var item in result.Nav_ListSafeCheckDetail)
            {
                //检查结果描述
                if (item.CHECKRESULT != null && item.CHECKRESULT > 0)
                    item.CHECKRESULT_DESCRIPTION =
                        ((CHECKRESULTEnum)item.CHECKRESULT.Value).GetDescription();
                //隐患等级描述
                if (item.QUESTION_LEVEL != null && item.QUESTION_LEVEL > 0)
                    item.QUESTION_LEVEL_DESCRIPTION =
                        ((BSQuestionLevelEnum)item.QUESTION_LEVEL.Value).GetDescription();
                // Files are loaded once for all detail lines and then handed out in memory by
                // SAFE_CHECK_DETAIL_ID.
                item.Nav_Files = Files.FindAll(e => e.SAFE_CHECK_DETAIL_ID == item.ID);
            }
            //审核步骤排序
            if (result.Nav_Approve != null && result.Nav_Approve.Nav_ApproveDetails != null)
            {
                // Approval steps are put in ascending NUM order so they display in step sequence.
                result.Nav_Approve.Nav_ApproveDetails =
                    result.Nav_Approve.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();
            }
            //检查人
            if (result != null && result.Nav_ListSafeCheckDetail != null && result.Nav_ListSafeCheckDetail.Count > 0)
            {
                foreach (var entity in result.Nav_ListSafeCheckDetail)
                {
                    // Lines without checkers are skipped, which leaves them with an empty list or
                    // null.
                    if (entity.Nav_ListCheckDetailUser == null || entity.Nav_ListCheckDetailUser.Count < 1) continue;
                    // Rows with the highest ISMAINCHECK value come first. Rows with equal values
                    // keep their previous order, because LINQ ordering is stable.
                    entity.Nav_ListCheckDetailUser = entity.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                }
            }
            return result;
        }, 0);
    }

    #region 查询任务详情

    /// <summary>
    /// 根据检查Id查询检查信息表(多个)
    /// </summary>
    /// <param name="filter">过滤器，用于传入检查查询条件</param>
    /// <returns>安全检查任务信息</returns>
    [HttpPost]
    [Route("GetCheckInfo")]
    public JsonActionResult<T_BS_SAFE_CHECK> GetCheckInfo([FromBody] KeywordFilter filter)
    {
        // Same flow as GetCheckInfo034ShowPrint, but with no signature dedup, no detail reload and
        // no file attachment.
        return SafeExecute(() =>
        {
            if (filter.FilterGroup.Rules.Count > 0 &&
                filter.FilterGroup.Rules.ToList()[0].Field == "ID" &&
                filter.FilterGroup.Rules.ToList()[0].Value.ToString() == "")
                return null;
            //安全检查信息
            var result = GetEntity(null, filter);
            // Works from the detail lines that GetEntity loaded with the filter, since this
            // endpoint does not reload them with extra navigation.
            var checkDetailIds = result.Nav_ListSafeCheckDetail.Select(i => i.ID).Distinct();
            //检查明细检查人员中间表
            var tempFilter = new BaseFilter(result.ORG_ID);
            // ISMAINCHECK must stay in this projection; the main-first ordering below sorts on it.
            tempFilter.SelectField = new List<string>()
            {
                "USER_ID",
                "SAFE_CHECK_DETAIL_ID",
                "SAFE_CHECK_ID",
                "ISMAINCHECK"
            };
            var CheDetailUsers = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(i => result.ID == i.SAFE_CHECK_ID, tempFilter);
            // Unlike the print endpoint, this list is not de-duplicated. A user who checks several
            // lines appears more than once, but the Contains lookup still returns each user record
            // once.
            var cheDetailUsersIds = CheDetailUsers.Select(i => i.USER_ID).ToList();
            tempFilter.SelectField = new List<string>()
            {
                "Nav_UserSignFiles.Nav_ImgFile.Nav_File.FILE_PATH",
                "NAME"
            };
            // Runs under the same ORG_ID as the join query, with the projection swapped to name
            // and signature file paths.
            var CheDetailUsersList = GetEntities<T_FM_USER>(i => cheDetailUsersIds.Contains(i.ID), tempFilter);
            foreach (var item in CheDetailUsers)
            {
                item.Nav_User = CheDetailUsersList.FirstOrDefault(i => i.ID == item.USER_ID);
            }
            // Join rows are grouped onto their detail lines by SAFE_CHECK_DETAIL_ID.
            foreach (var item in result.Nav_ListSafeCheckDetail)
                item.Nav_ListCheckDetailUser = CheDetailUsers.Where(i => i.SAFE_CHECK_DETAIL_ID == item.ID).ToList();
            //检查对象
            result.CHECKOBJECT_DESCRIPTION = result.CHECKOBJECT == null
                ? ""
                : ((BSMineTypeEnum)result.CHECKOBJECT.Value).GetDescription();
            //按照序列号排序
            result.Nav_ListSafeCheckDetail =
                result.Nav_ListSafeCheckDetail.OrderBy(e => e.ROW_NO).ToList();
            // Only the result and hazard-level descriptions are filled in here, and no files are
            // attached to the lines.
            foreach (var item in result.Nav_ListSafeCheckDetail)
            {
                //检查结果描述
                if (item.CHECKRESULT != null && item.CHECKRESULT > 0)
                    item.CHECKRESULT_DESCRIPTION =
                        ((CHECKRESULTEnum)item.CHECKRESULT.Value).GetDescription();
                //隐患等级描述
                if (item.QUESTION_LEVEL != null && item.QUESTION_LEVEL > 0)
                    item.QUESTION_LEVEL_DESCRIPTION =
                        ((BSQuestionLevelEnum)item.QUESTION_LEVEL.Value).GetDescription();
            }
            //审核步骤排序
            if (result.Nav_Approve != null && result.Nav_Approve.Nav_ApproveDetails != null)
            {
                // Approval steps are sorted in ascending NUM order.
                result.Nav_Approve.Nav_ApproveDetails =
                    result.Nav_Approve.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();
            }
            //检查人
            if (result != null && result.Nav_ListSafeCheckDetail != null && result.Nav_ListSafeCheckDetail.Count > 0)
            {
                // This sort reads ISMAINCHECK from the projected join rows, so that field must
                // stay in the first projection.
                foreach (var entity in result.Nav_ListSafeCheckDetail)
                {
                    if (entity.Nav_ListCheckDetailUser == null || entity.Nav_ListCheckDetailUser.Count < 1) continue;
                    entity.Nav_ListCheckDetailUser = entity.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                }
            }
            // Returns the check with its detail lines in ROW_NO order.
            return result;
        }, 0);
    }

    #endregion
}

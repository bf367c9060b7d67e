/*
 * Two POST endpoints load one safety check and return only the detail rows that the logged-in user
 * still has to check, with that user's detail-user entry moved to the front of each row and the
 * user's signature attached. GetUserCheckInfo loads the check through WitEntity with an adjusted
 * include list. GetUserCheckInfoBS034 accepts either a check-confirmation record ID or a check ID:
 * for a record it limits details to the record's detail IDs, and for an already confirmed record
 * it closes the user's pending notification and fails. Both run the same keep-and-reorder loop,
 * where a row in which the user is not the main checker is kept only once some main checker has
 * checked it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Utility;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Api;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查Api
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 获取检查明细
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [Route("GetUserCheckInfo")]
        [HttpPost]
        public JsonActionResult<T_BS_SAFE_CHECK> GetUserCheckInfo([FromBody] KeywordFilter filter)
        {
            // The approval navigations are removed and the detail-user, detail-question and
            // approval-template chains are added, so the loaded entity carries every navigation
            // that the loop below reads.
            filter.Include.Remove("Nav_ApproveDetails");
            filter.Include.Remove("Nav_ApproveDetails.Nav_ApproveUser");
            filter.Include.Remove("Nav_ApproveCheckAuditDetails");
            filter.Include.Remove("Nav_ApproveCheckAuditDetails.Nav_ApproveUser");
            filter.Include.Add("Nav_ListSafeCheckDetail.Nav_ListCheckDetailUser.Nav_User");
            filter.Include.Add("Nav_ListSafeCheckDetail.Nav_ListCheckDetailQuestion.Nav_Question");
            filter.Include.Add("Nav_ApproveTemp");
            // result.Data is used below with no null check, so the filter must match an existing
            // check.
            var result = this.WitEntity(null, filter);
            // UserID.Value throws when the session has no user ID, and the user entity is used
            // without a null check.
            T_FM_USER user = this.GetEntity<T_FM_USER>(e => e.ID == Infrastructure.Api.AppContext.CurrentSession.UserID.Value, "Nav_UserSignFiles.Nav_ImgFile.Nav_File");
            //检查人签名
            if (user.Nav_UserSignFiles.Count > 0)
            {
                // The signature row is built in memory from the user's first signature file and is
                // only attached to the returned entity; nothing is saved here.
                T_BS_SAFE_CHECK_USERSIGN signownuser = new T_BS_SAFE_CHECK_USERSIGN();
                signownuser.ID = Guid.NewGuid();
                signownuser.SAFE_CHECK_ID = result.Data.ID;
                signownuser.Nav_User = user;
                signownuser.SUSER_ID = user.ID;
                signownuser.Nav_ImgFile = user.Nav_UserSignFiles[0].Nav_ImgFile;
                signownuser.IMG_FILE_ID = signownuser.Nav_ImgFile.ID;
                // The list is created only if the check came back without one, so any signatures
                // already loaded are kept.
                if (result.Data.Nav_ListCheckUserSign == null)
                {
                    result.Data.Nav_ListCheckUserSign = new List<T_BS_SAFE_CHECK_USERSIGN>();
                }
                result.Data.Nav_ListCheckUserSign.Add(signownuser);
            }

            //检查明细
            var listDetail = result.Data.Nav_ListSafeCheckDetail;
            var LoginUserId = Infrastructure.Api.AppContext.CurrentSession.UserID.Value;

            List<T_BS_SAFE_CHECK_DETAIL> rdetils = new List<T_BS_SAFE_CHECK_DETAIL>();
            T_BS_SAFE_CHECK_DETAIL_USER detailuser = null;
            T_BS_SAFE_CHECK_DETAIL_USER defaultuser = null;
            List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUserSorted = null;
            // Rows without an unchecked entry for the login user are dropped. A non-main checker's
            // row is also dropped until some main checker's entry has ISCHECK set.
            foreach (var detail in listDetail)
            {
                // FirstOrDefault picks the user's first unchecked entry, so a user listed twice on
                // one row is matched only once.
                detailuser = detail.Nav_ListCheckDetailUser.FirstOrDefault(e => !e.ISCHECK && e.USER_ID == LoginUserId);
                if (detailuser != null)
                {
                    if (!detailuser.ISMAINCHECK)
                    {
                        // defaultuser is only tested for existence; it is not used after the
                        // continue check.
                        defaultuser = detail.Nav_ListCheckDetailUser.FirstOrDefault(e => e.ISCHECK && e.ISMAINCHECK);
                        if (defaultuser == null)
                        {
                            continue;
                        }
                    }
                    // Readable descriptions are filled only for result codes above the no-problem
                    // value. A null or zero question level yields an empty string rather than an
                    // enum description.
                    if (detail.CHECKRESULT != null && detail.CHECKRESULT > (int)CHECKRESULTEnum.未发现问题)
                    {
                        detail.CHECKRESULT_DESCRIPTION = ((CHECKRESULTEnum)detail.CHECKRESULT.Value).GetDescription();
                        detail.QUESTION_LEVEL_DESCRIPTION = (detail.QUESTION_LEVEL == null || detail.QUESTION_LEVEL == 0) ? "" : ((BSQuestionLevelEnum)detail.QUESTION_LEVEL.Value).GetDescription();
                    }
                    // The matched entry goes first and the rest keep their order. For example,
                    // users [A, B(login), C] become [B, A, C].
                    listDetailUserSorted = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
                    listDetailUserSorted.Add(detailuser);
                    foreach (var item in detail.Nav_ListCheckDetailUser)
                    {
                        if (item.ID != detailuser.ID)
                        {
                            listDetailUserSorted.Add(item);
                        }
                    }
                    detail.Nav_ListCheckDetailUser = listDetailUserSorted;
                    rdetils.Add(detail);
                }
            }
            // The response's detail list is replaced by the filtered rows; the skipped rows are
            // not returned.
            result.Data.Nav_ListSafeCheckDetail = rdetils;
            return result;
        }

        /// <summary>
        /// 获取检查或整改明细
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [Route("GetUserCheckInfoBS034")]
        [HttpPost]
        public JsonActionResult<T_BS_SAFE_CHECK> GetUserCheckInfoBS034([FromBody] KeywordFilter filter)
        {
            // Every include starting with "Nav_List" is removed, because those collections are
            // loaded by separate queries below. The i-- keeps adjacent matches from being skipped:
            // with [Nav_ListA, Nav_ListB, Nav_X], removing index 0 shifts Nav_ListB into index 0,
            // and it is checked next.
            var includefields = filter.Include.ToList();
            for (int i = 0; i < includefields.Count; i++)
            {
                if (includefields[i].StartsWith("Nav_List"))
                {
                    includefields.RemoveAt(i);
                    i--;
                }
            }
            filter.Include = includefields;
            filter.IgnoreDataRule = true;
            return SafeExecute(() =>
            {
                // RecordID comes from the first rule whose field is "ID". It stays Guid.Empty when
                // there is no such rule, and new Guid throws if the value is not a GUID string.
                Guid RecordID = Guid.Empty;
                foreach (var rule in filter.FilterGroup.Rules)
                {
                    if (rule.Field == "ID")
                    {
                        RecordID = new Guid(rule.Value.ToString());
                        break;
                    }
                }
                T_BS_SAFE_CHECK result = null;
                var LoginUserId = Infrastructure.Api.AppContext.CurrentSession.UserID.Value;
                // Whether a confirmation record exists with this ID decides if the ID names a
                // record or the check itself.
                var checkrecord = this.GetEntity<T_BS_SAFE_CHECK_RECORD>(RecordID);
                if (checkrecord == null)
                {
                    // The related collections are queried by SAFE_CHECK_ID, because their includes
                    // were stripped above. The details come from CombinNav keyed by the check ID.
                    result = this.GetEntity<T_BS_SAFE_CHECK>(null, filter);
                    result.Nav_ListCheckRiskArea = this.GetEntities<T_BS_SAFE_CHECK_RISK_AREA>(e => e.SAFE_CHECK_ID == result.ID, include: "Nav_RiskArea").ToList();
                    result.Nav_ListCheckProject = this.GetEntities<T_BS_SAFE_CHECK_PROJECT>(e => e.SAFE_CHECK_ID == result.ID, include: "Nav_CheckProject").ToList();
                    result.Nav_ListCheckProjectCategory = this.GetEntities<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(e => e.SAFE_CHECK_ID == result.ID, include: "Nav_CheckProjectCategory").ToList();
                    result.Nav_ListSafeCheckDetail = CombinNav(result.ID);
                    if ((result.Nav_ListSafeCheckDetail == null) || (!result.Nav_ListSafeCheckDetail.Any()))
                    {
                        // A check with no details is treated as an error.
                        throw new Exception("获取检查明细失败");
                    }
                }
                else
                {
                    // The notification is committed before the exception is thrown, so it stays
                    // marked as handled and re-coded to BS034_VIEW even though the call fails.
                    if (checkrecord.ISCHECK)
                    {
                        // 通知结束
                        var task = this.GetEntity<T_FM_NOTIFICATION_TASK>(e => e.NOTICE_STATUS == (int)FMNoticeStatusEnum.Untreated && e.SOURCE_DATA_ID == RecordID && e.USER_ID == LoginUserId && e.SOURCE_FORMCODE == "BS034");
                        if (task != null)
                        {
                            task.NOTICE_STATUS = (int)FMNoticeStatusEnum.Normal;
                            task.TASK_DT = DateTime.Now;
                            task.SOURCE_FORMCODE = "BS034_VIEW";
                            this.UnifiedCommit(() => {
                                this.UpdateEntityNoCommit(task);
                            });
                        }

                        throw new Exception("该检查确认单已经确认！");
                    }

                    // detailids is a deferred query that is only narrowed to non-null detail IDs,
                    // so Any and ToList each run it.
                    var detailids = this.GetEntities<T_BS_SAFE_CHECK_RECORD_DETAIL>(e => e.SAFE_CHECK_RECORD_ID == RecordID)
                        .Where(e => e.SAFE_CHECK_DETAIL_ID != null)
                        .Select(e => e.SAFE_CHECK_DETAIL_ID.Value);
                    if ((detailids == null) || (!detailids.Any()))
                    {
                        throw new Exception("获取检查确认明细失败！");
                    }

                    List<Guid> details = detailids.ToList<Guid>();

                    // The caller's ID rule is rewritten to the record's check ID, so the same
                    // filter loads the parent check. This changes the filter object that was
                    // passed in.
                    foreach (var rule in filter.FilterGroup.Rules)
                    {
                        if (rule.Field == "ID")
                        {
                            rule.Value = checkrecord.SAFE_CHECK_ID;
                            break;
                        }
                    }
                    result = this.GetEntity<T_BS_SAFE_CHECK>(null, filter);
                    result.Nav_ListCheckRiskArea = this.GetEntities<T_BS_SAFE_CHECK_RISK_AREA>(e => e.SAFE_CHECK_ID == result.ID, include: "Nav_RiskArea").ToList();
                    result.Nav_ListCheckProject = this.GetEntities<T_BS_SAFE_CHECK_PROJECT>(e => e.SAFE_CHECK_ID == result.ID, include: "Nav_CheckProject").ToList();
                    result.Nav_ListCheckProjectCategory = this.GetEntities<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(e => e.SAFE_CHECK_ID == result.ID, include: "Nav_CheckProjectCategory").ToList();
                    // Here only the details listed on the confirmation record are loaded, rather
                    // than all details of the check.
                    result.Nav_ListSafeCheckDetail = CombinNav(details);
                }

                //当前用户驳回中的明细
                var listRejecting = result.Nav_ListSafeCheckDetail.Where(e => e.IS_REJECTING && e.USERID_REJECT != null && e.USERID_REJECT == LoginUserId).ToList();
                if ((listRejecting != null) && (listRejecting.Any()))
                {
                    foreach (var item in listRejecting)
                    {
                        result.Nav_ListSafeCheckDetail.Remove(item);
                    }
                }

                //登陆用户签名
                T_BS_SAFE_CHECK_USERSIGN signownuser = this.GetEntity<T_BS_SAFE_CHECK_USERSIGN>(e => e.SAFE_CHECK_ID == result.ID && e.SUSER_ID == LoginUserId, "Nav_User.Nav_UserSignFiles.Nav_ImgFile.Nav_File");
                if (signownuser == null)
                {
                    // The user entity is used without a null check, so the session user must
                    // exist.
                    T_FM_USER user = this.GetEntity<T_FM_USER>(e => e.ID == LoginUserId, "Nav_UserSignFiles.Nav_ImgFile.Nav_File");
                    if (user.Nav_UserSignFiles.Count > 0)
                    {
                        signownuser = new T_BS_SAFE_CHECK_USERSIGN();
                        signownuser.ID = Guid.NewGuid();
                        signownuser.SAFE_CHECK_ID = result.ID;
                        signownuser.Nav_User = user;
                        signownuser.SUSER_ID = user.ID;
                        signownuser.ORG_ID = user.ORG_ID;
                        signownuser.Nav_ImgFile = user.Nav_UserSignFiles[0].Nav_ImgFile;
                        signownuser.IMG_FILE_ID = signownuser.Nav_ImgFile.ID;
                        if (result.Nav_ListCheckUserSign == null) result.Nav_ListCheckUserSign = new List<T_BS_SAFE_CHECK_USERSIGN>();
                        result.Nav_ListCheckUserSign.Add(signownuser);
                    }
                }else {
                    if (result.Nav_ListCheckUserSign == null) result.Nav_ListCheckUserSign = new List<T_BS_SAFE_CHECK_USERSIGN>();
                    result.Nav_ListCheckUserSign.Add(signownuser);
                }

                //检查明细
                var listCheckDetail = result.Nav_ListSafeCheckDetail;
                List<T_BS_SAFE_CHECK_DETAIL> rdetils = new List<T_BS_SAFE_CHECK_DETAIL>();
                T_BS_SAFE_CHECK_DETAIL_USER detailuser = null;
                T_BS_SAFE_CHECK_DETAIL_USER defaultuser = null;
                List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUserSorted = null;
                List<T_BS_SAFE_CHECK_DETAIL_QUESTION> questionlist = null;
                foreach (var detail in listCheckDetail)
                {
                    detailuser = detail.Nav_ListCheckDetailUser.FirstOrDefault(e => !e.ISCHECK && e.USER_ID == LoginUserId);
                    if (detailuser != null)
                    {
                        if (!detailuser.ISMAINCHECK)
                        {
                            defaultuser = detail.Nav_ListCheckDetailUser.FirstOrDefault(e => e.ISCHECK && e.ISMAINCHECK);
                            if (defaultuser == null)
                            {
                                continue;
                            }
                        }
                        // Unlike GetUserCheckInfo, the result description is set from the enum
                        // only for the 其他 result; the question level description follows the same
                        // null-or-zero rule.
                        if (detail.CHECKRESULT != null && detail.CHECKRESULT > (int)CHECKRESULTEnum.未发现问题)
                        {
                            if(detail.CHECKRESULT == (int)CHECKRESULTEnum.其他)
                            {
                                detail.CHECKRESULT_DESCRIPTION = ((CHECKRESULTEnum)detail.CHECKRESULT.Value).GetDescription();
                            }
                            
                            detail.QUESTION_LEVEL_DESCRIPTION = (detail.QUESTION_LEVEL == null || detail.QUESTION_LEVEL == 0) ? "" : ((BSQuestionLevelEnum)detail.QUESTION_LEVEL.Value).GetDescription();
                        }

                        // The login user's entry is moved to the front, the same way as in
                        // GetUserCheckInfo.
                        listDetailUserSorted = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
                        listDetailUserSorted.Add(detailuser);
                        foreach (var item in detail.Nav_ListCheckDetailUser)
                        {
                            if (item.ID != detailuser.ID)
                            {
                                listDetailUserSorted.Add(item);
                            }
                        }
                        detail.Nav_ListCheckDetailUser = listDetailUserSorted;

                        // 检查问题要求拼接
                        if (detail.Nav_ListCheckDetailQuestion != null && detail.Nav_ListCheckDetailQuestion.Count > 0)
                        {
                            questionlist = detail.Nav_ListCheckDetailQuestion.ToList();
                            for (int i = 0; i < questionlist.Count; i++)
                            {
                                if (questionlist[i].Nav_Question != null)
                                {
                                    detail.CHECKRESULT_DESCRIPTION += (i > 0 ? "," : "") + questionlist[i].Nav_Question.DEMAND;
                                }
                            }
                        }
                        else
                        {
                            // A row with no questions has its description cleared, overwriting the
                            // 其他 description set above.
                            detail.CHECKRESULT_DESCRIPTION = "";
                        }

                        rdetils.Add(detail);
                    }
                }
                // Only the kept rows are returned, with rejected rows and non-applicable rows
                // already removed.
                result.Nav_ListSafeCheckDetail = rdetils;

                return result;

            }, 0);
        }

    }
}

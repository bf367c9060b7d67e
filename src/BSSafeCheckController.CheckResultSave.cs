/*
 * Saves one user's results for a safety check in level mode, either as an interim save or as a
 * finished check. Each posted detail row is matched to the current user's entry on that row, and
 * the user's role on the row decides the path: the main checker records answers, results, reasons
 * and files, while a helper only confirms. When the check is finished, every row that breaks a
 * rule is collected by its 1-based number, and a single exception lists all of them. Valid data is
 * then written in one unified commit. A finished check also closes the user's pending task and
 * writes operation logs. If other users are still checking, it creates helper records and
 * confirmation tasks; otherwise it starts an approval flow.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using static NORNEZA.Infrastructure.Core.BaseSqlRepository;
using BaseFilter = NORNEZA.Infrastructure.Core.BaseFilter;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查表(百炼模式)
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 安全检查表(百炼模式)
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost("SaveLevelModeCheckResult")]
        public bool SaveLevelModeCheckResult([FromBody] T_BS_SAFE_CHECK entity)
        {
            // The check must carry at least one detail row, because the state and the main-checker
            // test below read only the first row.
            if (entity.Nav_ListSafeCheckDetail == null || entity.Nav_ListSafeCheckDetail.Count < 1)
            {
                throw new Exception("未找到检查内容，检查失败!");
            }
            List<T_BS_SAFE_CHECK_DETAIL> listDetail = entity.Nav_ListSafeCheckDetail.ToList();
            // The first row must carry at least one user entry with a non-null SAFECHECKSTATE,
            // otherwise indexing or .Value throws; that single state is then applied to the user's
            // entry on every row.
            List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUser = listDetail[0].Nav_ListCheckDetailUser.ToList();
            int checkState = listDetailUser[0].SAFECHECKSTATE.Value;
            // Only two states are accepted: Current is an interim save and 检查结束 is a finished
            // submission. Every later branch keys on checkState.
            if (!(checkState == (int)SafeCheckDetailUserState.Current || checkState == (int)SafeCheckDetailUserState.检查结束))
            {
                throw new Exception("获取操作有误!");
            }
            // The current session user is matched against USER_ID on each row to find which entry
            // this request updates.
            Guid UserID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID.Value;
            bool ismaincheck = false;
            // ismaincheck is set only when the user is a main checker on the first row and is
            // finishing. It later decides which users appear in the log and whether helper records
            // and confirmation tasks are built.
            T_BS_SAFE_CHECK_DETAIL_USER maindetailuser = listDetailUser.FirstOrDefault(e => e.USER_ID == UserID && e.ISMAINCHECK);
            if (maindetailuser != null && listDetailUser[0].SAFECHECKSTATE == (int)SafeCheckDetailUserState.检查结束)
            {
                ismaincheck = true;
            }
            string checksubresult = string.Empty;
            // Each of these lists collects 1-based row numbers (i + 1) that failed one rule, so
            // the message names rows as the user sees them; for example, a missing result in the
            // third row adds 3.
            List<int> unresultchecklist = new List<int>();
            List<int> noproblemTxt = new List<int>();
            List<int> problemTxtNoRemarkList = new List<int>();
            List<int> noquestion = new List<int>();
            List<int> mutilneedreset = new List<int>();
            List<int> addressIsNull = new List<int>();
            List<T_BS_SAFE_CHECK_DETAIL> listDetailEdit = new List<T_BS_SAFE_CHECK_DETAIL>();
            List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUserEdit = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
            // Holds other users' non-main entries whose FLOW_STATUS was 1; they are reset to 0 and
            // saved alongside the user's own entries.
            List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUserAdd = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
            List<T_BS_SAFE_CHECK_DETAIL_QUESTION> listDetailQuestion = new List<T_BS_SAFE_CHECK_DETAIL_QUESTION>();
            List<T_BS_SAFE_CHECK_DETAIL_FILE> listDetailFile = new List<T_BS_SAFE_CHECK_DETAIL_FILE>();
            // Created only when the first row with reasons is met, which is why every later use
            // checks for null.
            List<T_BS_SAFE_CHECK_DETAIL_REASON> listDetailReason = null;
            T_BS_SAFE_CHECK_DETAIL_USER detailuser = null;
            T_BS_SAFE_CHECK_DETAIL_USER rowMainUser = null;
            List<Guid> listNoticeUserID = new List<Guid>();
            List<string> ListNoticeUserName = new List<string>();
            // These two fixed question IDs mark special answers. An answer with the first sets the
            // row to 未发现问题, and one with the second sets it to 其他. listIDOhter groups them as the
            // answers that may not be combined with any other answer.
            Guid AQGLY = new Guid("55555555-5555-5555-5555-555555555555");
            Guid OtherID = new Guid("77777777-7777-7777-7777-777777777777");
            List<Guid> listIDOhter = new List<Guid>() { AQGLY, OtherID };
            // IDs of answers the client flagged IS_DELETED; after being filtered against storage
            // they are deleted in the commit.
            List<Guid> listIDDel = new List<Guid>();
            //1行表，2二维表
            int requestType = DataHelper.GetRequestType(Request.Headers);
            // Rows are processed in posted order, so i + 1 matches the row or sub-item number
            // shown in the error text.
            for (int i = 0; i < listDetail.Count; i++)
            {
                detailuser = null;
                // On each row, the user's own entry gets the incoming state. Other users' non-main
                // entries still at FLOW_STATUS 1 are reset to 0 and queued. If the user appears
                // twice, the later entry wins.
                foreach (var item in listDetail[i].Nav_ListCheckDetailUser)
                {
                    if (item.USER_ID == UserID)
                    {
                        detailuser = item;
                        item.SAFECHECKSTATE = checkState;
                    }
                    else if (item.USER_ID != UserID && item.FLOW_STATUS == 1 && !item.ISMAINCHECK)
                    {
                        item.FLOW_STATUS = 0;
                        listDetailUserAdd.Add(item);
                        continue;
                    }
                }
                // Rows the current user is not assigned to are neither validated nor saved.
                if (detailuser == null)
                {
                    continue;
                }
                //保存实类型的附件
                if (listDetail[i].Nav_Files != null && listDetail[i].Nav_Files.Any())//需要记录文件路径
                {
                    // Row attachments are gathered here and tied to the check through
                    // SAFE_CHECK_ID just before saving.
                    listDetailFile.AddRange(listDetail[i].Nav_Files);
                }
                // Only the main checker's rows record answers, results and reasons; helpers' rows
                // skip this block.
                if (detailuser.ISMAINCHECK)
                {
                    //记录通知执行人
                    foreach (var item in listDetail[i].Nav_ListCheckDetailUser)
                    {
                        // Each non-main user on the main checker's rows is collected once. If the
                        // check is still unfinished when the main checker submits, each of them
                        // later gets a record and a confirmation task.
                        if (!item.ISMAINCHECK && !listNoticeUserID.Contains(item.USER_ID))
                        {
                            listNoticeUserID.Add(item.USER_ID);
                        }
                    }
                    // A row with no answers at all counts as missing a result.
                    if (listDetail[i].Nav_ListCheckDetailQuestion == null || !listDetail[i].Nav_ListCheckDetailQuestion.Any())
                    {
                        unresultchecklist.Add(i + 1);
                    }
                    else
                    {
                        // Answers are split into kept and deleted; the deleted ones are queued for
                        // removal by ID.
                        var listQuestion = listDetail[i].Nav_ListCheckDetailQuestion.Where(e => e.IS_DELETED == false).ToList();
                        var listQuestionOld = listDetail[i].Nav_ListCheckDetailQuestion.Where(e => e.IS_DELETED == true).ToList();
                        if (listQuestionOld != null && listQuestionOld.Count > 0)
                        {
                            listIDDel.AddRange(listQuestionOld.Select(e => e.ID));
                        }
                        foreach (var itemQuestion in listQuestion)
                        {
                            if (itemQuestion.IS_DELETED)
                                continue;
                            // Each kept answer is tied to the check so it can be saved and queried
                            // by SAFE_CHECK_ID.
                            itemQuestion.SAFE_CHECK_ID = entity.ID;
                            // CHECKRESULT is overwritten once per answer, so with several answers
                            // the last one decides. For example, answers [problem, other] leave
                            // the row at 其他.
                            if (itemQuestion.SAFE_CHECK_QUESTION_ID == AQGLY)
                            {
                                listDetail[i].CHECKRESULT = (int)CHECKRESULTEnum.未发现问题;
                                // A no-problem answer must not carry a question level; any level
                                // above zero lists the row in noproblemTxt.
                                if (listDetail[i].QUESTION_LEVEL > 0)
                                {
                                    noproblemTxt.Add(i + 1);
                                }
                            }
                            else if (itemQuestion.SAFE_CHECK_QUESTION_ID == OtherID)
                            {
                                listDetail[i].CHECKRESULT = (int)CHECKRESULTEnum.其他;
                                // Answers of type other and problem both require a hazard
                                // location, so an empty ADDRESS lists the row in addressIsNull.
                                if (string.IsNullOrEmpty(listDetail[i].ADDRESS))
                                {
                                    addressIsNull.Add(i + 1);
                                }
                            }
                            else
                            {
                                listDetail[i].CHECKRESULT = (int)CHECKRESULTEnum.问题;
                                if (string.IsNullOrEmpty(listDetail[i].ADDRESS))
                                {
                                    addressIsNull.Add(i + 1);
                                }
                            }
                            //如果有多个描述的

                            if (listQuestion.Count > 1)
                            {
                                // With more than one kept answer, each special answer among them
                                // adds the row number to mutilneedreset. A special answer may only
                                // stand alone; ordinary answers can be combined freely.
                                List<int> listzhengchang = new List<int>();
                                List<int> listfouzhengchang = new List<int>();
                                if (!itemQuestion.IS_DELETED &&
                                    itemQuestion.SAFE_CHECK_QUESTION_ID.HasValue &&
                                 listIDOhter.Contains(itemQuestion.SAFE_CHECK_QUESTION_ID.Value))
                                {
                                    listzhengchang.Add(i);
                                }
                                else
                                {
                                    listfouzhengchang.Add(i);
                                }
                                if (listzhengchang.Count > 0)
                                {
                                    mutilneedreset.Add(i + 1);
                                }
                            }
                        }
                        // All kept answers of this row are queued and saved separately from the
                        // row itself.
                        listDetailQuestion.AddRange(listQuestion);

                        // For a problem result without a level, the level and CHECK_MAIN_ID are
                        // copied from the standard check item. That item is matched by the first
                        // answer's question ID, the check's type and type level, and the row's
                        // area, project, category and content. If nothing matches, the level stays
                        // empty.
                        if (listDetail[i].CHECKRESULT == (int)CHECKRESULTEnum.问题
                            && (listDetail[i].QUESTION_LEVEL == null || listDetail[i].QUESTION_LEVEL == 0))
                        {

                            if (listQuestion != null && listQuestion.Any())
                            {
                                List<T_BS_SAFE_CHECK_DETAIL_QUESTION> listCheckQuestion = listQuestion.ToList();
                                var checkmain = this.GetEntity<T_BS_CHECK_MAIN>(e => e.CHECK_QUESTION_ID == listCheckQuestion[0].SAFE_CHECK_QUESTION_ID
                                && e.CHECK_TYPE_ID == entity.CHECK_TYPE_ID
                                && e.CHECK_TYPE_LEVEL_ID == entity.CHECK_TYPE_LEVEL_ID
                                && e.RISK_AREA_ID == listDetail[i].RISK_AREA_ID
                                && e.CHECK_PROJECT_ID == listDetail[i].CHECK_PROJECT_ID
                                && e.CHECK_PROJECT_CATEGORY_ID == listDetail[i].CHECK_PROJECT_CATEGORY_ID
                                && e.CHECKCONTENT == listDetail[i].CHECKCONTENT);
                                if (checkmain != null)
                                {
                                    listDetail[i].QUESTION_LEVEL = checkmain.QUESTION_LEVEL;
                                    listDetail[i].CHECK_MAIN_ID = checkmain.ID;
                                }
                            }
                        }
                        // The answers are saved from listDetailQuestion, so the row's own
                        // collection is cleared before the row is saved.
                        listDetail[i].Nav_ListCheckDetailQuestion = null;
                    }

                    // Reasons are collected unless the row's question is the first fixed ID; they
                    // are then removed from the row, like the answers, and saved on their own.
                    if (listDetail[i].Nav_CheckQuestion?.ID != AQGLY && listDetail[i].Nav_ListCheckDetailReason != null
                        && listDetail[i].Nav_ListCheckDetailReason.Any())
                    {
                        if (listDetailReason == null)
                        {
                            listDetailReason = new List<T_BS_SAFE_CHECK_DETAIL_REASON>();
                        }
                        listDetailReason.AddRange(listDetail[i].Nav_ListCheckDetailReason.ToList());
                        listDetail[i].Nav_ListCheckDetailReason = null;
                    }
                }

                // A helper who has already confirmed the row saves only their own entry, plus the
                // row itself if it carries a REMARK. An interim save clears ISCHECK. The continue
                // skips the validation and stamping below.
                if (detailuser.ISCHECK)
                {
                    if (!detailuser.ISMAINCHECK)
                    {
                        if (checkState == (int)SafeCheckDetailUserState.Current)
                        {
                            detailuser.ISCHECK = false;
                        }
                        listDetailUserEdit.Add(detailuser);
                        if (!string.IsNullOrEmpty(listDetail[i].REMARK))
                        {
                            listDetailEdit.Add(listDetail[i]);
                        }
                        continue;
                    }

                }
                else if (!detailuser.ISMAINCHECK)
                {
                    // A helper who has not confirmed the row is listed in noquestion, which blocks
                    // a finished submission.
                    noquestion.Add(i + 1);
                }
                // The row's main checker entry decides below whether a helper may stamp their
                // entry yet.
                rowMainUser = listDetail[i].Nav_ListCheckDetailUser.FirstOrDefault(e => e.ISMAINCHECK);
                if (detailuser.ISMAINCHECK)
                {
                    // Final validation for the main checker. A missing or zero result, or a result
                    // of 其他 without REMARK_RESULT and a nonzero level, is listed. Otherwise the
                    // row is marked valid.
                    if (listDetail[i].CHECKRESULT == null || listDetail[i].CHECKRESULT == 0)
                    {
                        unresultchecklist.Add(i + 1);

                    }
                    else if (listDetail[i].CHECKRESULT == (int)CHECKRESULTEnum.其他
                        && (string.IsNullOrEmpty(listDetail[i].REMARK_RESULT) || listDetail[i].QUESTION_LEVEL == null || listDetail[i].QUESTION_LEVEL == 0))
                    {
                        problemTxtNoRemarkList.Add(i + 1);
                    }
                    else
                    {
                        // Valid rows get CHECKTYPE 10, and a level of 0 is stored as null so that
                        // zero and empty mean the same.
                        listDetail[i].CHECKTYPE = 10;
                        if (listDetail[i].QUESTION_LEVEL == 0)
                        {
                            listDetail[i].QUESTION_LEVEL = null;
                        }
                    }

                    // The main checker's row is queued whether or not it passed. On a finish, any
                    // failure throws before anything is written.
                    listDetailEdit.Add(listDetail[i]);
                }
                else
                {
                    // A helper cannot stamp a row whose main checker has not checked it yet; their
                    // entry is then left unsaved.
                    if (rowMainUser != null && !rowMainUser.ISCHECK)
                    {
                        continue;
                    }
                }
                // ISCHECK ends false on an interim save and true on a finish. The check time and
                // ISSAMEMAINCHECKOK are set on every entry that reaches this point.
                detailuser.ISCHECK = checkState == (int)SafeCheckDetailUserState.Current ? false : true;

                detailuser.CHECKTIME = DateTime.Now;
                detailuser.ISSAMEMAINCHECKOK = true;
                detailuser.MODIFY_TIME = DateTime.Now;
                listDetailUserEdit.Add(detailuser);
            }
            // The rules are enforced only when finishing, so interim saves can store incomplete
            // rows.
            if (checkState == (int)SafeCheckDetailUserState.检查结束)
            {
                if (unresultchecklist.Count > 0 ||
                mutilneedreset.Count > 0 ||
                noquestion.Count > 0 ||
                problemTxtNoRemarkList.Count > 0 ||
                noproblemTxt.Count > 0 ||
                addressIsNull.Count > 0)
                {
                    // Wording depends on requestType: 2 names sub-items and 1 names rows. With any
                    // other value the exception is thrown with an empty message.
                    if (requestType == 2)
                    {
                        if (unresultchecklist.Count > 0)
                        {
                            // For example, unresultchecklist [2, 5] yields 【2,5】 inside the
                            // message.
                            checksubresult = $"请填写子项【{string.Join(",", unresultchecklist)}】的检查结果";
                        }
                        if (noproblemTxt.Count > 0)
                        {
                            // Each later part starts a new sentence if the message is still empty,
                            // mostly with a leading 请; otherwise it is appended after a comma.
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "" : ",")}子项【{string.Join(",", noproblemTxt)}】问题等级必须为空";
                        }
                        if (problemTxtNoRemarkList.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}填写子项【{string.Join(",", problemTxtNoRemarkList)}】问题描述为【其他】的问题等级和备注";
                        }
                        if (noquestion.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}确认子项【{string.Join(",", noquestion)}】的检查结果（点击子项【确认】按钮）";
                        }
                        if (mutilneedreset.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}选择子项【{string.Join(",", mutilneedreset)}】的正确问题描述（【无】【其他】只能单选，其余可以多选）";
                        }
                        if (addressIsNull.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}填写子项【{string.Join(",", addressIsNull)}】的隐患地点";
                        }
                    }
                    else if (requestType == 1)
                    {
                        if (unresultchecklist.Count > 0)
                        {
                            checksubresult = $"请填写行【{string.Join(",", unresultchecklist)}】的检查结果";
                        }
                        if (noproblemTxt.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "" : ",")}行【{string.Join(",", noproblemTxt)}】问题等级必须为空";
                        }
                        if (problemTxtNoRemarkList.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}填写行【{string.Join(",", problemTxtNoRemarkList)}】问题描述为【其他】的问题等级和备注";
                        }
                        if (noquestion.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}确认行【{string.Join(",", noquestion)}】的检查结果（点击列表最右侧确认按钮）";
                        }
                        if (mutilneedreset.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}选择行【{string.Join(",", mutilneedreset)}】的正确问题描述（【无】【其他】只能单选，其余可以多选）";
                        }
                        if (addressIsNull.Count > 0)
                        {
                            checksubresult += $"{(string.IsNullOrEmpty(checksubresult) ? "请" : ",")}填写行【{string.Join(",", addressIsNull)}】的隐患地点";
                        }
                    }
                    if (!string.IsNullOrEmpty(checksubresult))
                    {
                        // Exactly one exclamation mark closes the combined message; nothing is
                        // saved because the throw follows.
                        checksubresult += "！";
                    }
                    throw new Exception(checksubresult);
                }
            }
            // An interim save that changed no user entry returns without writing anything.
            if (listDetailUserEdit.Count < 1 && checkState == (int)SafeCheckDetailUserState.Current)
            {
                return true;
            }
            // Nav_Files must be non-null here, because ToList runs on it unguarded.
            List<T_BS_SAFE_CHECK_FILE> files = entity.Nav_Files.ToList();
            T_BS_SAFE_CHECK_USERSIGN checkusersignadd = null;
            // Signatures are moved out of the entity before it is updated and are saved only
            // through listLoginSign.
            ICollection<T_BS_SAFE_CHECK_USERSIGN> checkusersignedit = entity.Nav_ListCheckUserSign;
            List<T_BS_SAFE_CHECK_USERSIGN> listLoginSign = new List<T_BS_SAFE_CHECK_USERSIGN>();
            entity.Nav_ListCheckUserSign = null;
            // Signatures are handled only when finishing; an interim save stores none.
            if (checkState == (int)SafeCheckDetailUserState.检查结束)
            {
                //先处理签名再保存
                if (checkusersignedit != null && checkusersignedit.Count > 0)
                {
                    // Only the posted signature of the current user is kept. Its navigations are
                    // cleared so that only the signature row itself is queued.
                    checkusersignadd = checkusersignedit.FirstOrDefault(e => e.SUSER_ID == UserID);
                    if (checkusersignadd != null)
                    {
                        checkusersignadd.ORG_ID = entity.ORG_ID;
                        checkusersignadd.Nav_ImgFile = null;
                        checkusersignadd.Nav_User = null;
                        checkusersignadd.Nav_SafeCheck = null;
                        listLoginSign.Add(checkusersignadd);
                    }
                }
                else
                {
                    //没有签名的自动获取签名
                    T_BS_SAFE_CHECK_USERSIGN usersign = this.GetEntity<T_BS_SAFE_CHECK_USERSIGN>(e => e.SAFE_CHECK_ID == entity.ID && e.SUSER_ID == UserID);
                    // With no posted signatures and no stored one, a signature row is created from
                    // the user's first signature file. If the user has no signature files, the row
                    // has no image.
                    if (usersign == null)
                    {
                        // The include path loads the user's signature files down to the image
                        // file, whose ID is copied below.
                        T_FM_USER user = this.GetEntity<T_FM_USER>(UserID, new string[] { "Nav_UserSignFiles.Nav_ImgFile.Nav_File" });
                        checkusersignadd = new T_BS_SAFE_CHECK_USERSIGN();
                        checkusersignadd.ID = Guid.NewGuid();
                        checkusersignadd.SAFE_CHECK_ID = entity.ID;
                        checkusersignadd.SUSER_ID = UserID;
                        checkusersignadd.IS_DELETED = false;
                        checkusersignadd.ORG_ID = entity.ORG_ID;
                        checkusersignadd.IMG_FILE_ID = null;
                        if (user.Nav_UserSignFiles.Count > 0)//检查记录不存在时候，添加默认签名
                        {
                            checkusersignadd.IMG_FILE_ID = user.Nav_UserSignFiles[0].Nav_ImgFile.ID;
                        }
                        listLoginSign.Add(checkusersignadd);
                    }
                }
            }
            //清理多余已经不存在的多检查项
            IEnumerable<T_BS_SAFE_CHECK_DETAIL_QUESTION> dels = this.GetEntities<T_BS_SAFE_CHECK_DETAIL_QUESTION>(e => listIDDel.Contains(e.ID));
            // Only IDs found in storage are kept for deletion, so answers that were never saved
            // drop out. If none are found, the posted IDs remain.
            if (dels != null && dels.Count() > 0)
            {
                listIDDel = dels.Select(e => e.ID).ToList();
            }
            //保存选中相关附件
            if (listDetailFile != null && listDetailFile.Count > 0)
            {
                foreach (var item in listDetailFile)
                {
                    // Every gathered row attachment is tied to this check before saving.
                    item.SAFE_CHECK_ID = entity.ID;
                }
            }
            // An interim save clears the row user collections, because entries are saved from
            // their own lists. It then commits rows, entries, answers, reasons, deletions and
            // files, but leaves the check header and any tasks untouched.
            if (checkState == (int)SafeCheckDetailUserState.Current)
            {
                foreach (var item in listDetail)
                {
                    item.Nav_ListCheckDetailUser = null;
                }
                UnifiedCommit(() =>
                {
                    if (files != null && files.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_FILE>(files);
                    if (listDetailEdit.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL>(listDetailEdit);
                    if (listDetailUserEdit.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUserEdit);
                    if (listDetailUserAdd.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUserAdd);
                    if (listDetailQuestion.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_QUESTION>(listDetailQuestion);
                    if (listDetailReason != null && listDetailReason.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_REASON>(listDetailReason);
                    if (listIDDel != null && listIDDel.Count > 0) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_QUESTION>(listIDDel);
                    if (listDetailFile != null && listDetailFile.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_FILE>(listDetailFile);
                });
            }
            else
            {
                List<Guid> listUserIDLog = new List<Guid>();
                //log
                List<string> ListNoticeUserNamelog = new List<string>();

                // Collects the other users to name in the logs, each once. A helper lists only
                // non-main users, while a main checker with ismaincheck lists every other user.
                foreach (var item in listDetail)
                {
                    IEnumerable<Guid> listID = null;
                    if (!ismaincheck)
                    {
                        listID = item.Nav_ListCheckDetailUser.Where(e => e.USER_ID != UserID && !listUserIDLog.Contains(e.USER_ID) && !e.ISMAINCHECK).Select(e => e.USER_ID);
                    }
                    else
                    {
                        listID = item.Nav_ListCheckDetailUser.Where(e => e.USER_ID != UserID && !listUserIDLog.Contains(e.USER_ID)).Select(e => e.USER_ID);
                    }
                    if (listID != null && listID.Any())
                    {
                        listUserIDLog.AddRange(listID);
                    }
                }
                if (listUserIDLog != null && listUserIDLog.Any())
                {
                    // Names are added in listUserIDLog order, with null for a missing user, so IDs
                    // and names stay aligned by position.
                    var listusers = GetEntities<T_FM_USER>(e => listUserIDLog.Contains(e.ID));
                    foreach (var item in listUserIDLog)
                    {
                        ListNoticeUserNamelog.Add(listusers.FirstOrDefault(e => e.ID == item)?.NAME);
                    }
                }
                string formcode = "BS034";
                T_FM_NOTIFICATION_TASK task = null;
                if (entity.TaskID != Guid.Empty)
                {
                    // The task the user opened is fetched through GetTaskFinishModel with the view
                    // form code and updated in the final commit.
                    task = NotificationTaskService.GetTaskFinishModel(entity.TaskID, "BS034_VIEW");
                }
                List<T_BS_OPERATE_LOG> listOpLog = null;
                T_BS_SAFE_CHECK_RECORD Record = null;
                // A helper's unchecked record for this check is marked checked and saved in the
                // commit.
                if (!ismaincheck)
                {
                    Record = this.GetEntity<T_BS_SAFE_CHECK_RECORD>(e => e.SAFE_CHECK_ID == entity.ID &&
                    e.USER_ID == UserID && e.ISCHECK == false);
                    if (Record != null)
                    {
                        Record.ISCHECK = true;
                    }
                }
                T_FM_NOTIFICATION_TASK taskCheck = null;
                // The user's untreated print-form task is looked up by the record's check ID when
                // a record exists, otherwise by the opened task's source ID. When found, it is
                // completed, and a begin log carrying its end time is built.
                if (task != null)
                {
                    if (Record != null)
                    {//多检查内容推送的任务
                        taskCheck = this.GetEntity<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID.HasValue &&
                        e.SOURCE_DATA_ID == Record.SAFE_CHECK_ID && e.NOTICE_STATUS == (int)FMNoticeStatusEnum.Untreated &&
                        e.SOURCE_FORMCODE == "BS032_SHOWPRINT" && e.USER_ID == UserID);
                    }
                    else
                    {//单个检查内容推送的任务
                        taskCheck = this.GetEntity<T_FM_NOTIFICATION_TASK>(
                           e => e.SOURCE_DATA_ID.HasValue && e.SOURCE_DATA_ID == task.SOURCE_DATA_ID
                           && e.NOTICE_STATUS == (int)FMNoticeStatusEnum.Untreated
                           && e.SOURCE_FORMCODE == "BS032_SHOWPRINT"
                           && e.USER_ID == UserID);
                    }
                    if (taskCheck != null)
                    {
                        taskCheck.TASK_DT = DateTime.Now;
                        taskCheck.NOTICE_STATUS = (int)FMNoticeStatusEnum.Normal;
                        // A task whose end time is already past is stored as Overdue instead of
                        // Normal; for example, an end time one hour ago gives Overdue.
                        if (taskCheck.TASK_ENDDT < taskCheck.TASK_DT)
                        {
                            taskCheck.NOTICE_STATUS = (int)FMNoticeStatusEnum.Overdue;
                        }
                        listOpLog = OperateLogService.
                        GetListOperateLog(OPERATEPOINT_Enums.SAFECHECK_SCORE_BEGIN, entity.ID, UserID,
                        null, listUserIDLog, ListNoticeUserNamelog, entity.ORG_ID, null, null, false, taskCheck.TASK_ENDDT);
                    }
                }
                // The incoming state is kept so a repeat finish on a check already in audit can be
                // detected below.
                STATECHECK stateIn = entity.STATECHECK;
                entity.STATECHECK = STATECHECK.Checking;
                // Other users' entries with a state other than 检查结束 mean the check is not done. In
                // that case the check stays Checking, and no approval is started.
                IEnumerable<T_BS_SAFE_CHECK_DETAIL_USER> listUserUnfinished = this.GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>
               (e => e.SAFE_CHECK_ID == entity.ID && e.USER_ID != UserID && e.SAFECHECKSTATE.HasValue && e.SAFECHECKSTATE != (int)SafeCheckDetailUserState.检查结束);

                if (listUserUnfinished != null && listUserUnfinished.Count() > 0)//检查内容未全部检查
                {
                    if (listOpLog == null) listOpLog = new List<T_BS_OPERATE_LOG>();
                    // An end log is appended carrying the opened task's end time, or null if no
                    // task was opened.
                    if (ismaincheck)
                    {
                        listOpLog.AddRange(OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.SAFECHECK_SCORE_END, entity.ID, UserID, null, listUserIDLog,
                        ListNoticeUserNamelog, entity.ORG_ID, null, null, false, task?.TASK_ENDDT));
                    }
                    else
                    {
                        listOpLog.AddRange(OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.SAFECHECK_SCORE_END, entity.ID, UserID, null, listUserIDLog,
                        ListNoticeUserNamelog, entity.ORG_ID, null, null, false, task?.TASK_ENDDT));
                    }

                    List<T_FM_NOTIFICATION_TASK> listTaskSign = new List<T_FM_NOTIFICATION_TASK>();
                    List<T_BS_SAFE_CHECK_RECORD> listCheckRecord = null;
                    T_BS_SAFE_CHECK_RECORD checkRecord = null;
                    List<T_BS_SAFE_CHECK_RECORD_DETAIL> listCheckRecordDetail = null;
                    // The main checker loads the existing unchecked records, so helpers who
                    // already have one get no duplicate.
                    if (ismaincheck)
                    {
                        listCheckRecord = GetEntities<T_BS_SAFE_CHECK_RECORD>(e => e.SAFE_CHECK_ID == entity.ID && e.ISCHECK == false).ToList();
                        listCheckRecordDetail = new List<T_BS_SAFE_CHECK_RECORD_DETAIL>();
                    }
                    // For a finishing main checker with helpers on their rows, each helper without
                    // a record gets a new record, a task title and a source ID. Every helper, new
                    // or existing, gets one record detail per row they are assigned to.
                    if (listNoticeUserID.Count > 0 & ismaincheck)
                    {
                        List<Guid> listConfirmNoticeUserIDs = new List<Guid>();
                        List<string> ListConfirmNoticeUserNames = new List<string>();
                        List<Guid> listSourceIds = new List<Guid>();

                        var listusers = GetEntities<T_FM_USER>(e => listNoticeUserID.Contains(e.ID)).ToList();
                        foreach (var UserId in listNoticeUserID)
                        {
                            if (UserId == UserID)
                                continue;
                            checkRecord = listCheckRecord.FirstOrDefault(e => e.USER_ID == UserId);
                            if (checkRecord == null)
                            {
                                checkRecord = new T_BS_SAFE_CHECK_RECORD();
                                checkRecord.ID = Guid.NewGuid();
                                checkRecord.ORG_ID = entity.ORG_ID;
                                checkRecord.SAFE_CHECK_ID = entity.ID;
                                checkRecord.USER_ID = UserId;
                                checkRecord.DEPARTMENT_ID = entity.DEPARTMENTID;
                                checkRecord.ISCHECK = false;
                                listCheckRecord.Add(checkRecord);
                                // Each helper ID must exist among the loaded users, because .NAME
                                // is read from the Find result directly.
                                ListNoticeUserName.Add(listusers.Find(e => e.ID == UserId).NAME);
                                listConfirmNoticeUserIDs.Add(UserId);
                                listSourceIds.Add(checkRecord.ID);
                                // The task title is the check name with 任务表 replaced by 记录表,
                                // followed by the confirmation suffix.
                                ListConfirmNoticeUserNames.Add(entity.NAME.Replace("任务表", "记录表") + "-检查确认");
                            }
                            foreach (var item in listDetail)
                            {
                                //统一先生成记录
                                if (item.Nav_ListCheckDetailUser.FirstOrDefault(m => m.USER_ID == UserId) == null)
                                {
                                    continue;
                                }
                                listCheckRecordDetail.Add(new T_BS_SAFE_CHECK_RECORD_DETAIL()
                                {
                                    ID = Guid.NewGuid(),
                                    ORG_ID = entity.ORG_ID,
                                    SAFE_CHECK_RECORD_ID = checkRecord.ID, 
                                    SAFE_CHECK_DETAIL_ID = item.ID
                                });
                            }
                        }

                        List<string> TASKID_PEREFIX = new List<string>();
                        // Each task code is a 14-digit timestamp followed by the index 0, 1, 2 and
                        // so on, which keeps the codes built in one call distinct.
                        for (int p = 0; p < ListConfirmNoticeUserNames.Count; p++)
                        {
                            TASKID_PEREFIX.Add(DateTime.Now.ToString("yyyyMMddHHmmss") + p.ToString());
                        }
                        string[] taskCodes = TASKID_PEREFIX.ToArray();
                        // One end time, derived from the organisation, the current time and the
                        // check's LIMITDATETIME, is shared by all confirmation tasks.
                        DateTime TASK_ENDDT = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.AutoAlarm, entity.ORG_ID.Value,
                        DateTime.Now, null, entity.LIMITDATETIME, null);

                        // One task per new helper is built, pointing at that helper's new record;
                        // the tasks are saved in the commit below.
                        listTaskSign = NotificationTaskService.InsertUserNoticeTaskModels(taskCodes, ListConfirmNoticeUserNames,
                        listSourceIds, entity.ORG_ID, listConfirmNoticeUserIDs, ListNoticeUserName, DateTime.Now, TASK_ENDDT, 0, "BS034");
                    }

                    //清除页面多余的信息
                    foreach (var item in listDetail)
                    {
                        // Entries were already saved from their own lists, so the row collections
                        // are cleared before the rows are saved.
                        item.Nav_ListCheckDetailUser = null;
                    }
                    entity.STATECHECK = STATECHECK.Checking;

                    // For two-dimensional requests, each answer's question navigation is cleared
                    // before the answer is saved.
                    if (requestType == 2)
                    {
                        if (listDetailQuestion != null && listDetailQuestion.Any())
                        {
                            foreach (var item in listDetailQuestion)
                            {
                                item.Nav_Question = null;
                            }
                        }
                    }
                    // All collected changes, including the check header, task updates, records and
                    // logs, are written in one commit.
                    UnifiedCommit(() =>
                    {
                        if (entity != null) UpdateEntityNoCommit(entity);
                        if (listDetailEdit.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL>(listDetailEdit);
                        if (listDetailUserEdit.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUserEdit);
                        if (listDetailUserAdd.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUserAdd);
                        if (files != null && files.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_FILE>(files);
                        if (listLoginSign.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_USERSIGN>(listLoginSign);
                        if (task != null) UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(task);
                        if (listTaskSign.Count > 0) BantchSaveEntityNoCommit<T_FM_NOTIFICATION_TASK>(listTaskSign);
                        if (listDetailQuestion.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_QUESTION>(listDetailQuestion);
                        if (listDetailReason != null && listDetailReason.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_REASON>(listDetailReason);
                        if (listIDDel != null && listIDDel.Count > 0) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_QUESTION>(listIDDel);
                        if (listDetailFile != null && listDetailFile.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_FILE>(listDetailFile);

                        if (taskCheck != null) UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(taskCheck);
                        if (listCheckRecord != null && listCheckRecord.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_RECORD>(listCheckRecord);
                        if (listCheckRecordDetail != null && listCheckRecordDetail.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_RECORD_DETAIL>(listCheckRecordDetail);
                        if (Record != null) UpdateEntityNoCommit(Record);
                        if (listOpLog != null && listOpLog.Any()) BantchSaveEntityNoCommit<T_BS_OPERATE_LOG>(listOpLog);
                    });
                }
                else
                {
                    // A check already in audit with an approval ID is a repeat finish. Only the
                    // opened task is closed if it is still untreated, and no second approval is
                    // created.
                    if (stateIn == STATECHECK.Checkaudit && entity.APPROVE_CHECKAUDIT_ID != null)
                    {
                        if (entity.TaskID != Guid.Empty)
                        {
                            var taskRedo = this.GetEntity<T_FM_NOTIFICATION_TASK>(entity.TaskID);
                            if (taskRedo != null)
                            {
                                if (taskRedo.NOTICE_STATUS == (int)FMNoticeStatusEnum.Untreated)
                                {
                                    taskRedo.TASK_DT = DateTime.Now;
                                    taskRedo.NOTICE_STATUS = (int)FMNoticeStatusEnum.Normal;
                                    taskRedo.SOURCE_FORMCODE = "BS034_SHOWPRINT";
                                    UnifiedCommit(() =>
                                    {
                                        UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(taskRedo);
                                    });
                                }
                            }
                        }
                        return true;
                    }
                    // The last user to finish moves the check into audit under a new approval ID;
                    // the current time, formatted as a string, serves as the approval location.
                    entity.STATECHECK = STATECHECK.Checkaudit;
                    string AUDITIT_LOCATION = DateTime.Now.ToString("yyyyMMddHHmmss");
                    entity.APPROVE_CHECKAUDIT_ID = Guid.NewGuid();
                    string LEVEL = string.Empty;
                    int level = 0;//默认值
                    // The approval level is the VALUE of the check type level's enum. It is read
                    // through the posted navigation when present, otherwise loaded together with
                    // Nav_Enums.
                    if (entity.Nav_CheckTypeLevel == null ||
                        entity.Nav_CheckTypeLevel.CheckLevel_ENUMS_ID == null)
                    {
                        var checkTypeLevel = this.GetEntity<T_BS_CHECK_TYPE_LEVEL>(e => e.ID == entity.CHECK_TYPE_LEVEL_ID, new string[] { "Nav_Enums" });
                        level = checkTypeLevel.Nav_Enums.VALUE;
                    }
                    else
                    {
                        level = GetEntity<T_FM_ENUMS>(entity.Nav_CheckTypeLevel.CheckLevel_ENUMS_ID.Value).VALUE;
                    }
                    LEVEL = level.ToString();
                    DateTime? TaskEndTime = null;
                    if (task != null)
                        TaskEndTime = task.TASK_ENDDT;
                    // The data writes are passed to InsertApprove as a callback, together with the
                    // approval ID, the planner user, the view form code, a title built like the
                    // task titles, LIMITDATETIME and the opened task's end time.
                    MFlowPermitService.InsertApprove(AUDITIT_LOCATION, formcode, LEVEL, entity.ID,
                        "BS034_SHOWPRINT", null, true, () =>
                        {
                            if (entity != null) UpdateEntityNoCommit(entity);
                            if (listDetailEdit.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL>(listDetailEdit);
                            if (listDetailUserEdit.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUserEdit);
                            if (listDetailUserAdd.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUserAdd);
                            if (files != null && files.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_FILE>(files);
                            if (listLoginSign.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_USERSIGN>(listLoginSign);
                            if (listDetailQuestion.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_QUESTION>(listDetailQuestion);
                            if (listDetailReason != null && listDetailReason.Count > 0) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_REASON>(listDetailReason);
                            if (listIDDel != null && listIDDel.Count > 0) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_QUESTION>(listIDDel);
                            if (listDetailFile != null && listDetailFile.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_FILE>(listDetailFile);
                            if (task != null) UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(task);
                            if (taskCheck != null) UpdateEntityNoCommit<T_FM_NOTIFICATION_TASK>(taskCheck);
                            if (Record != null) UpdateEntityNoCommit<T_BS_SAFE_CHECK_RECORD>(Record);
                            if (listOpLog != null && listOpLog.Count > 0) BantchSaveEntityNoCommit<T_BS_OPERATE_LOG>(listOpLog);
                        }, entity.APPROVE_CHECKAUDIT_ID, entity.USERID_DOPLAN, null, null, null,
                        "BS034_VIEW", null, entity.NAME.Replace("任务表", "记录表") + "-审批",
                        FMTASKTYPE.AQCHECK, null,
                        entity.LIMITDATETIME, 60, entity.ID, null, TaskEndTime, null);
                }
            }
            // Every path that gets this far returns true; all failures reach the caller as
            // exceptions instead.
            return true;
        }
    }
}

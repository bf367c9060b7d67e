/*
 * Builds two safety-check views for the API. GetUserCheckInfoBS057 loads one check through the
 * filter, then reloads its detail rows separately. It keeps only the rows the logged-in user is
 * assigned to and attaches their users, check mains, question text and the user's signature. It
 * adds a default question entry to rows without a problem result and returns the kept rows ordered
 * by ROW_NO. CheckListPaged returns a page of checks, each with its detail rows and their users
 * attached, using batched GetEntities calls instead of a query per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.EF;
using Microsoft.EntityFrameworkCore;
using NORNEZA.Migrations;
using System.Reflection;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 取用户签字信息
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns>安全检查信息</returns>
        [HttpPost]
        [Route("GetUserCheckInfoBS057")]
        public JsonActionResult<T_BS_SAFE_CHECK> GetUserCheckInfoBS057([FromBody]KeywordFilter filter)
        {
            // The flag is set on the filter object, so the GetEntity call below that receives this
            // filter reads with it set.
            filter.IgnoreDataRule = true;

            return SafeExecute<T_BS_SAFE_CHECK>(() =>
            {

                //如果直接过滤table实现排除主表里面的数据对应的出来的List字段有值，需要排除除了排除主表里的数据
                List<string> NewIncludes = new List<string>();
                List<string> NewIncludesSafeCheckDetail = new List<string>();
                // Splits the requested include paths in two: detail-list paths are held back and
                // reapplied to a separate detail query, and every other path stays on the main
                // query.
                foreach (string str in filter.Include)
                {
                    if (str.StartsWith("Nav_ListSafeCheckDetail"))
                    {
                        // "Nav_ListSafeCheckDetail" is 23 characters, so Substring(24) also drops
                        // the following dot. For example,
                        // "Nav_ListSafeCheckDetail.Nav_ListCheckDetailQuestion" becomes
                        // "Nav_ListCheckDetailQuestion", a path relative to the detail entity. The
                        // bare list name adds nothing because the detail rows are loaded anyway.
                        if (str != "Nav_ListSafeCheckDetail")
                            NewIncludesSafeCheckDetail.Add(str.Substring(24));
                    }
                    else
                    {
                        NewIncludes.Add(str);
                    }
                }
                // Replaces the include list before GetEntity, so the main record is loaded without
                // its detail collection.
                filter.Include = NewIncludes;

                var result = GetEntity<T_BS_SAFE_CHECK>(null, filter);

                // Reading Value throws if the session has no user ID, so this method needs a
                // logged-in user.
                Guid LoginUserId = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID.Value;

                // The detail rows are reloaded only when the caller asked for at least one
                // detail-list include.
                if (NewIncludesSafeCheckDetail.Count > 0)
                {
                    // Loads the non-deleted detail rows of this check with the held-back includes
                    // applied to each row.
                    var listNewSafeCheckDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == result.ID && !e.IS_DELETED, null, NewIncludesSafeCheckDetail.ToArray()).ToList();

                    #region 如果有重新加载的数据
                    if (listNewSafeCheckDetail != null && listNewSafeCheckDetail.Count > 0)
                    {
                        // Detail users are fetched once for the whole check and users once by
                        // their distinct IDs, then matched in memory by ID.
                        var listDetailUser = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == result.ID && !e.IS_DELETED);

                        var listDetailUserID = listDetailUser.Select(e => e.USER_ID).Distinct().ToList();

                        var listUser = GetEntities<T_FM_USER>(e => listDetailUserID.Contains(e.ID));

                        foreach (var item in listDetailUser)
                        {
                            item.Nav_User = listUser.FirstOrDefault(e => e.ID == item.USER_ID);
                        }

                        foreach (var item in listNewSafeCheckDetail)
                        {
                            // Each detail row gets only the detail users whose
                            // SAFE_CHECK_DETAIL_ID matches its own ID.
                            item.Nav_ListCheckDetailUser = listDetailUser.Where(e => e.SAFE_CHECK_DETAIL_ID == item.ID).ToList();
                        }

                        for (int i = 0; i < listNewSafeCheckDetail.Count; i++)
                        {
                            // A row is dropped when it has no detail users at all, or when none of
                            // them is the logged-in user.
                            if (listNewSafeCheckDetail[i].Nav_ListCheckDetailUser == null || !listNewSafeCheckDetail[i].Nav_ListCheckDetailUser.Any())
                            {
                                // Remove shifts later rows down one place, so i is decremented to
                                // look at the same index again. For example, with rows [d0, d1,
                                // d2], removing d1 at i = 1 sets i back to 0, and the loop's
                                // increment then visits d2 at index 1.
                                listNewSafeCheckDetail.Remove(listNewSafeCheckDetail[i]);
                                i--;
                            }
                            else
                            {
                                var userList = listNewSafeCheckDetail[i].Nav_ListCheckDetailUser.Where(e => e.USER_ID == LoginUserId);
                                if (userList == null || !userList.Any())
                                {
                                    listNewSafeCheckDetail.Remove(listNewSafeCheckDetail[i]);
                                    i--;
                                }
                                else
                                {
                                    foreach (var item in listNewSafeCheckDetail[i].Nav_ListCheckDetailUser)
                                    {
                                        item.Nav_User = listUser.FirstOrDefault(e => e.ID == item.USER_ID);
                                    }
                                }
                            }
                        }
                    }
                    // The filtered list replaces whatever detail collection the main query
                    // produced.
                    result.Nav_ListSafeCheckDetail = listNewSafeCheckDetail;
                    #endregion
                }

                if (result.Nav_ListSafeCheckDetail != null && result.Nav_ListSafeCheckDetail.Any())
                {
                    // Only rows with a CHECK_MAIN_ID are linked: their IDs are collected, fetched
                    // in one call, and each row gets the check main with the matching ID.
                    List<Guid> listMainID = result.Nav_ListSafeCheckDetail.Where(e => e.CHECK_MAIN_ID != null).Select(e => e.CHECK_MAIN_ID.Value).ToList();
                    if (listMainID.Count > 0)
                    {
                        var listMain = GetEntities<T_BS_CHECK_MAIN>(e => listMainID.Contains(e.ID));

                        foreach (var item in result.Nav_ListSafeCheckDetail)
                        {
                            if (item.CHECK_MAIN_ID != null)
                            {
                                item.Nav_CheckMain = listMain.FirstOrDefault(e => e.ID == item.CHECK_MAIN_ID);
                            }
                        }
                    }
                }

                // Looks for a signature record the logged-in user already has on this check,
                // loading the user's signature files down to the file entity.
                var LoginUserSign = GetEntity<T_BS_SAFE_CHECK_USERSIGN>(e => e.SAFE_CHECK_ID == result.ID && e.SUSER_ID == LoginUserId, ("Nav_User.Nav_UserSignFiles.Nav_ImgFile.Nav_File").Split(','));
                if (LoginUserSign == null)
                {
                    var LoginUser = GetEntity<T_FM_USER>(e => e.ID == LoginUserId, ("Nav_UserSignFiles.Nav_ImgFile.Nav_File").Split(','));
                    // With no saved record, a signature record is built in memory from the user's
                    // first signature file only when the user has one. This method does not save
                    // it.
                    if (LoginUser.Nav_UserSignFiles.Count > 0)
                    {
                        var signatureData = new T_BS_SAFE_CHECK_USERSIGN()
                        {
                            ID = Guid.NewGuid(),
                            SAFE_CHECK_ID = result.ID,
                            Nav_User = LoginUser,
                            SUSER_ID = LoginUser.ID,
                            ORG_ID = LoginUser.ORG_ID,
                            Nav_ImgFile = LoginUser.Nav_UserSignFiles[0].Nav_ImgFile
                        };
                        // Copies the image ID so the foreign key matches the navigation set just
                        // above.
                        signatureData.IMG_FILE_ID = signatureData.Nav_ImgFile.ID;

                        // Creates the list if it is null, so Add does not fail. The existing or
                        // new signature record is appended, not substituted.
                        if (result.Nav_ListCheckUserSign == null)
                        {
                            result.Nav_ListCheckUserSign = new List<T_BS_SAFE_CHECK_USERSIGN>();
                        }
                        result.Nav_ListCheckUserSign.Add(signatureData);
                    }
                }
                else
                {
                    if (result.Nav_ListCheckUserSign == null)
                    {
                        result.Nav_ListCheckUserSign = new List<T_BS_SAFE_CHECK_USERSIGN>();
                    }
                    result.Nav_ListCheckUserSign.Add(LoginUserSign);
                }

                #region 删除不需要评价的数据
                // The next loop decides which detail rows go into the response, and listDetailKept
                // holds them.
                var listNew = result.Nav_ListSafeCheckDetail;
                List<T_BS_SAFE_CHECK_DETAIL> listDetailKept = new List<T_BS_SAFE_CHECK_DETAIL>();
                T_BS_SAFE_CHECK_DETAIL_USER PeopleMain = null;
                T_BS_SAFE_CHECK_DETAIL_USER checkedMainUser = null;
                List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUserSorted = null;

                List<T_BS_SAFE_CHECK_DETAIL_QUESTION> questionList = null;

                foreach (var item in listNew)
                {
                    // Picks the logged-in user's row on this detail, either as main checker or as
                    // a user with neither ISCHECK nor ISMAINCHECK set.
                    PeopleMain = item.Nav_ListCheckDetailUser.FirstOrDefault(e => (e.ISMAINCHECK || (!e.ISCHECK && !e.ISMAINCHECK)) && e.USER_ID == LoginUserId);
                    if (PeopleMain != null)
                    {
                        // A user who is not the main checker keeps the row only when some user on
                        // it has both ISCHECK and ISMAINCHECK set. Otherwise continue skips it,
                        // and the row is left out of listDetailKept.
                        if (!PeopleMain.ISMAINCHECK)
                        {
                            checkedMainUser = item.Nav_ListCheckDetailUser.FirstOrDefault(e => e.ISCHECK && e.ISMAINCHECK);
                            if (checkedMainUser == null)
                                continue;
                        }

                        //处理检查结果的描述(安全检查结果 1 表示通过0过不通过2无此项-不需要检查)
                        if (item.CHECKRESULT != null && item.CHECKRESULT > 0)
                        {
                            item.CHECKRESULT_DESCRIPTION = "";

                            // A null or 0 QUESTION_LEVEL gives an empty description. Any other
                            // value is cast to BSQuestionLevelEnum and read through
                            // GetDescription.
                            item.QUESTION_LEVEL_DESCRIPTION = (item.QUESTION_LEVEL == null || item.QUESTION_LEVEL == 0) ? "" : ((BSQuestionLevelEnum)item.QUESTION_LEVEL.Value).GetDescription();
                        }

                        // Reorders the detail users so the logged-in user's row comes first and
                        // the others keep their order. For example, [A, B, C] with B as the
                        // logged-in user becomes [B, A, C].
                        listDetailUserSorted = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
                        listDetailUserSorted.Add(PeopleMain);
                        foreach (var detailUser in item.Nav_ListCheckDetailUser)
                        {
                            if (detailUser.ID != PeopleMain.ID)
                            {
                                listDetailUserSorted.Add(detailUser);
                            }
                        }
                        item.Nav_ListCheckDetailUser = listDetailUserSorted;

                        #region 处理检查描述
                        // CHECKRESULT_DESCRIPTION becomes the DEMAND values of the row's linked
                        // questions, joined by commas. Entries whose Nav_Question is null are
                        // skipped.
                        if (item.Nav_ListCheckDetailQuestion != null && item.Nav_ListCheckDetailQuestion.Count > 0)
                        {
                            questionList = item.Nav_ListCheckDetailQuestion.ToList();

                            for (int i = 0; i < questionList.Count; i++)
                            {
                                //描述-编码
                                if (questionList[i].Nav_Question != null)
                                {
                                    // The comma depends on the index, so "a" and "b" at indexes 0
                                    // and 1 yield "a,b".
                                    item.CHECKRESULT_DESCRIPTION += (i > 0 ? "," : "") + questionList[i].Nav_Question.DEMAND;
                                }
                            }
                        }
                        else
                        {
                            item.CHECKRESULT_DESCRIPTION = "";
                        }
                        #endregion

                        // listDetailKept collects only the items kept for this user; it replaces the
                        // detail list at the end.
                        listDetailKept.Add(item);
                    }
                }
                #endregion


                #region 处理自动加载当出现不合格的时候

                // The default entry is also added to items that were filtered out of listDetailKept,
                // which has no effect on the response.
                if (result.Nav_ListSafeCheckDetail != null && result.Nav_ListSafeCheckDetail.Any())
                {
                    // The loop below uses a copy of the list and works on every detail row,
                    // including rows left out of listDetailKept.
                    List<T_BS_SAFE_CHECK_DETAIL> existItem = result.Nav_ListSafeCheckDetail.ToList();

                    Guid guidWu = new Guid("55555555-5555-5555-5555-555555555555");

                    // The blank entries added below point at the question with this fixed ID, so
                    // the method makes sure that question exists first.
                    T_BS_CHECK_QUESTION wuquestion = GetEntity<T_BS_CHECK_QUESTION>(e => e.ID == guidWu);
                    if (wuquestion == null)
                    {
                        // When the question is missing, this in-memory entity is the one attached
                        // to the blank entries, and the raw SQL further down writes the rows to
                        // the database.
                        wuquestion = new T_BS_CHECK_QUESTION { ID = guidWu, DESCREPTION = "无", NUM = 0, IS_DELETED = false, ORG_ID = result.ORG_ID };

                        T_BS_CHECK_QUESTION wuquestion2 = new T_BS_CHECK_QUESTION { ID = new Guid("77777777-7777-7777-7777-777777777777"), DESCREPTION = "其他", NUM = 0, IS_DELETED = false, ORG_ID = result.ORG_ID };

                        // MFlowPermitService is cast to ICommonService to reach its unit of work,
                        // which is then searched for a TenantInfo property.
                        var commonService = (ICommonService)MFlowPermitService;

                        var _unitOfWork = commonService.UnitWork();
                        var dbContextType = _unitOfWork.GetType();
                        // Non-public instance properties are included, so TenantInfo is found even
                        // if it is not public.
                        var properties = dbContextType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                        List<string> strList = new List<string>();
                        TenantInfo tenantInfo = null;

                        foreach (PropertyInfo property in properties)
                        {
                            if (property.Name == "TenantInfo")
                            {
                                tenantInfo = (TenantInfo)property.GetValue(_unitOfWork);
                                break;
                            }
                        }

                        // Inserts go through a MigrationContext opened on the tenant's own
                        // connection string. An empty connection string ends the request with the
                        // exception below.
                        if (!string.IsNullOrEmpty(tenantInfo.Conn))
                        {
                            using (var dbContextMigration = new MigrationContext(tenantInfo.Conn))
                            {
                                // Two rows with fixed IDs are inserted in one batch, with
                                // result.ORG_ID formatted into the ORG_ID column of both.
                                string sql = string.Format("INSERT INTO[T_BS_CHECK_QUESTION]([ID],[DESCREPTION],[DEMAND],[NUM],[ENABLE_STATUS],[IS_DELETED],[ORG_ID],[ENTITY_ORG_TPYE],[FORM_ID],[FLOW_STATUS],[FLOW_SEND_STATUS],[FLOW_ID],[CREATE_TIME],[MODIFY_TIME],[CREATER_ID],[MODIFIER_ID],[CHECK_CONTENTS_ID],[QUESTION_LEVEL])VALUES('55555555-5555-5555-5555-555555555555', '无', null, 0, 0, 0,'{0}',0 ,null,0 ,0,null,GETDATE() ,GETDATE() ,null ,null,null ,0) INSERT INTO[T_BS_CHECK_QUESTION]([ID],[DESCREPTION],[DEMAND],[NUM],[ENABLE_STATUS],[IS_DELETED],[ORG_ID],[ENTITY_ORG_TPYE],[FORM_ID],[FLOW_STATUS],[FLOW_SEND_STATUS],[FLOW_ID],[CREATE_TIME],[MODIFY_TIME],[CREATER_ID],[MODIFIER_ID],[CHECK_CONTENTS_ID],[QUESTION_LEVEL])VALUES('77777777-7777-7777-7777-777777777777', '其他', null, 0, 0, 0,'{0}',0 ,null,0 ,0,null,GETDATE() ,GETDATE() ,null ,null,null ,0)", result.ORG_ID);
                                dbContextMigration.ExecuteSqlCommand(sql);
                                dbContextMigration.SaveChanges();
                            }
                        }
                        else
                        {
                            throw new Exception("请联系管理员添加检查问题描述（T_BS_CHECK_QUESTION 【5555】）");
                        }
                    }

                    T_BS_SAFE_CHECK_DETAIL_QUESTION questionBlank = null;

                    // A row whose CHECKRESULT is null, 0 or CHECKRESULTEnum.未发现问题 is marked
                    // ISAUTOLOAD and gets a new question entry pointing at guidWu. Any other
                    // result sets ISAUTOLOAD to false and adds nothing.
                    foreach (var item in existItem)
                    {
                        //通过安全检查结果来给默认值
                        if (item.CHECKRESULT != null && item.CHECKRESULT != (int)CHECKRESULTEnum.未发现问题 && item.CHECKRESULT != 0)
                        {
                            //不自动加载空白的题
                            item.ISAUTOLOAD = false;
                        }
                        else
                        {
                            item.ISAUTOLOAD = true;
                            questionBlank = new T_BS_SAFE_CHECK_DETAIL_QUESTION
                            {
                                ID = Guid.NewGuid(),
                                SAFE_CHECK_ID = item.SAFE_CHECK_ID,
                                SAFE_CHECK_DETAIL_ID = item.ID,
                                SAFE_CHECK_QUESTION_ID = guidWu,
                                Nav_Question = wuquestion,
                                IS_DELETED = false,
                                ORG_ID = item.ORG_ID
                            };

                            // The entry is only added to the in-memory collection and gets a new
                            // ID, so every call adds a fresh default entry.
                            item.Nav_ListCheckDetailQuestion.Add(questionBlank);
                        }
                    }
                }
                #endregion

                #region 排序，按照序号升序
                if (listDetailKept != null && listDetailKept.Any())
                {
                    // Rows are ordered by ROW_NO ascending. OrderBy is stable, so rows with equal
                    // ROW_NO keep their current order.
                    listDetailKept = listDetailKept.OrderBy(e => e.ROW_NO).ToList();
                }
                #endregion

                // Only the kept rows reach the response, so rows skipped above are dropped even
                // though the default question was added to them.
                result.Nav_ListSafeCheckDetail = listDetailKept;
                return result;
            }, 0);
        }


        /// <summary>
        /// 安全检查分页列表
        /// </summary>
        /// <param name="pageFilter">分页过滤条件</param>
        /// <returns>安全检查分页信息</returns>
        [HttpPost]
        [Route("CheckListPaged")]
        public PagedActionResult<T_BS_SAFE_CHECK> CheckListPaged([FromBody]KeywordPageFilter pageFilter)
        {
            // The page and its total count come from the paged filter, and the detail data is
            // attached only when the page is not empty.
            return SafeGetPagedData<T_BS_SAFE_CHECK>(pagedModel =>
            {
                var page = GetOrderPageEntities<T_BS_SAFE_CHECK>(null, pageFilter);
                pagedModel.Data = page.Data;
                pagedModel.TotalCount = page.TotalCount;
                if (pagedModel.Data != null && pagedModel.Data.Any())
                {
                    //获取主数据
                    List<Guid> listSafeCheckID = pagedModel.Data.Select(e => e.ID).ToList();
                    // All non-deleted detail rows for every check on the page are fetched in one
                    // call with their detail users. For a page of 10 checks, that is one detail
                    // call and one user call, not 10 of each.
                    var listDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => listSafeCheckID.Contains(e.SAFE_CHECK_ID) && !e.IS_DELETED, null, "Nav_ListCheckDetailUser").ToList();
                    // Collects the distinct user IDs across all detail users on the page, so each
                    // user is fetched once even if assigned to many rows.
                    var listDetailUserID = listDetail.SelectMany(e => e.Nav_ListCheckDetailUser).Select(e => e.USER_ID).Distinct().ToList();
                    var listUser = GetEntities<T_FM_USER>(e => listDetailUserID.Contains(e.ID));

                    foreach (var item in listDetail)
                    {
                        foreach (var detailUser in item.Nav_ListCheckDetailUser)
                        {
                            detailUser.Nav_User = listUser.FirstOrDefault(e => e.ID == detailUser.USER_ID);
                        }
                    }

                    // Each check on the page gets the detail rows whose SAFE_CHECK_ID equals its
                    // ID. A check with none gets an empty list.
                    foreach (var item in pagedModel.Data)
                    {
                        item.Nav_ListSafeCheckDetail = listDetail.Where(e2 => e2.SAFE_CHECK_ID == item.ID).ToList();
                    }
                }
            });
        }
    }
}

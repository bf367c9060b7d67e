/*
 * Turns one request of inspection findings for a safety check into a set of linked records and
 * saves them together. The request is checked first, then each detail gets a new ID that its files
 * and reasons are repointed to. Next, one contents record is built, and details are grouped into
 * main records by project, category and question level. Each detail gets a question row, a
 * detail-question link and one user link per inspector. Project, category and risk-area links are
 * added only when the check does not already have them, and everything is written in one
 * UnifiedCommit call.
 */
using Autofac;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.MS.Domain.Entities.BS;
using Newtonsoft.Json;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查-外聘WebApi
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        #region 记录检查

        #region 添加检查记录

        /// <summary>
        /// 添加检查记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddCheckRecord")]
        public JsonActionResult<bool> AddCheckRecord([FromBody] ModelSafeCheckRecordAdd entity)
        {
            // These stay null when SAFE_CHECK_ID is empty, but in that case the first check inside
            // SafeExecute throws before they are read, so the lookups below never see null.
            IEnumerable<T_BS_SAFE_CHECK_PROJECT> listCheakProject = null;
            IEnumerable<T_BS_SAFE_CHECK_RISK_AREA> listCheakArea = null;
            IEnumerable<T_BS_SAFE_CHECK_PROJECT_CATEGORY> listCheakCategory = null;
            if (entity.SAFE_CHECK_ID != Guid.Empty)
            {
                // The existing project, area and category links of this check are loaded before
                // SafeExecute runs; they are used later so the same link is not added twice.
                listCheakProject = GetEntities<T_BS_SAFE_CHECK_PROJECT>(e => e.SAFE_CHECK_ID == entity.SAFE_CHECK_ID);
                listCheakArea = GetEntities<T_BS_SAFE_CHECK_RISK_AREA>(e => e.SAFE_CHECK_ID == entity.SAFE_CHECK_ID);
                listCheakCategory = GetEntities<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(e => e.SAFE_CHECK_ID == entity.SAFE_CHECK_ID);
            }
            return SafeExecute(() =>
            {
                // This guard is what makes the possibly-null lists loaded above unreachable in the
                // rest of the lambda.
                if (entity.SAFE_CHECK_ID == Guid.Empty)
                {
                    throw new Exception("获取信息失败，请让检查页面加载完成后再操作！");
                }
                if (entity.Nav_ListCheckDetail == null
                    || !entity.Nav_ListCheckDetail.Any())
                {
                    throw new Exception("请添加检查记录后再提交！");
                }
                if (entity.Nav_ListUserCheck == null
                    || !entity.Nav_ListUserCheck.Any())
                {
                    throw new Exception("获取检查人员信息失败！");
                }
                // The first pass gives every detail a fresh ID, replacing any ID the client sent.
                // It also points the detail's files and reasons at that ID, so those child rows
                // match the detail rows saved later.
                foreach (var item in entity.Nav_ListCheckDetail)
                {
                    item.ID = Guid.NewGuid();
                    if (item.Nav_Files != null && item.Nav_Files.Any())
                    {
                        foreach (var file in item.Nav_Files)
                        {
                            file.SAFE_CHECK_DETAIL_ID = item.ID;
                        }
                    }
                    if (item.Nav_ListCheckDetailReason != null && item.Nav_ListCheckDetailReason.Any())
                    {
                        foreach (var reson in item.Nav_ListCheckDetailReason)
                        {
                            reson.CHECK_DETAIL_ID = item.ID;
                        }
                    }
                }
                // The user ID and timestamp are read once, so every row created by this request
                // carries the same creator and creation time.
                Guid? userId = AppContext.CurrentSession.UserID;
                DateTime now = DateTime.Now;
                #region 创建保存List
                List<T_BS_CHECK_MAIN> listMain = new List<T_BS_CHECK_MAIN>();
                List<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT> listModelMainDep = new List<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT>();
                var listUser = entity.Nav_ListUserCheck.ToList();
                // One contents record is made per request, and every detail, main record and
                // question created below points to its ID.
                var contents = new T_BS_CHECK_CONTENTS();
                contents.ID = Guid.NewGuid();
                contents.CHECKCONTENT = entity.CHECKCONTENT;
                contents.CHECKOBJECT = entity.CHECKOBJECT;
                contents.ORG_ID = entity.ORG_ID;
                contents.CREATER_ID = userId;
                contents.CREATE_TIME = now;
                List<T_BS_CHECK_QUESTION> listQuestion = new List<T_BS_CHECK_QUESTION>();
                List<T_BS_SAFE_CHECK_DETAIL> listDetail = new List<T_BS_SAFE_CHECK_DETAIL>();
                List<T_BS_SAFE_CHECK_DETAIL_USER> listDetailUser = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
                List<T_BS_SAFE_CHECK_DETAIL_REASON> listDetailReason = new List<T_BS_SAFE_CHECK_DETAIL_REASON>();
                List<T_BS_SAFE_CHECK_DETAIL_FILE> listDetailFiles = new List<T_BS_SAFE_CHECK_DETAIL_FILE>();
                List<T_BS_SAFE_CHECK_DETAIL_QUESTION> listDetailQuestion = new List<T_BS_SAFE_CHECK_DETAIL_QUESTION>();
                T_BS_CHECK_MAIN main = null;
                // rowNo counts details from 1 in request order. With entity.ROW_NO of 10 and three
                // details, the details get ROW_NO 11, 12 and 13, and their questions get NUM 1, 2
                // and 3.
                int rowNo = 0;
                // Stays null unless the check has no link to the request's risk area yet; it is
                // then saved in the commit below.
                T_BS_SAFE_CHECK_RISK_AREA cheakAreaAdd = null;
                List<T_BS_SAFE_CHECK_PROJECT> listCheakProjectAdd = new List<T_BS_SAFE_CHECK_PROJECT>();
                List<T_BS_SAFE_CHECK_PROJECT_CATEGORY> listCheakCategoryAdd = new List<T_BS_SAFE_CHECK_PROJECT_CATEGORY>();
                #endregion
                foreach (var item in entity.Nav_ListCheckDetail)
                {
                    rowNo++;
                    item.CHECK_CONTENTS_ID = contents.ID;
                    item.ROW_NO = entity.ROW_NO + rowNo;
                    item.SAFE_CHECK_ID = entity.SAFE_CHECK_ID;
                    item.CHECKCONTENT = entity.CHECKCONTENT;
                    item.ISMAINCHANGE = false;
                    // Every detail from this endpoint is stored as a contractor check with a
                    // problem result, whatever the client sent in these fields.
                    item.CHECKTYPE = (int)BSCheckTypeEnum.Contractor;
                    item.CHECKRESULT = (int)CHECKRESULTEnum.问题;
                    item.RISK_AREA_ID = entity.RISK_AREA_ID;
                    // This new question ID is shared by the question row, the detail-question link
                    // and, for the first detail of a group, the main record.
                    item.CHECK_QUESTION_ID = Guid.NewGuid();
                    // QUESTION_LEVEL must be set on every detail: reading .Value on a null
                    // nullable throws, which ends the request before anything is saved. Only the
                    // big-risk level marks the detail as a serious risk.
                    item.SERIOUS_RISK = item.QUESTION_LEVEL.Value == (int)BSQuestionLevelEnum.BigRisk ? BSSeriousRiskEnum.Yes : BSSeriousRiskEnum.No;
                    item.IS_REJECTING = false;
                    item.DEPARTMENT_ID = entity.DEPARTMENT_ID;
                    // Details are grouped by project, category and question level. For example,
                    // A(P1,C1,level 1), B(P1,C1,level 1) and C(P1,C2,level 1) give two main
                    // records: A and B share one, and C gets its own.
                    main = listMain.FirstOrDefault(e => e.CHECK_PROJECT_ID == item.CHECK_PROJECT_ID
                        && e.CHECK_PROJECT_CATEGORY_ID == item.CHECK_PROJECT_CATEGORY_ID
                        && e.QUESTION_LEVEL == item.QUESTION_LEVEL);
                    // A new main record takes its question ID and serious-risk flag from the first
                    // detail of its group; later details in the same group only link to it.
                    if (main == null)
                    {
                        main = new T_BS_CHECK_MAIN();
                        main.ID = Guid.NewGuid();
                        main.ORG_ID = entity.ORG_ID;
                        main.CHECKOBJECT = (int)entity.CHECKOBJECT;
                        main.CHECK_PROJECT_ID = item.CHECK_PROJECT_ID;
                        main.CHECK_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_CATEGORY_ID;
                        main.QUESTION_LEVEL = item.QUESTION_LEVEL.Value;
                        main.CHECK_QUESTION_ID = item.CHECK_QUESTION_ID;
                        main.CHECKCONTENT = entity.CHECKCONTENT;
                        main.SERIOUS_RISK = (int)item.SERIOUS_RISK.Value;
                        main.CHECK_TYPE_ID = entity.CHECK_TYPE_ID;
                        main.CHECK_TYPE_LEVEL_ID = entity.CHECK_TYPE_LEVEL_ID;
                        main.RISK_AREA_ID = entity.RISK_AREA_ID;
                        main.ENABLE_STATUS = (int)BSEnableStatusEnum.NotEnabled;
                        main.ISRISK = true;
                        main.CHECK_CONTENTS_ID = contents.ID;
                        main.CREATER_ID = userId;
                        main.CREATE_TIME = now;
                        listMain.Add(main);
                    }
                    // The detail is tied to its group's main record, whether that record was just
                    // created or found in listMain.
                    item.CHECK_MAIN_ID = main.ID;
                    listDetail.Add(item);
                    // NUM is the detail's position within this request, not the ROW_NO offset by
                    // entity.ROW_NO.
                    listQuestion.Add(new T_BS_CHECK_QUESTION()
                    {
                        ID = item.CHECK_QUESTION_ID.Value,
                        CHECK_CONTENTS_ID = contents.ID,
                        DESCREPTION = item.DESCREPTION,
                        DEMAND = item.DEMAND,
                        QUESTION_LEVEL = (BSQuestionLevelEnum)main.QUESTION_LEVEL,
                        NUM = rowNo,
                        SERIOUS_RISK = (int)item.SERIOUS_RISK.Value,
                        ORG_ID = entity.ORG_ID,
                    });
                    // The detail-question row links the detail to the question created for it,
                    // through the shared CHECK_QUESTION_ID.
                    listDetailQuestion.Add(new T_BS_SAFE_CHECK_DETAIL_QUESTION()
                    {
                        ID = Guid.NewGuid(),
                        ORG_ID = entity.ORG_ID,
                        CREATER_ID = userId,
                        CREATE_TIME = now,
                        SAFE_CHECK_ID = entity.SAFE_CHECK_ID,
                        SAFE_CHECK_DETAIL_ID = item.ID,
                        SAFE_CHECK_QUESTION_ID = item.CHECK_QUESTION_ID,
                    });
                    // Every inspector is linked to every detail. With 3 details and 2 users this
                    // gives 6 rows.
                    foreach (var user in listUser)
                    {
                        // Each inspector's state flags are copied as sent, so all details in the
                        // request get the same values for a given user.
                        listDetailUser.Add(new T_BS_SAFE_CHECK_DETAIL_USER()
                        {
                            ID = Guid.NewGuid(),
                            USER_ID = user.USER_ID,
                            SAFE_CHECK_ID = entity.SAFE_CHECK_ID,
                            SAFE_CHECK_DETAIL_ID = item.ID,
                            SAFECHECKSTATE = user.SAFECHECKSTATE,
                            ISMAINCHECK = user.ISMAINCHECK,
                            ISSAMEMAINCHECKOK = user.ISSAMEMAINCHECKOK,
                            ISCHECK = user.ISCHECK,
                            ORG_ID = entity.ORG_ID,
                            CREATER_ID = userId,
                            CREATE_TIME = now,
                        });
                    }
                    // Reasons get the shared creator and time, are moved into their own batch, and
                    // are cleared from the detail, so they are saved only through
                    // listDetailReason.
                    if (item.Nav_ListCheckDetailReason != null && item.Nav_ListCheckDetailReason.Any())
                    {
                        foreach (var reason in item.Nav_ListCheckDetailReason)
                        {
                            reason.CREATER_ID = userId;
                            reason.CREATE_TIME = now;
                        }
                        listDetailReason.AddRange(item.Nav_ListCheckDetailReason);
                        item.Nav_ListCheckDetailReason = null;
                    }
                    // Files are handled the same way as reasons: stamped with the check ID,
                    // creator and time, queued in listDetailFiles, then cleared from the detail.
                    if (item.Nav_Files != null && item.Nav_Files.Any())
                    {
                        foreach (var file in item.Nav_Files)
                        {
                            file.SAFE_CHECK_ID = entity.SAFE_CHECK_ID;
                            file.CREATER_ID = userId;
                            file.CREATE_TIME = now;
                        }
                        listDetailFiles.AddRange(item.Nav_Files);
                        item.Nav_Files = null;
                    }

                    //检查记录添加，保存检查项目与检查项目种类
                    //检查项目
                    var cheakProject = listCheakProject.FirstOrDefault(e => e.CHECK_PROJECT_ID == item.CHECK_PROJECT_ID)
                        ??
                                                                            listCheakProjectAdd.FirstOrDefault(e => e.CHECK_PROJECT_ID == item.CHECK_PROJECT_ID);
                    // CHECK_PROJECT_ID.Value throws if a detail has no project, and that error
                    // also ends the request before saving.
                    if (cheakProject == null)
                        listCheakProjectAdd.Add(new T_BS_SAFE_CHECK_PROJECT()
                        {
                            ID = Guid.NewGuid(),
                            ORG_ID = entity.ORG_ID,
                            CREATER_ID = userId,
                            CREATE_TIME = now,
                            SAFE_CHECK_ID = entity.SAFE_CHECK_ID,
                            CHECK_PROJECT_ID = item.CHECK_PROJECT_ID.Value
                        });

                    //检查项目种类
                    var cheakCategory = listCheakCategory.FirstOrDefault(e => e.CHECK_PROJECT_CATEGORY_ID == item.CHECK_PROJECT_CATEGORY_ID)
                        ??
                                        listCheakCategoryAdd.FirstOrDefault(e => e.CHECK_PROJECT_CATEGORY_ID == item.CHECK_PROJECT_CATEGORY_ID);
                    if (cheakCategory == null)
                        listCheakCategoryAdd.Add(new T_BS_SAFE_CHECK_PROJECT_CATEGORY()
                        {
                            ID = Guid.NewGuid(),
                            ORG_ID = entity.ORG_ID,
                            CREATER_ID = userId,
                            CREATE_TIME = now,
                            SAFE_CHECK_ID = entity.SAFE_CHECK_ID,
                            CHECK_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_CATEGORY_ID.Value
                        });
                }
                //添加部门关系
                foreach (var item in listMain)
                {
                    listModelMainDep.Add(new T_BS_CHECK_CONTENT_MAIN_DEPARTMENT()
                    {
                        ID = Guid.NewGuid(),
                        MAIN_ID = item.ID,
                        RESPONOBJECT = BSPLANCHECKOBJECTEnum.Contractor,
                        DEPARTMENT_ID = AppContext.CurrentSession.DepartmentID,
                        ORG_ID = entity.ORG_ID,
                        CREATER_ID = userId,
                        CREATE_TIME = now,
                    });
                }
                //检查区域
                var cheak = (listCheakArea).FirstOrDefault(e => e.RISK_AREA_ID == entity.RISK_AREA_ID);
                if (cheak == null)
                {
                    cheakAreaAdd = new T_BS_SAFE_CHECK_RISK_AREA()
                    {
                        ID = Guid.NewGuid(),
                        ORG_ID = entity.ORG_ID,
                        CREATER_ID = userId,
                        CREATE_TIME = now,
                        SAFE_CHECK_ID = entity.SAFE_CHECK_ID,
                        RISK_AREA_ID = entity.RISK_AREA_ID,
                    };
                }
                // All rows are written through NoCommit calls inside one UnifiedCommit, so the
                // batches are committed together. The contents and area records go through
                // UpdateEntityNoCommit, while the lists use the batch save.
                UnifiedCommit(() =>
                {
                    // The Any checks skip empty batches. For example, listMain is empty only if no
                    // details were processed, and the reason and file lists are empty when no
                    // detail sent any.
                    if (listMain != null && listMain.Any()) BantchSaveEntityNoCommit<T_BS_CHECK_MAIN>(listMain);
                    if (listModelMainDep != null && listModelMainDep.Any()) BantchSaveEntityNoCommit<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT>(listModelMainDep);
                    if (contents != null) UpdateEntityNoCommit(contents);
                    if (listQuestion != null && listQuestion.Any()) BantchSaveEntityNoCommit<T_BS_CHECK_QUESTION>(listQuestion);
                    if (listDetail != null && listDetail.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL>(listDetail);
                    if (listDetailQuestion != null && listDetailQuestion.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_QUESTION>(listDetailQuestion);
                    if (listDetailUser != null && listDetailUser.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDetailUser);
                    if (listDetailReason != null && listDetailReason.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_REASON>(listDetailReason);
                    if (listDetailFiles != null && listDetailFiles.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_FILE>(listDetailFiles);
                    if (cheakAreaAdd != null) UpdateEntityNoCommit(cheakAreaAdd);
                    // The project and category lists hold only links missing from the check, so
                    // they are empty when every project and category was already linked.
                    if (listCheakProjectAdd != null && listCheakProjectAdd.Any()) BantchSaveEntityNoCommit(listCheakProjectAdd);
                    if (listCheakCategoryAdd != null && listCheakCategoryAdd.Any()) BantchSaveEntityNoCommit(listCheakCategoryAdd);
                });

                // True is returned only after the commit call returns; any exception thrown above
                // leaves the lambda through SafeExecute instead.
                return true;
            });
        }

        #endregion


        #endregion
    }
}

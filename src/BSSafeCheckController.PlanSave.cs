/*
 * Handles a POST that saves a complete safety-check plan with its detail rows, per-row checkers,
 * law links, area, project and category link rows, and files. It first checks the submitted graph
 * and the caller's right to edit it, using the stored record when one exists. It then prepares the
 * rows: it assigns main and confirming checkers, builds CHECKPROOF text from linked standards,
 * prunes or adds link rows to match the details, and composes the CheckUsers name list. Next it
 * flags stored rows missing from the submission as deleted and collects IDs of stored link and
 * checker rows to delete, and clears navigation properties so each table is written by its own
 * batch call. A plan in status 待完成 is written in one UnifiedCommit; any other status also gets an
 * approval record through MFlowPermitService.InsertApprove, which receives the same writes as a
 * delegate.
 */
using Microsoft.AspNetCore.Mvc;
using System.Data;
using NORNEZA.Infrastructure.Core;
using System.Linq.Expressions;
using NORNEZA.Infrastructure.Api;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using NORNEZA.BaseData.Domain.IServices.FM;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using NORNEZA.MS.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.SC.SC;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Runtime.Intrinsics.X86;
using System.ServiceModel;
using System.Security.Policy;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查表-Controller
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {

        #region WEB API 方法


        /// <summary>
        /// 修改完整的安全检查表包括子表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_SAFE_CHECK entity)
        {

            // The whole body runs inside SafeExecute. Every validation failure below is raised as
            // an exception, so a rejected request never reaches the write calls near the end, and
            // true is returned only when nothing threw.
            return SafeExecute(() =>
            {

                //1、判断检查详细为空的情况
                if (entity.Nav_ListSafeCheckDetail == null || !entity.Nav_ListSafeCheckDetail.Any())
                {
                    // ThrowError is given the message code 010001 with the text as its argument;
                    // the later checks throw plain exceptions with the text inline.
                    base.ThrowError("010001", new object[] { "检查明细不能为空【选择检查项目分类，系统会自动带出检查明细】!" });
                }
                // The full submitted list, including rows the client flagged IS_DELETED; only the
                // filtered copy below is used afterwards.
                List<T_BS_SAFE_CHECK_DETAIL> listAllCheckListDetail = entity.Nav_ListSafeCheckDetail.ToList();

                // Rows the client flagged deleted are dropped here and never saved directly.
                // Because they are then absent from listDetail, step 3 finds their stored copies
                // missing and flags those deleted instead.
                List<T_BS_SAFE_CHECK_DETAIL> listDetail = listAllCheckListDetail.FindAll(e => e.IS_DELETED == false);

                // Accumulates the law links of every kept detail row; it feeds both the CHECKPROOF
                // text in step 2.4 and the batch save of T_BS_SAFE_CHECK_DETAIL_LAW.
                List<T_BS_SAFE_CHECK_DETAIL_LAW> listDetailLaw = new List<T_BS_SAFE_CHECK_DETAIL_LAW>();
                IEnumerable<T_BS_SAFE_CHECK_DETAIL_LAW> listTempDetailLaw = null;

                // A submission whose rows are all flagged deleted passes the first check but fails
                // here.
                if (listDetail == null || listDetail.Count < 1)
                {
                    throw new Exception("检查明细不能为空【选择检查项目分类，系统会自动带出检查明细】!");
                }

                // Area, project and category lists must each be non-empty. Later code reads
                // Nav_ListCheckRiskArea.Count and Nav_ListCheckProject.Count without a null test
                // and relies on these checks.
                if (entity.Nav_ListCheckRiskArea == null || !entity.Nav_ListCheckRiskArea.Any())
                {
                    throw new Exception("请选择检查区域!");
                }
                if (entity.Nav_ListCheckProject == null || !entity.Nav_ListCheckProject.Any())
                {
                    throw new Exception("请选择检查项目!");
                }
                if (entity.Nav_ListCheckProjectCategory == null || !entity.Nav_ListCheckProjectCategory.Any())
                {
                    throw new Exception("请选择检查项目分类!");
                }



                //2、对检查详细进行天验证

                //2.0检查时间必须大等于创建时间、必须大1等于当前时间
                if (entity.CHECKTIME == null)
                {
                    throw new Exception("请选择检查时间!");
                }
                // This is a lifted comparison on nullable DateTime: if CREATE_TIME is null the
                // result is false and the check passes.
                if (entity.CHECKTIME < entity.CREATE_TIME)
                {
                    throw new Exception("检查时间不能小于系统创建表单时间【" + entity.CREATE_TIME + "】!");
                }
                // The check time is compared with the server clock including the time of day, so a
                // time earlier today is rejected.
                if (entity.CHECKTIME.Value < DateTime.Now)
                {
                    throw new Exception("检查时间不能小于当前时间!");
                }
                // Only the date parts are compared. A check later on the limit day passes; a check
                // on the following day fails.
                if (entity.LIMITDATETIME != null && entity.LIMITDATETIME.Value.Date < entity.CHECKTIME.Value.Date)
                {
                    throw new Exception("该检查任务检查日期不能超过【" + entity.LIMITDATETIME.Value.Date.ToString("yyyy-MM-dd") + "】");
                }



                // This extra rule applies to task-linked plans only when a task ID is given, the
                // server clock is in hour 23, and the check time falls today in hour 23. In that
                // case the notification task is loaded and the check time may not precede its
                // start.
                if (entity.TaskID != Guid.Empty && DateTime.Now.Hour == 23 && entity.CHECKTIME.Value.ToString("yyyy-MM-dd") == DateTime.Now.ToString("yyyy-MM-dd") && entity.CHECKTIME.Value.Hour == 23)
                {

                    var Task = GetEntity<T_FM_NOTIFICATION_TASK>(entity.TaskID);
                    if (Task.TASK_STARTDT > entity.CHECKTIME.Value)
                    {
                        // The message shows both task start and end, but only the start is
                        // compared here.
                        throw new Exception("检查时间必须在【" + Task.TASK_STARTDT.ToString("yyyy-MM-dd HH:mm") + " ~" + Task.TASK_ENDDT.ToString("yyyy-MM-dd HH:mm") + "】期间！");
                    }
                }


                //2.1检验字段的是否为空，属性变化情况
                //通过创建人ID是否为空，来判断的代码补充
                //主要用于第三方接口发过来的检查人员，防止没有CREACTTYPEEnum.人工录入 类型的问题
                if (entity.CREATER_ID == null || entity.USERID_DOPLAN == null)
                {
                    // If either field is missing, both are overwritten with the current session
                    // user. A stored planner is therefore replaced even when only the creator was
                    // null.
                    entity.CREATER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                    entity.USERID_DOPLAN = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;

                }

                //以数据库中已保存的记录判断操作权限
                var entityDB = GetEntity<T_BS_SAFE_CHECK>(entity.ID);
                // Permissions are judged from the stored record's creation type and planner when
                // the record exists. The submitted values count only for a plan not yet in the
                // database.
                var creactTypeStored = entityDB != null ? entityDB.CREACTTYPE : entity.CREACTTYPE;
                var planUserIDStored = entityDB?.USERID_DOPLAN ?? entity.USERID_DOPLAN;

                // A session whose user name is exactly "admin" skips both ownership checks.
                if (NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserName != "admin")
                {
                    // For a system-generated plan, ownership comes from the notification task
                    // whose SOURCE_DATA_ID is this plan, and only that task's user may edit.
                    // Otherwise only the stored planner (USERID_DOPLAN) may.
                    if (creactTypeStored == CREACTTYPEEnum.系统生成)
                    {
                        var Task = GetEntity<T_FM_NOTIFICATION_TASK>(a => a.SOURCE_DATA_ID == entity.ID);
                        if (Task.USER_ID != NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID)
                        {
                            throw new Exception("该系统生成的任务制定，只能由" + Task.USER_NAME + "本人操作!");
                        }
                    }
                    else
                    {
                        if (planUserIDStored != NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID)
                        {
                            throw new Exception("不能修改他人创建的任务制定!");
                        }
                    }
                }


                //获取当前登录账户组织ID
                Guid? idOrg = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.OrgId;

                // The files are held here and the entity's navigation is cleared below, so the
                // entity update does not carry them; they are written by their own batch save.
                ICollection<T_BS_SAFE_CHECK_FILE> files = entity.Nav_Files;
                List<T_BS_SAFE_CHECK_DETAIL_USER> listUser = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
                List<T_BS_SAFE_CHECK_DETAIL_USER> listUserTemp = null;
                // Records the ID of every non-deleted checker submitted on any row. These IDs are
                // later taken off the checker delete list, so such rows are never deleted by this
                // request.
                List<Guid> listDelUserOtherID = new List<Guid>();
                T_BS_SAFE_CHECK_DETAIL_USER userTemp = null;

                // Each list collects 1-based row positions (i + 1) within listDetail for one kind
                // of missing data, so one message can name all bad rows at once. They are filled
                // only when the status is not 待完成.
                List<int> mainCheckNull = new List<int>();
                List<int> checkTypeNull = new List<int>();
                List<int> CheckCategoryNull = new List<int>();
                List<int> CheckContentEmpty = new List<int>();
                List<int> areaNull = new List<int>();
                List<int> peopleLess = new List<int>();

                entity.Nav_Files = null;
                // This stays Guid.Empty throughout. It is the marker compared against each
                // checker's SAFE_CHECK_ID.
                Guid preID = Guid.Empty;


                // Holds the distinct user IDs of all non-deleted checkers across rows, used to
                // look up names for CheckUsers.
                List<Guid> listUserID = new List<Guid>();//存放用户ID
                //2.1、对明细进行管理，不用直接调用仓储中管理方法，自己封装一下，主要字段名称不一样，需要修改
                for (int i = 0; i < listDetail.Count; i++)
                {

                    if (!listDetail[i].IS_DELETED)
                    {
                        // Required-field checks apply only when the plan is not in status 待完成. A
                        // plan in that status may be saved with incomplete rows.
                        if (entity.STATUSPLAN != (int)BSStatusPlanEnum.待完成)
                        {

                            // The count covers the whole checker collection, entries flagged
                            // deleted included. Zero checkers puts the row in mainCheckNull and
                            // exactly one puts it in peopleLess; two or more pass.
                            if (listDetail[i].Nav_ListCheckDetailUser == null || listDetail[i].Nav_ListCheckDetailUser.Count < 1)
                            {
                                //必有检查人员
                                mainCheckNull.Add(i + 1);
                            }
                            else if (listDetail[i].Nav_ListCheckDetailUser.Count == 1)
                            {
                                peopleLess.Add(i + 1);
                            }
                            if (!listDetail[i].CHECK_PROJECT_ID.HasValue)
                            {
                                //必有检查类型
                                checkTypeNull.Add(i + 1);
                            }
                            if (!listDetail[i].CHECK_PROJECT_CATEGORY_ID.HasValue)
                            {
                                //必有检查分类
                                CheckCategoryNull.Add(i + 1);
                            }
                            if (string.IsNullOrEmpty(listDetail[i].CHECKCONTENT))
                            {
                                //必有检查内容
                                CheckContentEmpty.Add(i + 1);
                            }
                            if (!listDetail[i].RISK_AREA_ID.HasValue)
                            {
                                //必有检查区域
                                areaNull.Add(i + 1);
                            }
                        }

                        // A row tied to a check main gets it reloaded with its project and
                        // project-category navigations; a row without one has the navigation
                        // cleared. Rows without CHECK_MAIN_ID are examined again when missing area
                        // and project links are added.
                        if (listDetail[i].CHECK_MAIN_ID.HasValue)
                        {
                            listDetail[i].Nav_CheckMain = GetEntity<T_BS_CHECK_MAIN>(listDetail[i].CHECK_MAIN_ID.Value, "Nav_CheckProject", "Nav_CheckProjectProjectCategory.Nav_CheckProjectCategory");
                        }
                        else
                        {
                            listDetail[i].Nav_CheckMain = null;
                        }
                    }

                    // Checkers of a row are processed only while no row so far has been recorded
                    // with zero or one checker. Once such a row exists, step 2.5 throws anyway,
                    // because those lists fill only outside status 待完成.
                    if (mainCheckNull.Count < 1 && peopleLess.Count < 1 && !listDetail[i].IS_DELETED && listDetail[i].Nav_ListCheckDetailUser != null && listDetail[i].Nav_ListCheckDetailUser.Count > 0)
                    {
                        //2.2、对检人明细进行管理处理

                        listUserTemp = listDetail[i].Nav_ListCheckDetailUser.Where(e => e.IS_DELETED == false).ToList();

                        // All kept checker IDs of the row are recorded before the skip test below,
                        // so even checkers not stamped here are protected from the later delete
                        // list.
                        listDelUserOtherID.AddRange(listUserTemp.Select(e => e.ID));
                        // The row loses its checker navigation so that saving the detail does not
                        // also write them; the checkers reach the database through listUser.
                        listDetail[i].Nav_ListCheckDetailUser = null;

                        for (int j = 0; j < listUserTemp.Count; j++)
                        {
                            // USER_ID is collected for every kept checker, including those skipped
                            // by the next test.
                            if (!listUserID.Contains(listUserTemp[j].USER_ID))
                            {
                                listUserID.Add(listUserTemp[j].USER_ID);
                            }

                            // Only checkers whose SAFE_CHECK_ID is still Guid.Empty are stamped
                            // with org, plan and detail IDs and added to listUser. Checkers
                            // already carrying a plan ID are passed over.
                            if (listUserTemp[j].SAFE_CHECK_ID != preID)
                            {
                                continue;
                            }
                            listUserTemp[j].ORG_ID = idOrg;
                            listUserTemp[j].SAFE_CHECK_ID = entity.ID;
                            listUserTemp[j].SAFE_CHECK_DETAIL_ID = listDetail[i].ID;

                            // A second entry of the same user on the same row is skipped, so a
                            // person listed twice in one row is saved once.
                            userTemp = listUser.Find(e => e.SAFE_CHECK_DETAIL_ID == listUserTemp[j].SAFE_CHECK_DETAIL_ID && e.USER_ID == listUserTemp[j].USER_ID);//临时对象
                            if (userTemp == null)
                            {

                                // Position decides the role. The first kept checker of a row
                                // (index 0 of the filtered list) becomes the main checker with
                                // ISSAMEMAINCHECKOK set; every later one is non-main. Example: a
                                // row with users A, B, C makes A main and B and C not.
                                if (j == 0)
                                {
                                    listUserTemp[j].ISMAINCHECK = true;
                                    listUserTemp[j].ISSAMEMAINCHECKOK = true;
                                }
                                else
                                {
                                    listUserTemp[j].ISMAINCHECK = false;
                                    listUserTemp[j].ISSAMEMAINCHECKOK = false;
                                }

                                listUser.Add(listUserTemp[j]);
                            }
                        }
                    }

                    //2.3、对检查法律进行处理

                    if (listDetail[i].Nav_ListLaw != null && listDetail[i].Nav_ListLaw.Any())
                    {

                        // Law links are gathered from every kept row for step 2.4 and for the
                        // batch save.
                        listTempDetailLaw = listDetail[i].Nav_ListLaw;
                        listDetailLaw.AddRange(listTempDetailLaw);
                    }
                }

                //2.4、根据法律法规生成检查依据
                IEnumerable<Guid> listlawID = listDetailLaw.Select(e => e.STANDARD_ID);
                // Nothing here runs when no row has law links, so in that case CHECKPROOF and its
                // length limit are left as submitted.
                if (listlawID != null && listlawID.Any())
                {
                    // One query loads all referenced standards; names are then matched in memory
                    // for each law link.
                    List<T_SC_STANDARD_CREATE> listStandard = GetEntities<T_SC_STANDARD_CREATE>(e => listlawID.Contains(e.ID)).ToList();
                    foreach (var itemDetail in listDetail)
                    {
                        if (itemDetail.Nav_ListLaw != null && itemDetail.Nav_ListLaw.Any())
                        {
                            // A null CHECKPROOF starts as empty so the concatenation below has a
                            // base.
                            if (itemDetail.CHECKPROOF == null)
                            {
                                itemDetail.CHECKPROOF = "";
                            }
                            foreach (var itemLaw in itemDetail.Nav_ListLaw)
                            {
                                // Standard names are appended to whatever CHECKPROOF already
                                // holds, with a full-width comma once text exists. Example: an
                                // empty proof with standards A then B gives "A", then "A，B"; an
                                // existing proof X gives "X，A，B". A link whose standard is not
                                // found appends the separator with no name.
                                itemDetail.CHECKPROOF = itemDetail.CHECKPROOF + (string.IsNullOrEmpty(itemDetail.CHECKPROOF) ? "" : "，") + listStandard.FirstOrDefault(e => e.ID == itemLaw.STANDARD_ID)?.NAME;
                            }
                        }
                        // Text over 500 characters is cut to its first 490. Example: 612
                        // characters become 490; exactly 500 stays unchanged.
                        if (itemDetail.CHECKPROOF != null && itemDetail.CHECKPROOF.Length > 500)
                        {
                            itemDetail.CHECKPROOF = itemDetail.CHECKPROOF.Substring(0, 490);
                        }
                    }
                }

                //2.5、提示明细中的必填项
                if (entity.STATUSPLAN != (int)BSStatusPlanEnum.待完成)
                {
                    // The two checker-count problems are reported together in one message, each
                    // with its own row list. Example: rows 2 and 5 without checkers and row 3 with
                    // one give "行【2,5】…不能为空,行【3】…最少2个检查人员！".
                    if (mainCheckNull.Count > 0 || peopleLess.Count > 0)
                    {
                        string msgUser = "";
                        if (mainCheckNull.Count > 0)
                        {
                            msgUser = "行【" + string.Join(",", mainCheckNull) + "】检查人员不能为空";
                        }
                        if (peopleLess.Count > 0)
                        {
                            msgUser = msgUser + (string.IsNullOrEmpty(msgUser) ? "" : ",") + "行【" + string.Join(",", peopleLess) + "】检查人员必须最少2个检查人员";
                        }
                        msgUser += "！";
                        throw new Exception(msgUser);
                    }
                    // The remaining checks throw one at a time in a fixed order: project,
                    // category, content, area. Each message lists all offending rows.
                    if (checkTypeNull.Count > 0)
                    {
                        throw new Exception("行【" + string.Join(",", checkTypeNull) + "】检查项目不能为空");
                    }
                    if (CheckCategoryNull.Count > 0)
                    {
                        throw new Exception("行【" + string.Join(",", CheckCategoryNull) + "】检查项目分类不能为空");
                    }
                    if (CheckContentEmpty.Count > 0)
                    {
                        throw new Exception("行【" + string.Join(",", CheckContentEmpty) + "】检查内容不能为空");
                    }
                    if (areaNull.Count > 0)
                    {
                        throw new Exception("行【" + string.Join(",", areaNull) + "】检查区域不能为空");
                    }
                }

                // Without a department, the logged-in user's department is used and the planner is
                // reset to that user, overriding any planner set earlier.
                if (!entity.DEPARTMENTID.HasValue)
                {
                    var userLogin = GetEntity<T_FM_USER>(NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID.Value);
                    entity.DEPARTMENTID = userLogin.DEPARTMENT_ID;
                    entity.USERID_DOPLAN = userLogin.ID;
                }

                List<T_BS_SAFE_CHECK_RISK_AREA> listCheckRiskArea = null;
                List<T_BS_SAFE_CHECK_PROJECT> listCheckProject = null;
                List<T_BS_SAFE_CHECK_PROJECT_CATEGORY> listCheckProjectCategory = null;
                T_BS_SAFE_CHECK_DETAIL detailFind = null;

                //检查区域-安全检查表
                if (entity.Nav_ListCheckRiskArea.Count > 0)
                {
                    listCheckRiskArea = entity.Nav_ListCheckRiskArea.ToList();
                    for (int i = listCheckRiskArea.Count - 1; i > -1; i--)
                    {
                        detailFind = listDetail.Find(e => e.RISK_AREA_ID == listCheckRiskArea[i].RISK_AREA_ID);
                        if (detailFind == null)
                        {
                            entity.Nav_ListCheckRiskArea.Remove(listCheckRiskArea[i]);
                        }
                        else
                        {
                            listCheckRiskArea[i].SAFE_CHECK_ID = entity.ID;
                        }
                    }
                }


                //检查项目-安全检查表
                if (entity.Nav_ListCheckProject.Count > 0)
                {
                    listCheckProject = entity.Nav_ListCheckProject.ToList();
                    for (int i = listCheckProject.Count - 1; i > -1; i--)
                    {
                        detailFind = listDetail.Find(e => e.CHECK_PROJECT_ID == listCheckProject[i].CHECK_PROJECT_ID);
                        if (detailFind == null)
                        {
                            entity.Nav_ListCheckProject.Remove(listCheckProject[i]);
                        }
                        else
                        {
                            listCheckProject[i].SAFE_CHECK_ID = entity.ID;
                        }
                    }
                }

                //检查项目分类-安全检查表
                if (entity.Nav_ListCheckProjectCategory != null && entity.Nav_ListCheckProjectCategory.Any())
                {
                    // This applies the same pruning to project categories. Unlike areas and
                    // projects, categories are not added back in the next step.
                    listCheckProjectCategory = entity.Nav_ListCheckProjectCategory.ToList();
                    for (int i = listCheckProjectCategory.Count - 1; i > -1; i--)
                    {
                        detailFind = listDetail.Find(e => e.CHECK_PROJECT_CATEGORY_ID == listCheckProjectCategory[i].CHECK_PROJECT_CATEGORY_ID);
                        if (detailFind == null)
                        {
                            entity.Nav_ListCheckProjectCategory.Remove(listCheckProjectCategory[i]);
                        }
                        else
                        {
                            listCheckProjectCategory[i].SAFE_CHECK_ID = entity.ID;
                        }
                    }
                }


                //自动添加【检查区域】【检查项目】项到接口的环节表中
                IEnumerable<T_BS_SAFE_CHECK_DETAIL> listMainEmpty = listDetail.Where(e => e.CHECK_MAIN_ID == null);
                if (listMainEmpty != null && listMainEmpty.Any())
                {
                    foreach (var itemEmpty in listMainEmpty.ToList())
                    {
                        // Matching against the unpruned copy gives the same result as the pruned
                        // collection: a link removed above had no matching row, so it never
                        // matches a row here.
                        if (listCheckRiskArea != null && listCheckRiskArea.Count > 0)
                        {
                            //处理检查区域
                            var listAreaItem = listCheckRiskArea.FirstOrDefault(e => e.RISK_AREA_ID == itemEmpty.RISK_AREA_ID);
                            if (listAreaItem == null)
                            {
                                //检查区域为空
                                if (!itemEmpty.RISK_AREA_ID.HasValue)
                                {
                                    continue;
                                }

                                //添加检查区域
                                entity.Nav_ListCheckRiskArea.Add(new T_BS_SAFE_CHECK_RISK_AREA()
                                {
                                    ID = Guid.NewGuid(),
                                    SAFE_CHECK_ID = entity.ID,
                                    RISK_AREA_ID = itemEmpty.RISK_AREA_ID.Value,
                                    ORG_ID = entity.ORG_ID,
                                });
                            }
                        }

                        // This works as for areas: a row with no matching project link and no
                        // CHECK_PROJECT_ID is skipped.
                        if (listCheckProject != null && listCheckProject.Count > 0)
                        {
                            //处理检查项目

                            var listProjectItem = listCheckProject.FirstOrDefault(e => e.CHECK_PROJECT_ID == itemEmpty.CHECK_PROJECT_ID);
                            if (listProjectItem == null)
                            {
                                //检查项目为空
                                if (!itemEmpty.CHECK_PROJECT_ID.HasValue)
                                {
                                    continue;
                                }
                                //添加检查项目
                                entity.Nav_ListCheckProject.Add(new T_BS_SAFE_CHECK_PROJECT()
                                {
                                    ID = Guid.NewGuid(),
                                    SAFE_CHECK_ID = entity.ID,
                                    CHECK_PROJECT_ID = itemEmpty.CHECK_PROJECT_ID.Value,
                                    ORG_ID = entity.ORG_ID,
                                });
                            }
                        }

                    }
                }

                // The collections are captured before the entity's navigations are cleared. Each
                // child table can then be written by its own batch save while the entity update
                // carries no children.
                ICollection<T_BS_SAFE_CHECK_RISK_AREA> listArea = entity.Nav_ListCheckRiskArea;
                ICollection<T_BS_SAFE_CHECK_PROJECT> listProject = entity.Nav_ListCheckProject;
                ICollection<T_BS_SAFE_CHECK_PROJECT_CATEGORY> listCategory = entity.Nav_ListCheckProjectCategory;
                entity.Nav_ListSafeCheckDetail = null;
                entity.Nav_ListCheckRiskArea = null;
                entity.Nav_ListCheckProject = null;
                entity.Nav_ListCheckProjectCategory = null;

                // Rows flagged deleted have every navigation cleared, so saving them touches only
                // the row itself.
                foreach (var item in listDetail)
                {
                    if (item.IS_DELETED)
                    {
                        item.Nav_ListLaw = null;
                        item.Nav_ListCheckDetailUser = null;
                        item.Nav_SafeCheck = null;
                        item.Nav_CheckArea = null;
                        item.Nav_CheckProject = null;
                        item.Nav_CheckProjectProjectCategory = null;
                        item.Nav_CheckQuestion = null;
                        item.Nav_CheckMain = null;
                    }
                }
                // Checker rows lose their back-references to the plan and detail, so their batch
                // save does not attach those graphs.
                foreach (var item in listUser)
                {
                    item.Nav_SafeCheck = null;
                    item.Nav_SafeCheckDetail = null;
                }
                if (listArea != null && listArea.Any())
                {
                    foreach (var item in listArea)
                    {
                        item.Nav_RiskArea = null;
                    }
                }
                if (listProject != null && listProject.Any())
                {
                    foreach (var item in listProject)
                    {
                        item.Nav_CheckProject = null;
                    }
                }
                if (listCategory != null && listCategory.Any())
                {
                    foreach (var item in listCategory)
                    {
                        item.Nav_CheckProjectCategory = null;
                        item.Nav_SafeCheck = null;
                    }
                }

                //检查人员名称
                entity.CheckUsers = "";
                if (listUserID.Count > 0)
                {
                    var listCheckUser = GetEntities<T_FM_USER>(e => listUserID.Contains(e.ID));
                    IEnumerable<Guid> MainUserID = listUser.Where(e => e.ISMAINCHECK).Select(e => e.USER_ID).Distinct();
                    IEnumerable<Guid> NotMainUserID = listUser.Where(e => !e.ISMAINCHECK).Select(e => e.USER_ID).Distinct();
                    entity.CheckUsers = string.Join(",", listCheckUser.Where(e => MainUserID.Contains(e.ID)).Select(e => e.NAME).ToList());
                    if (NotMainUserID != null && NotMainUserID.Any())
                    {
                        string notMainNames = string.Join(",", listCheckUser.Where(e => NotMainUserID.Contains(e.ID)).Select(e => e.NAME).ToList());
                        entity.CheckUsers = entity.CheckUsers + "," + notMainNames;
                    }
                }

                //3、数据库中已不存在于提交明细中的记录置为删除
                IEnumerable<T_BS_SAFE_CHECK_DETAIL> listDetailDB = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == entity.ID && !e.IS_DELETED, null, new string[] { "Nav_ListCheckDetailUser" });
                if (listDetailDB != null && listDetailDB.Any())
                {
                    T_BS_SAFE_CHECK_DETAIL detailExists = null;
                    foreach (var item in listDetailDB)
                    {
                        detailExists = listDetail.Find(e => e.ID == item.ID);
                        if (detailExists == null)
                        {
                            item.IS_DELETED = true;
                            listDetail.Add(item);
                            if (item.Nav_ListCheckDetailUser != null && item.Nav_ListCheckDetailUser.Any())
                            {
                                foreach (var itemUser in item.Nav_ListCheckDetailUser)
                                {
                                    itemUser.IS_DELETED = true;
                                    listUser.Add(itemUser);
                                }
                                item.Nav_ListCheckDetailUser = null;
                            }
                        }
                    }
                }

                //检查人，不能同时为主要检查填表人和检查确认人
                var listMainUser = listUser.FindAll(e => e.USER_ID != Guid.Empty && !e.IS_DELETED && e.ISMAINCHECK);
                if (listMainUser != null && listMainUser.Any())
                {
                    IEnumerable<Guid> mainUserID = listMainUser.Select(e => e.USER_ID).Distinct();
                    var listDel = listUser.FindAll(e => e.USER_ID != Guid.Empty && mainUserID.Contains(e.USER_ID) && !e.ISMAINCHECK);
                    if (listDel != null && listDel.Any())
                    {
                        IEnumerable<Guid> warmID = listDel.Select(e => e.USER_ID);
                        var users = GetEntities<T_FM_USER>(e => warmID.Contains(e.ID));
                        throw new Exception("检查人员不能同时为主要检查填表人和检查确认人!（" + string.Join(",", users.Select(e => e.NAME).ToArray()) + "）");
                    }
                }

                // These stay null unless the block below fills them, and a null list means no
                // batch delete is issued for that table.
                List<Guid> listDelAreaID = null;
                List<Guid> listDelProjectID = null;
                List<Guid> listDelCategoryID = null;
                List<Guid> listDelUserIDs = null;

                //删除对象
                if (entityDB != null && (entityDB.MODIFIER_ID.HasValue || (entityDB.CREATE_TIME.HasValue && entityDB.CREATE_TIME == entityDB.MODIFY_TIME)))
                {
                    IEnumerable<Guid> listAreaID = listArea.Select(e => e.ID);
                    IEnumerable<T_BS_SAFE_CHECK_RISK_AREA> listDelAera = GetEntities<T_BS_SAFE_CHECK_RISK_AREA>(e => e.SAFE_CHECK_ID == entity.ID && !listAreaID.Contains(e.ID));
                    if (listDelAera != null && listDelAera.Any()) listDelAreaID = listDelAera.Select(e => e.ID).ToList();

                    IEnumerable<Guid> listProjectID = listProject.Select(e => e.ID);
                    IEnumerable<T_BS_SAFE_CHECK_PROJECT> listDelProject = GetEntities<T_BS_SAFE_CHECK_PROJECT>(e => e.SAFE_CHECK_ID == entity.ID && !listProjectID.Contains(e.ID));
                    if (listDelProject != null && listDelProject.Any()) listDelProjectID = listDelProject.Select(e => e.ID).ToList();

                    IEnumerable<Guid> listCategoryID = listCategory.Select(e => e.ID);
                    IEnumerable<T_BS_SAFE_CHECK_PROJECT_CATEGORY> listDelCategory = GetEntities<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(e => e.SAFE_CHECK_ID == entity.ID && !listCategoryID.Contains(e.ID));
                    if (listDelCategory != null && listDelCategory.Any()) listDelCategoryID = listDelCategory.Select(e => e.ID).ToList();

                    // listUser holds only checkers stamped in step 2.2 plus stored checkers from
                    // step 3. Other stored checkers land in the delete list here, and those that
                    // were submitted are taken off it in the next step.
                    IEnumerable<Guid> listUserIDs = listUser.Select(e => e.ID);
                    IEnumerable<T_BS_SAFE_CHECK_DETAIL_USER> listDelUsers = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == entity.ID && !listUserIDs.Contains(e.ID));
                    if (listDelUsers != null && listDelUsers.Any()) listDelUserIDs = listDelUsers.Select(e => e.ID).ToList();
                }

                // Any ID in the delete list that was submitted as a kept checker is removed. The
                // i-- after Remove makes the loop revisit the index the next element shifted into.
                // Example: [a, b, c] with b submitted: at i=1, b is removed to give [a, c], i goes
                // back to 0 and then to 1, and c is checked.
                if (listDelUserOtherID != null && listDelUserOtherID.Any() && listDelUserIDs != null && listDelUserIDs.Any())
                {
                    for (var i = 0; i < listDelUserIDs.Count(); i++)
                    {
                        if (listDelUserOtherID.Contains(listDelUserIDs[i]))
                        {
                            listDelUserIDs.Remove(listDelUserIDs[i]);
                            i--;
                        }
                    }

                }






                //修改关联--法律规范 

                if (listDetailLaw != null && listDetailLaw.Any())
                {
                    // Law links lose their standard navigation, so the batch save writes only the
                    // link rows.
                    foreach (var item in listDetailLaw)
                    {
                        item.Nav_Standard = null;
                    }
                }


                if (listDetail != null && listDetail.Count > 0)
                {
                    // Detail rows lose their back-reference to the plan; the plan itself is
                    // written by its own update.
                    foreach (var item in listDetail)
                    {
                        if (item.Nav_SafeCheck != null)
                            item.Nav_SafeCheck = null;
                    }

                }

                if (listDetailLaw != null && listDetailLaw.Count > 0)
                {
                    foreach (var item in listDetailLaw)
                    {
                        if (item.Nav_Standard != null)
                            item.Nav_Standard = null;
                    }
                }



                //检查类别和检查级别处理

                if (entity.STATUSPLAN == (int)BSStatusPlanEnum.待完成)
                {
                    UnifiedCommit(() =>
                    {
                        if (entity != null) UpdateEntityNoCommit<T_BS_SAFE_CHECK>(entity);
                        if (files != null && files.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_FILE>(files);
                        if (listDetail != null && listDetail.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL>(listDetail);
                        if (listDetailLaw != null && listDetailLaw.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_LAW>(listDetailLaw);
                        if (listUser != null && listUser.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listUser);
                        if (listArea != null && listArea.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_RISK_AREA>(listArea);
                        if (listProject != null && listProject.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_PROJECT>(listProject);
                        if (listCategory != null && listCategory.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(listCategory);
                        if (listDelAreaID != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_RISK_AREA>(listDelAreaID);
                        if (listDelProjectID != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_PROJECT>(listDelProjectID);
                        if (listDelCategoryID != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(listDelCategoryID);
                        if (listDelUserIDs != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDelUserIDs);
                    });
                }
                else
                {

                    //防止app等没有传限定日期默认设置两天
                    if (entity.LIMITDATETIME == null)
                    {
                        // This applies only outside 待完成: a missing limit becomes now plus two
                        // days, time of day included.
                        entity.LIMITDATETIME = DateTime.Now.AddDays(2);
                    }




                    //3.2审批认证话单
                    entity.APPROVE_ID = Guid.NewGuid();
                    // The check level value becomes the approval flow type. When the submitted
                    // level navigation or its enum ID is missing, the level is loaded by
                    // CHECK_TYPE_LEVEL_ID with its enum; otherwise the enum is loaded by the
                    // submitted ID.
                    int check_Level_Value = 0;

                    if (entity.Nav_CheckTypeLevel == null || entity.Nav_CheckTypeLevel.CheckLevel_ENUMS_ID == null)
                    {
                        //当从app端保存后，从该函数中保存，查询视图中的检查类型无数据的解决办法
                        var entityCheckLevel = GetEntity<T_BS_CHECK_TYPE_LEVEL>(e => e.ID == entity.CHECK_TYPE_LEVEL_ID, "Nav_Enums");
                        check_Level_Value = entityCheckLevel.Nav_Enums.VALUE;
                    }
                    else
                    {
                        check_Level_Value = GetEntity<T_FM_ENUMS>(entity.Nav_CheckTypeLevel.CheckLevel_ENUMS_ID.Value).VALUE;
                    }

                    // The process ID is "AQJC" followed by the server time to the second, so two
                    // submissions in the same second get the same ID.
                    string processid = "AQJC" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    string stype = check_Level_Value.ToString();
                    // The approval title starts as the plan name. Without a name, it is built from
                    // the level's enum name, the check type name and "任务表", and it stays empty if
                    // the level is not found.
                    string busunitkey = entity.NAME;
                    if (string.IsNullOrEmpty(busunitkey))
                    {
                        var entityCheckLevel = GetEntity<T_BS_CHECK_TYPE_LEVEL>(e => e.ID == entity.CHECK_TYPE_LEVEL_ID, "Nav_Enums");
                        if (entityCheckLevel != null)
                        {
                            busunitkey = entityCheckLevel.Nav_Enums.NAME + entity.Nav_CheckType?.NAME + "任务表";
                        }
                    }

                    //app选择类型
                    if (DataHelper.GetRequestType(this.Request.Headers) == RequestTypeEnum.WEBSERVICE)
                    {
                        if (string.IsNullOrEmpty(entity.CODE))
                        {
                            entity.CODE = DateTime.Now.ToString("yyyyMMddHHmm");
                        }
                        if (string.IsNullOrEmpty(entity.NAME) && entity.Nav_CheckType != null)
                        {
                            entity.NAME = busunitkey;
                        }
                        if (entity.Nav_CheckType != null)
                        {
                            entity.Nav_CheckType = null;//请求服务为webservice的时候，类型可能为空，直接置为空
                        }
                    }


                    // Any name still empty falls back to "检查任务表" plus the current month and day.
                    if (string.IsNullOrEmpty(entity.NAME))
                    {
                        entity.NAME = "检查任务表" + DateTime.Now.ToString("MMdd");
                    }
                    // The title handed to the approval gets the suffix "-审批"; for example, "X"
                    // becomes "X-审批".
                    busunitkey += "-" + "审批";




                    //处理 T_BS_SAFE_CHECK_DETAIL 数据，将 T_BS_SAFE_CHECK_DETAIL 的 DEPARTMENT_ID 清空了的情况,防止数据有空的情况下无法审批
                    foreach (var itemDetail in listDetail)
                    {
                        // Every row in listDetail without a department gets the session user's
                        // department, including stored rows flagged deleted in step 3.
                        if (itemDetail.DEPARTMENT_ID == null || itemDetail.DEPARTMENT_ID == Guid.Empty)
                        {
                            itemDetail.DEPARTMENT_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.DepartmentID.Value;
                        }
                    }


                    Guid? departmentUserID = null;
                    // When the plan's department differs from the session's, a user of the plan's
                    // department, found by department ID, is passed to InsertApprove; otherwise
                    // null is passed.
                    if (entity.DEPARTMENTID != NORNEZA.Infrastructure.Api.AppContext.CurrentSession.DepartmentID)
                    {
                        var departmentUser = GetEntity<T_FM_USER>(e => e.DEPARTMENT_ID == entity.DEPARTMENTID);
                        if (departmentUser != null)
                        {
                            departmentUserID = departmentUser.ID;
                        }
                    }

                    DateTime? limitTime = null;
                    T_FM_NOTIFICATION_TASK task = null;
                    // For a task-linked plan, the task is fetched through NotificationTaskService
                    // with the key BS032_SHOWPRINT. Its end time becomes the limit handed to the
                    // approval, a missing SOURCE_DATA_ID is set to this plan, and the task is
                    // updated inside the write delegate.
                    if (entity.TaskID != Guid.Empty)
                    {
                        //更新记录的状态
                        task = NotificationTaskService.GetEntityTask(entity.TaskID, "BS032_SHOWPRINT", -1);
                        limitTime = task.TASK_ENDDT;
                        if (task.SOURCE_DATA_ID == null) task.SOURCE_DATA_ID = entity.ID;
                    }


                    //添加审批记录  非常重要的方法，将添加删除合并在一起执行
                    MFlowPermitService.InsertApprove(
                        processid,//单据编号
                        "BS032",//流程KEY
                        stype,//流程类型
                        entity.ID,//流程对应的实体id
                        "BS032_SHOWPRINT",
                        null,
                        true,
                        () =>
                    {
                        if (entity != null) UpdateEntityNoCommit<T_BS_SAFE_CHECK>(entity);
                        if (files != null && files.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_FILE>(files);
                        if (listDetail != null && listDetail.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL>(listDetail);
                        if (listDetailLaw != null && listDetailLaw.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_LAW>(listDetailLaw);
                        if (listUser != null && listUser.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listUser);
                        if (listArea != null && listArea.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_RISK_AREA>(listArea);
                        if (listProject != null && listProject.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_PROJECT>(listProject);
                        if (listCategory != null && listCategory.Any()) BantchSaveEntityNoCommit<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(listCategory);

                        if (listDelAreaID != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_RISK_AREA>(listDelAreaID);
                        if (listDelProjectID != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_PROJECT>(listDelProjectID);
                        if (listDelCategoryID != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(listDelCategoryID);
                        if (listDelUserIDs != null) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(listDelUserIDs);
                        if (task != null) UpdateEntityNoCommit(task);
                    },
                        entity.APPROVE_ID,
                        null,
                        null,
                        null,
                        null,
                        "BS032_SHOWPRINT",
                        departmentUserID,
                        busunitkey,//标题
                        NORNEZA.BaseData.Domain.Enums.FMTASKTYPE.安全检查表,
                        null,
                        entity.CHECKTIME,
                        20,
                        entity.ID,
                        null,
                        limitTime,
                        null);
                }


                // This is reached only when no check or write above threw.
                return true;
            });
        }



        #endregion



    }
}

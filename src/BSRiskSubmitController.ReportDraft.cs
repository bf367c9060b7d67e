/*
 * Builds the hidden-danger draft for one risk submit, found by the ID in the first filter rule,
 * and returns it with its content list attached. If no saved content row is tied to a check
 * project or category yet, the content is rebuilt from the linked safe check's problem details.
 * Each content row gets its responsible user, deal user, deadline, files and reasons. A second
 * pass then sets each row's check user from the parent department. Otherwise the saved content
 * rows are loaded as they are. Department and inspector lookups are cached in local lists for the
 * duration of one call only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        [HttpPost]
        [Route("GetBS006")]
        public JsonActionResult<T_BS_RISK_SUBMIT> GetBS006([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // 这是用来判断检查单是否已经存在对应的隐患，这里判断的方式是根据检查表的情况，IsNew为true表示可以更新隐患登记文件
                var filterRuleList = filter.FilterGroup.Rules.ToList();
                // Only the first filter rule is read, and its value must parse as a Guid. With no
                // rules the indexer throws, and a value that is not a Guid makes the constructor
                // throw.
                var checkID = new Guid(filterRuleList[0].Value.ToString());
                T_BS_RISK_SUBMIT modelSub =
                    GetEntity<T_BS_RISK_SUBMIT>(e => e.ID == checkID,
                        "Nav_Check", "Nav_CheckType", "Nav_CheckTypeLevel.Nav_Enums", "Nav_Files.Nav_ImgFile.Nav_File", "Nav_User");

                // Rows saved from an earlier rebuild carry a project or category ID, so once any
                // such row exists the method stops regenerating and just returns the saved rows.
                bool isNewRisk = GetCount<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == checkID && (e.CHECK_PROJECT_ID != null || e.CHECK_PROJECT_CATEGORY_ID != null)) == 0;
                List<T_BS_RISK_SUBMIT_CONTENT> listRiskContent;
                if (isNewRisk)
                {
                    // Existing rows are loaded without navigations so they can be reused and
                    // updated in place, matched by safe check detail ID further down.
                    listRiskContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == checkID).ToList();
                    // Only live details of this submit's safe check that have a result, other than
                    // "no problem found", become danger entries.
                    var listDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == modelSub.CHECK_ID && !e.IS_DELETED && e.CHECKRESULT != null && e.CHECKRESULT != (int)CHECKRESULTEnum.未发现问题, null,
                        "Nav_ListCheckDetailQuestion.Nav_Question", "Nav_CheckArea", "Nav_CheckMain", "Nav_ListCheckDetailReason.Nav_RiskReason", "Nav_Files.Nav_ImgFile.Nav_File");

                    var listAreaID = new List<Guid>();
                    foreach (var item in listDetail)
                    {
                        // A detail without a risk area adds none.
                        if (item.RISK_AREA_ID.HasValue && !listAreaID.Contains(item.RISK_AREA_ID.Value))
                        {
                            listAreaID.Add(item.RISK_AREA_ID.Value);
                        }
                    }

                    // Questions whose ID is in this list are skipped and produce no entry.
                    var listIgnore = new List<Guid>() { new("55555555-5555-5555-5555-555555555555") };
                    var listDepartments = new List<T_FM_DEPARTMENT>();
                    T_FM_DEPARTMENT tFmDepartment = null;
                    Dictionary<Guid, T_FM_USER> dictInspector = new Dictionary<Guid, T_FM_USER>();
                    if (listDetail.Any() && listDetail.Count() > 0)
                    {
                        foreach (var item in listDetail)
                        {
                            if (item.DEPARTMENT_ID == null)
                            { continue; }

                            // Departments are fetched once per ID and cached in listDepartments.
                            // An ID that the database does not return is queried again for each
                            // later detail that uses it.
                            tFmDepartment = listDepartments.Find(e => e.ID == item.DEPARTMENT_ID);
                            if (tFmDepartment == null)
                            {
                                tFmDepartment = GetEntity<T_FM_DEPARTMENT>((Guid)item.DEPARTMENT_ID, "Nav_User");
                                if (tFmDepartment != null) listDepartments.Add(tFmDepartment);
                            }

                            // Details whose department cannot be loaded produce no entry, because
                            // the department is needed for the responsible and deal users below.
                            if (tFmDepartment == null) { continue; }

                            foreach (var itemQues in item.Nav_ListCheckDetailQuestion)
                            {
                                if (listIgnore.Contains(itemQues.Nav_Question.ID))
                                {
                                    continue;
                                }

                                // Entries are keyed by detail, not by question. A detail with
                                // several questions therefore maps to one entry, and each later
                                // question overwrites the fields set by the earlier one.
                                var model = listRiskContent.FirstOrDefault(e => e.SAFE_CHECK_DETAIL_ID == item.ID);

                                if (model == null)
                                {
                                    model = new T_BS_RISK_SUBMIT_CONTENT();
                                    model.ID = Guid.NewGuid();
                                    listRiskContent.Add(model);
                                }

                                //模型映射
                                model.NAME = string.Empty;
                                model.CODE = string.Empty;
                                model.RISK_SUBMIT_ID = modelSub.ID;
                                model.CHECK_MAIN_ID = item.CHECK_MAIN_ID;
                                model.Nav_CheckMain = item.Nav_CheckMain;
                                model.REMARK = item.REMARK;
                                model.DEPARTMENT_ID = item.DEPARTMENT_ID;
                                model.Nav_Department = tFmDepartment;
                                if (item.Nav_Files != null && item.Nav_Files.Any())
                                {
                                    // Files are rebuilt on every call and replace the previous
                                    // list; they point at the entry through model.ID.
                                    var listContentFile = new List<T_BS_RISK_SUBMIT_CONTENT_FILE>();
                                    foreach (var navFile in item.Nav_Files)
                                    {
                                        listContentFile.Add(new T_BS_RISK_SUBMIT_CONTENT_FILE()
                                        {
                                            ID = Guid.NewGuid(),
                                            RISK_SUBMIT_ID = modelSub.ID,
                                            RISK_SUBMIT_CONTENT_ID = model.ID,
                                            IMG_FILE_ID = navFile.IMG_FILE_ID,
                                            Nav_ImgFile = navFile.Nav_ImgFile,
                                            IS_DELETED = false,
                                            ORG_ID = navFile.ORG_ID
                                        });
                                    }

                                    model.Nav_Files = listContentFile;
                                }

                                // A detail without a check main is assigned to the user of the
                                // current session.
                                if (item.CHECK_MAIN_ID == null || item.CHECK_MAIN_ID == Guid.Empty)
                                {
                                    model.USER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                                    model.Nav_User = GetEntity<T_FM_USER>((Guid)model.USER_ID);
                                }
                                else
                                {
                                    // The department's own USER_ID takes priority. Only when it is
                                    // empty is a user searched by approval role.
                                    if (tFmDepartment.USER_ID != null)
                                    {
                                        model.USER_ID = tFmDepartment.USER_ID;
                                        model.Nav_User = tFmDepartment.Nav_User;
                                    }
                                    else
                                    {
                                        //保证同一部门下的检查配置人只查询一次
                                        if (!dictInspector.ContainsKey((Guid)model.DEPARTMENT_ID))
                                        {
                                            // The first user in the entry's department whose
                                            // approval role name contains 安全 is taken and cached
                                            // per department in dictInspector.
                                            var user = GetEntity<T_FM_USER>(e =>
                                                e.DEPARTMENT_ID == model.DEPARTMENT_ID &&
                                                e.APPROVE_ROLE_ID != null && e.Nav_ApproveRole.NAME.Contains("安全"),
                                                "Nav_ApproveRole");

                                            if (user == null)
                                            {
                                                // With no such user, the rest of the mapping for
                                                // this question is skipped. An entry that was just
                                                // created has already been added to listRiskContent
                                                // with only its earlier fields set.
                                                continue;
                                            }
                                            dictInspector.Add((Guid)model.DEPARTMENT_ID, user);
                                        }

                                        model.Nav_User = dictInspector[(Guid)model.DEPARTMENT_ID];
                                        model.USER_ID = model.Nav_User.ID;
                                    }
                                }

                                // Deal user and deal department mirror the responsible user and
                                // department. The DEPARTMENT_ID cast cannot fail here because
                                // details without a department were skipped earlier.
                                if (model.USER_ID != null)
                                {
                                    model.Nav_UserDeal = model.Nav_User;
                                    model.DEAL_USER_ID = (Guid)model.USER_ID;
                                    model.DEAL_DEPARTMENT_ID = (Guid)model.DEPARTMENT_ID;
                                    model.Nav_DepartmentDeal = model.Nav_Department;
                                }

                                // This sets the navigation to the detail; the REMARK_RESULT writes
                                // below change that detail object itself.
                                model.Nav_SafeCheckDetail = item;
                                model.CHECK_MAIN_ID = item.CHECK_MAIN_ID;
                                model.SAFE_CHECK_ID = item.SAFE_CHECK_ID;
                                model.CHECK_PROJECT_ID = item.CHECK_PROJECT_ID;
                                model.CHECK_PROJECT_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_PROJECT_CATEGORY_ID;
                                model.CHECK_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_CATEGORY_ID;
                                model.SERIOUS_RISK = item.SERIOUS_RISK;
                                model.CHECKCONTENT = item.CHECKCONTENT;
                                model.SAFE_CHECK_DETAIL_ID = model.Nav_SafeCheckDetail.ID;
                                // Falls back to the check main's level, and to 0 for an item with
                                // neither a level nor a check main.
                                model.QUESTION_LEVEL = item.QUESTION_LEVEL == null
                                    ? item.Nav_CheckMain?.QUESTION_LEVEL ?? 0
                                    : item.QUESTION_LEVEL.Value;
                                // Levels of 0 or less show an empty string. Any positive level is
                                // cast to BSQuestionLevelEnum and its description is shown.
                                model.QUESTION_LEVEL_SHOW = model.QUESTION_LEVEL > 0 ? ((BSQuestionLevelEnum)model.QUESTION_LEVEL).GetDescription() : "";
                                model.RISK_AREA_ID = item.RISK_AREA_ID;
                                // For a "问题" result, the text, demand and question ID come from
                                // the linked check question, and the proof comes from the detail.
                                // For any other result the detail's REMARK_RESULT is used and the
                                // question-specific fields are cleared.
                                if (item.CHECKRESULT == (int)CHECKRESULTEnum.问题)
                                {
                                    model.Nav_SafeCheckDetail.REMARK_RESULT = itemQues.Nav_Question.DESCREPTION;
                                    model.Nav_Question = itemQues.Nav_Question;
                                    model.DESCREPTION = itemQues.Nav_Question.DESCREPTION;
                                    model.DEMAND = itemQues.Nav_Question.DEMAND;
                                    model.CHECK_QUESTION_ID = itemQues.Nav_Question.ID;
                                    model.PROOF = item.CHECKPROOF;
                                }
                                else
                                {
                                    model.Nav_SafeCheckDetail.REMARK_RESULT = item.REMARK_RESULT;
                                    model.DESCREPTION = item.REMARK_RESULT;
                                    model.DEMAND = "";
                                    model.CHECK_QUESTION_ID = null;
                                    model.PROOF = null;
                                }

                                model.CHECK_CONTENTS_ID = item.CHECK_CONTENTS_ID;
                                model.ADDRESS = item.ADDRESS;

                                //添加隐患整改最终处理时间
                                var dealyDays = GetDealyDays(model.QUESTION_LEVEL);
                                // The deadline is the end of the current day plus the delay for
                                // the level. For example, with a delay of 3 days, a call at 10:00
                                // gives 23:59:59 three days later.
                                model.LastDateSystem = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 23:59:59")).AddDays(dealyDays);

                                // Reasons are rebuilt as fresh records on each call, replacing any
                                // earlier list on the entry. A detail with no reasons leaves the
                                // entry's current list untouched.
                                if (item.Nav_ListCheckDetailReason != null && item.Nav_ListCheckDetailReason.Any())
                                {
                                    model.Nav_ListRiskQuestionReason = new List<T_BS_RISK_SUBMIT_CONTENT_REASON>();

                                    foreach (var mapItemReason in item.Nav_ListCheckDetailReason)
                                    {
                                        model.Nav_ListRiskQuestionReason.Add(new T_BS_RISK_SUBMIT_CONTENT_REASON()
                                        {
                                            ID = Guid.NewGuid(),
                                            RISK_SUBMIT_CONTENT_ID = model.ID,
                                            Nav_RiskSubmitContent = model,
                                            Nav_RiskReason = mapItemReason.Nav_RiskReason,
                                            RISK_REASON_ID = mapItemReason.RISK_REASON_ID,
                                            IS_DELETED = false,
                                            ORG_ID = mapItemReason.ORG_ID,
                                            CREATE_TIME = DateTime.Now,
                                            MODIFY_TIME = DateTime.Now
                                        });
                                    }
                                }
                            }
                        }

                        // Second pass: the check user of each entry is a user in the parent of the
                        // entry's department. For example, an entry in department D whose parent
                        // is P gets the first user of P whose approval role name contains 安全员.
                        var listDepID = listRiskContent.Where(e => e.DEPARTMENT_ID != null).Select(e => (Guid)e.DEPARTMENT_ID).Distinct();
                        if (listDepID != null && listDepID.Any())
                        {
                            var listDepThis = GetEntities<T_FM_DEPARTMENT>(e => listDepID.Contains(e.ID));
                            // listDepID is reassigned from the entries' departments to their
                            // parents' IDs, which is the set searched for check users.
                            listDepID = listDepThis.Where(e => e.PARENT_ID != null).Select(e => (Guid)e.PARENT_ID).Distinct();
                            var listApproveRole = GetEntities<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("安全员"));
                            if (listApproveRole != null && listApproveRole.Any())
                            {
                                var listRoleID = listApproveRole.Select(e => e.ID);
                                //更改检查人的取值逻辑
                                var listUserCheck = GetEntities<T_FM_USER>(e => listDepID.Contains((Guid)e.DEPARTMENT_ID) && e.APPROVE_ROLE_ID != null && listRoleID.Contains((Guid)e.APPROVE_ROLE_ID));

                                if (listUserCheck != null && listUserCheck.Any())
                                {
                                    foreach (var item in listRiskContent)
                                    {
                                        if (item.DEPARTMENT_ID != null)
                                        {
                                            var depThis = listDepThis.FirstOrDefault(e => e.ID == (Guid)item.DEPARTMENT_ID);
                                            // Entries whose department has no parent, or whose
                                            // parent has no matching user, keep whatever
                                            // CHECK_USER_ID they already had.
                                            if (depThis != null && depThis.PARENT_ID != null)
                                            {
                                                var userCheck = listUserCheck.FirstOrDefault(x => x.DEPARTMENT_ID == ((Guid)depThis.PARENT_ID));
                                                if (userCheck != null)
                                                {
                                                    item.CHECK_USER_ID = userCheck.ID;
                                                    item.Nav_UserCheck = userCheck;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The built list, holding both reused and new rows, is attached to the submit
                    // and returned. This method itself issues no save call.
                    modelSub.Nav_ListRiskSubmitContent = listRiskContent;
                }
                else
                {
                    // Saved rows are returned with the navigations the client displays. This
                    // branch does no mapping or user assignment.
                    modelSub.Nav_ListRiskSubmitContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == checkID, null,
                        "Nav_CheckMain", "Nav_Files.Nav_ImgFile.Nav_File", "Nav_User", "Nav_UserDeal", "Nav_DepartmentDeal", "Nav_ListRiskQuestionReason.Nav_RiskReason").ToList();
                }

                return modelSub;
            });
        }
    }
}

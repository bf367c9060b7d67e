/*
 * Builds draft hidden-danger report rows from one safety check's failed details, and looks up who
 * is answerable for a risk area. GetSubmitContent loads the failed details of the check, makes one
 * content row per linked question, and copies each detail's files and causes onto it. It then
 * picks a handler for each row from the check main item, the department head or a department user
 * with a safety role. Next it sets the deadline through GetDealyDays, and finally a checking user
 * from the parent department in a second pass. GetRiskAreaMaster works alone, from an area ID to
 * the liable user recorded on an active risk evaluation.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.Api;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 隐患上报
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        #region 自定义接口
        /// <summary>
        /// 根据检查记录，自动生成隐患上报内容
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSubmitContent")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT> GetSubmitContent([FromBody] KeywordFilter filter)
        {
            // Builds the whole list and returns it with TotalCount equal to its length, so nothing
            // is paged here despite the paged result type.
            return SafeGetPagedData<T_BS_RISK_SUBMIT_CONTENT>((result) =>
            {
                // Keyword carries the report ID that every generated row and child row is linked
                // to; new Guid throws on a null or malformed value, so both IDs must be
                // well-formed.
                Guid riskSubmitId = new Guid(filter.Keyword);
                Guid SAFE_CHECK_ID = new Guid(filter.Parameter1);


                //通过检查表加载检查明细
                Expression<Func<T_BS_SAFE_CHECK_DETAIL, bool>> expression = e => e.SAFE_CHECK_ID == SAFE_CHECK_ID && !e.IS_DELETED
                     && e.CHECKRESULT.HasValue && e.CHECKRESULT != (int)CHECKRESULTEnum.未发现问题;
                // The navigation paths are loaded up front because the loops below read questions,
                // the main item, causes and image files from each detail without further queries.
                var listDetail = GetEntities(expression, null, "Nav_ListCheckDetailQuestion.Nav_Question", "Nav_CheckArea", "Nav_CheckMain", "Nav_ListCheckDetailReason.Nav_RiskReason", "Nav_Files.Nav_ImgFile.Nav_File");
                List<Guid> listAreaID = new List<Guid>();

                //拼接所有区域ID
                foreach (var item in listDetail)
                {
                    // A failed detail without a risk area adds none.
                    if (item.RISK_AREA_ID.HasValue && !listAreaID.Contains(item.RISK_AREA_ID.Value))
                    {
                        // The list holds each distinct non-null risk area ID once, in the order
                        // first met.
                        listAreaID.Add(item.RISK_AREA_ID.Value);
                    }
                }


                //经开区的ID
                List<Guid> listManager = new List<Guid> { new Guid("55555555-5555-5555-5555-555555555555") };

                // Each entry is one draft content row; a detail with several question rows yields
                // several entries, and a detail with none yields nothing.
                List<T_BS_RISK_SUBMIT_CONTENT> uploadList = new List<T_BS_RISK_SUBMIT_CONTENT>();
                //从中获取隐患责任人信息
                List<T_FM_DEPARTMENT> dep = new List<T_FM_DEPARTMENT>();

                // Holds the department of the detail being processed; dep caches loaded
                // departments so each one is fetched at most once while it exists.
                T_FM_DEPARTMENT depLc = null;

                // Caches, per department ID, the safety-role user found when the department has no
                // head, so that query runs once per department that has a match.
                Dictionary<Guid, T_FM_USER> users = new Dictionary<Guid, T_FM_USER>();

                if (listDetail.Any() && listDetail.Count() > 0)
                {
                    foreach (var item in listDetail)
                    {
                        // Details without a department are skipped entirely, so they produce no
                        // rows.
                        if (item.DEPARTMENT_ID == null)
                        {
                            continue;
                        }
                        depLc = dep.Find(e => e.ID == item.DEPARTMENT_ID);
                        if (depLc == null)
                        {
                            // Only a department that loads is cached; a missing one is queried
                            // again for every later detail that names it, and is skipped each
                            // time.
                            depLc = GetEntity<T_FM_DEPARTMENT>(item.DEPARTMENT_ID.Value, "Nav_User");
                            if (depLc != null) dep.Add(depLc);
                        }

                        if (depLc == null)
                        {
                            continue;
                        }

                        foreach (var itemQue in item.Nav_ListCheckDetailQuestion)
                        {
                            //当检查明细描描述等于经开区时，避免生成,只生成一次
                            if (listManager.Contains(itemQue.Nav_Question.ID))
                            {
                                // Questions whose ID is in listManager never produce a row.
                                continue;
                            }
                            // The file and cause rows below take model.ID, so it is set here.
                            T_BS_RISK_SUBMIT_CONTENT model = new T_BS_RISK_SUBMIT_CONTENT();
                            model.ID = Guid.NewGuid();
                            model.NAME = string.Empty;
                            model.CODE = string.Empty;
                            model.RISK_SUBMIT_ID = riskSubmitId;
                            model.CHECK_MAIN_ID = item.CHECK_MAIN_ID;
                            model.Nav_CheckMain = item.Nav_CheckMain;

                            model.REMARK = item.REMARK;
                            model.DEPARTMENT_ID = item.DEPARTMENT_ID;
                            // The row reuses the cached department object rather than a fresh
                            // copy.
                            model.Nav_Department = depLc;

                            #region （开始拷贝照片,附件）
                            if (item.Nav_Files != null && item.Nav_Files.Any())
                            {
                                List<T_BS_RISK_SUBMIT_CONTENT_FILE> listFile = new List<T_BS_RISK_SUBMIT_CONTENT_FILE>();
                                foreach (var file in item.Nav_Files)
                                {
                                    listFile.Add(new T_BS_RISK_SUBMIT_CONTENT_FILE
                                    {
                                        ID = Guid.NewGuid(),
                                        RISK_SUBMIT_ID = riskSubmitId,
                                        RISK_SUBMIT_CONTENT_ID = model.ID,
                                        IMG_FILE_ID = file.IMG_FILE_ID,
                                        Nav_ImgFile = file.Nav_ImgFile,
                                        IS_DELETED = false,
                                        ORG_ID = file.ORG_ID
                                    });
                                }
                                // Each file row points back to the new content row and the same
                                // report, and reuses the detail's image file; when the detail has
                                // no files Nav_Files is left as the entity provides it.
                                model.Nav_Files = listFile;
                            }
                            #endregion

                            #region 整理指派隐患人
                            // With no check main item the current session user becomes the
                            // responsible person, looked up again for each row.
                            if (item.CHECK_MAIN_ID == null || item.CHECK_MAIN_ID == Guid.Empty)
                            {
                                model.USER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                                model.Nav_User = GetEntity<T_FM_USER>(model.USER_ID.Value);
                            }
                            else
                            {
                                // Otherwise the department head is preferred when the department
                                // has one.
                                if (depLc.USER_ID != null)
                                {
                                    model.USER_ID = depLc.USER_ID;
                                    model.Nav_User = depLc.Nav_User;
                                }
                                else
                                {
                                    if (!users.ContainsKey(model.DEPARTMENT_ID.Value))
                                    {
                                        // Without a head, the first user of that department whose
                                        // approval role name contains 安全 is taken.
                                        var user = GetEntity<T_FM_USER>(e => e.DEPARTMENT_ID == model.DEPARTMENT_ID && e.APPROVE_ROLE_ID.HasValue && e.Nav_ApproveRole.NAME.Contains("安全"), "Nav_ApproveRole");
                                        if (user == null)
                                        {
                                            // With no such user this question gets no row at all,
                                            // and the failed lookup is not cached, so it is
                                            // repeated for the next question.
                                            continue;
                                        }
                                        users.Add(model.DEPARTMENT_ID.Value, user);
                                    }
                                    model.Nav_User = users[model.DEPARTMENT_ID.Value];
                                    model.USER_ID = model.Nav_User.ID;
                                }
                            }
                            #endregion
                            if (model.USER_ID != null)
                            {
                                model.Nav_UserDeal = model.Nav_User;
                                model.DEAL_USER_ID = model.USER_ID.Value;
                                // The dealing user and department start equal to the responsible
                                // ones; DEPARTMENT_ID is non-null here because details without one
                                // were skipped.
                                model.DEAL_DEPARTMENT_ID = model.DEPARTMENT_ID.Value;
                                model.Nav_DepartmentDeal = model.Nav_Department;
                            }
                            model.Nav_SafeCheckDetail = item;
                            model.CHECK_MAIN_ID = item.CHECK_MAIN_ID;
                            model.SAFE_CHECK_ID = item.SAFE_CHECK_ID;

                            model.CHECK_PROJECT_ID = item.CHECK_PROJECT_ID;
                            model.CHECK_PROJECT_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_PROJECT_CATEGORY_ID;
                            model.CHECK_PROJECT_CATEGORY_ID = item.CHECK_PROJECT_CATEGORY_ID;
                            model.SERIOUS_RISK = item.SERIOUS_RISK;
                            model.CHECKCONTENT = item.CHECKCONTENT;
                            model.SAFE_CHECK_DETAIL_ID = model.Nav_SafeCheckDetail.ID;
                            // The detail's own question level is used first. When it is null, the
                            // level of the check main item is used instead, and 0 without one.
                            model.QUESTION_LEVEL = item.QUESTION_LEVEL ?? item.Nav_CheckMain?.QUESTION_LEVEL ?? 0;
                            // Level 0 gets an empty display text instead of an enum description.
                            model.QUESTION_LEVEL_SHOW = model.QUESTION_LEVEL > 0 ? ((BSQuestionLevelEnum)model.QUESTION_LEVEL).GetDescription() : "";
                            model.RISK_AREA_ID = item.RISK_AREA_ID;
                            if (item.CHECKRESULT == (int)CHECKRESULTEnum.问题)
                            {
                                // The detail object is shared by every row made from its
                                // questions, so its REMARK_RESULT ends up holding the last
                                // question's description.
                                model.Nav_SafeCheckDetail.REMARK_RESULT = itemQue.Nav_Question.DESCREPTION;
                                model.Nav_Question = itemQue.Nav_Question;
                                model.DESCREPTION = itemQue.Nav_Question.DESCREPTION;
                                model.DEMAND = itemQue.Nav_Question.DEMAND;
                                model.CHECK_QUESTION_ID = itemQue.Nav_Question.ID;
                                model.PROOF = item.CHECKPROOF;
                            }
                            else
                            {
                                // For any other failed result the row takes its text from the
                                // detail's own remark, and has no question, demand or proof.
                                model.Nav_SafeCheckDetail.REMARK_RESULT = item.REMARK_RESULT;
                                model.DESCREPTION = item.REMARK_RESULT;
                                model.DEMAND = "";
                                model.CHECK_QUESTION_ID = null;
                                model.PROOF = null;
                            }
                            model.CHECK_CONTENTS_ID = item.CHECK_CONTENTS_ID;
                            model.ADDRESS = item.ADDRESS;

                            int delayDay = GetDealyDays(model.QUESTION_LEVEL);  //获取隐患整改时限
                            // The deadline is the end of today plus the delay days; for example,
                            // with no config row and level A, 10 days are added, so it ends at
                            // 23:59:59 ten days from now.
                            model.LastDateSystem = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 23:59:59")).AddDays(delayDay);

                            //巡检问题带出检查原因
                            if (item.Nav_ListCheckDetailReason != null && item.Nav_ListCheckDetailReason.Any())
                            {
                                // Each cause row points to the new content row by both ID and
                                // navigation, and keeps the detail's risk reason and organization.
                                model.Nav_ListRiskQuestionReason = new List<T_BS_RISK_SUBMIT_CONTENT_REASON>();
                                foreach (var reason in item.Nav_ListCheckDetailReason)
                                {
                                    model.Nav_ListRiskQuestionReason.Add(new T_BS_RISK_SUBMIT_CONTENT_REASON
                                    {
                                        ID = Guid.NewGuid(),
                                        RISK_SUBMIT_CONTENT_ID = model.ID,
                                        Nav_RiskSubmitContent = model,
                                        Nav_RiskReason = reason.Nav_RiskReason,
                                        RISK_REASON_ID = reason.RISK_REASON_ID,
                                        IS_DELETED = false,
                                        ORG_ID = reason.ORG_ID,
                                        CREATE_TIME = DateTime.Now,
                                        MODIFY_TIME = DateTime.Now,
                                    });
                                }
                            }


                            uploadList.Add(model);
                        }
                    }
                    //处理指派责任人的问题
                    IEnumerable<Guid> listDepID = uploadList.Where(e => e.DEPARTMENT_ID != null).Select(e => e.DEPARTMENT_ID.Value).Distinct();
                    if (listDepID != null && listDepID.Any())
                    {
                        // All involved departments are loaded once, then the ID set is replaced by
                        // their distinct parent department IDs.
                        var listDepAll= GetEntities<T_FM_DEPARTMENT>(e => listDepID.Contains(e.ID));//获取部门
                        listDepID = listDepAll.Where(e => e.PARENT_ID != null).Select(e => e.PARENT_ID.Value).Distinct();//获取上一级部门
                        // Roles are matched by name containing 安全员, so several roles can qualify.
                        var listRole = GetEntities<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("安全员"));//获取安全员岗位
                        if (listRole != null && listRole.Any())
                        {
                            IEnumerable<Guid> listRoleID = listRole.Select(e => e.ID);
                            // Only users in a parent department who hold one of those roles are
                            // candidates.
                            var listUser = GetEntities<T_FM_USER>(e => listDepID.Contains(e.DEPARTMENT_ID.Value) && e.APPROVE_ROLE_ID != null && listRoleID.Contains(e.APPROVE_ROLE_ID.Value));
                            if (listUser != null && listUser.Any())
                            {
                                foreach (var item in uploadList)
                                {
                                    if (item.DEPARTMENT_ID == null)
                                    {
                                        continue;
                                    }
                                    // Rows whose department is not found or has no parent keep no
                                    // checking user.
                                    var depThis = listDepAll.FirstOrDefault(e => e.ID == item.DEPARTMENT_ID.Value);
                                    if (depThis == null || depThis.PARENT_ID == null)
                                    {
                                        continue;
                                    }
                                    // The first matching user of the parent department is taken;
                                    // when none matches, CHECK_USER_ID is left unset.
                                    var userCheck = listUser.FirstOrDefault(x => x.DEPARTMENT_ID == depThis.PARENT_ID.Value);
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
                // Rows are returned unsaved, still carrying navigation objects, so that the caller
                // can show or edit them before submitting.
                result.Data = uploadList;
                result.TotalCount = uploadList.Count;
            });
        }

        /// <summary>
        /// 获取隐患整改时限天数
        /// </summary>
        /// <returns></returns>
        private int GetDealyDays(int QUESTION_LEVEL)
        {
            // Stays 0 when neither the config table nor the switch gives a value, which makes the
            // deadline the end of today.
            int value = 0;
            // 从配置表中获取到设置的隐患整改时限
            var levelDelay = GetEntity<T_BS_RISK_LEVEL_DELAY_DAYS>(e => e.QUESTION_LEVEL == QUESTION_LEVEL);
            // A config row for the level overrides the built-in defaults below.
            if (levelDelay != null)
            {
                value = levelDelay.MAX_DELAY_DAYS;
            }
            else
            {
                // Built-in fallback days per level: S 2, A 10, B 30, C 40, D 50; any other level,
                // including 0, gets 0.
                switch (QUESTION_LEVEL)
                {
                    case (int)BSQuestionLevelEnum.S:
                        value = 2;
                        break;
                    case (int)BSQuestionLevelEnum.A:
                        value = 10;
                        break;
                    case (int)BSQuestionLevelEnum.B:
                        value = 30;
                        break;
                    case (int)BSQuestionLevelEnum.C:
                        value = 40;
                        break;
                    case (int)BSQuestionLevelEnum.D:
                        value = 50;
                        break;

                }
            }
            return value;
        }

        /// <summary>
        /// 获取区域负责人
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetRiskAreaMaster")]
        public JsonActionResult<T_FM_USER> GetRiskAreaMaster([FromBody] KeywordFilter filter)
        {
            // Returns null, not an error, when no area is given or no active evaluation covers it.
            return SafeExecute<T_FM_USER>(() =>
            {
                if (string.IsNullOrEmpty(filter.Keyword))
                {
                    return null;
                }
                // new Guid throws when the keyword is not a well-formed GUID.
                Guid AreadID = new Guid(filter.Keyword);
                // Only evaluations with STATUS 0 and a set area are considered; if several match
                // one area, GetEntity decides which is used.
                var evaluateRisk = GetEntity<T_HM_EVALUATE_RISK>(e => e.STATUS == 0 && e.AREA_ID != null && AreadID == e.AREA_ID.Value);
                if (evaluateRisk != null)
                {
                    // The area master is the user of the evaluation's liable department whose
                    // approval role is the liable post, returned with its department loaded.
                    return GetEntity<T_FM_USER>(e => e.DEPARTMENT_ID == evaluateRisk.DEPARTMENT_LIABLE_ID && e.APPROVE_ROLE_ID == evaluateRisk.POST_LIABLE_ID, "Nav_Department");
                }
                return null;
            });
        }


        #endregion
    }
}

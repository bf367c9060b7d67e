/*
 * Updates a hazard report together with its content rows, attachments and problem reasons. The
 * request body is split into its child collections first. Those are checked under one of two rule
 * sets: manual reports (no CHECK_ID) or reports linked to a safety check, and no checks run when
 * the status is 完善. Content rows are then grouped by question level into one processing notice per
 * level, which fills parallel lists of notice IDs, approval IDs, levels and row departments. With
 * status 完善 everything is saved in one UnifiedCommit. Otherwise approval codes are built, and
 * MFlowPermitService.InsertApproveRisk receives those lists plus a callback that saves the same
 * entities and the new notices.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 隐患上报修改
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_RISK_SUBMIT entity)
        {
            // Every rule failure below throws before either save path is reached, so a rejected
            // request writes nothing from this method.
            return SafeExecute<bool>(() =>
            {
                #region 检查信息
                //验收表
                T_BS_SAFE_CHECK? modelCheck = null;
                //检查数据合法性
                if (string.IsNullOrEmpty(entity.CODE))
                {
                    // A missing code becomes "YHSB" plus the current time to the minute, 16
                    // characters in all; the approval code logic later searches this value for the
                    // year.
                    entity.CODE = "YHSB" + DateTime.Now.ToString("yyyyMMddHHmm");
                }
                //隐患附件
                var files = entity.Nav_Files;
                // The attachments are taken off the entity and saved by their own batch save in
                // both commit paths, and each file's image navigation is cleared so only the file
                // rows are passed on.
                entity.Nav_Files = null;
                if (files != null && files.Any())
                {
                    foreach (T_BS_RISK_SUBMIT_FILE file in files)
                    {
                        file.Nav_ImgFile = null;
                    }
                }
                //隐患内容附件
                List<T_BS_RISK_SUBMIT_CONTENT_FILE> listContentFile = new List<T_BS_RISK_SUBMIT_CONTENT_FILE>();
                //隐患内容
                List<T_BS_RISK_SUBMIT_CONTENT> listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;
                // Content rows are detached and saved separately as well; at least one row is
                // required, so outside status 完善 the grouping below always creates at least one
                // notice.
                entity.Nav_ListRiskSubmitContent = null;
                if (listRiskSubminContentl == null || listRiskSubminContentl.Count < 1)
                {
                    throw new Exception("隐患上报明细不能为空！");
                }
                // With no CHECK_ID the report counts as manual; with status 完善 the row checks in
                // both branches are skipped.
                if (entity.CHECK_ID == null)//手动上报
                {
                    if (entity.SUBMIT_STATUS != (int)BS_RISK_SubmitStatus.完善)
                    {
                        if (entity.CHECK_TYPE_ID == null)
                        {
                            throw new Exception("请选择检查类型！");
                        }
                        if (entity.CHECK_TYPE_LEVEL_ID == null)
                        {
                            throw new Exception("请选择检查层级！");
                        }
                        // Manual reports must carry at least one attachment, which is checked on
                        // the list taken off the entity above.
                        if (files == null || !files.Any())
                        {
                            throw new Exception("请上传附件，手动上报必须上传附件！");
                        }
                        for (int i = 0; i < listRiskSubminContentl.Count(); i++)
                        {
                            if (string.IsNullOrEmpty(listRiskSubminContentl[i].DESCREPTION))
                            {
                                throw new Exception("行【" + (i + 1) + "】检查问题不能为空！");
                            }
                            // A QUESTION_LEVEL of 0 is treated as not chosen.
                            if (listRiskSubminContentl[i].QUESTION_LEVEL == 0)
                            {
                                throw new Exception("行【" + (i + 1) + "】问题等级不能为空！");
                            }
                            if (string.IsNullOrEmpty(listRiskSubminContentl[i].DEMAND))
                            {
                                throw new Exception("行【" + (i + 1) + "】整改建议与措施不能为空！");
                            }
                            if (string.IsNullOrEmpty(listRiskSubminContentl[i].ADDRESS))
                            {
                                throw new Exception("行【" + (i + 1) + "】隐患地点不能为空！");
                            }
                            if (listRiskSubminContentl[i].LastDateUser == null)
                            {
                                throw new Exception("行【" + (i + 1) + "】整改期限不能为空！");
                            }
                            // The deadline is moved to the last second of the chosen day: a date
                            // picked at 10:00 becomes 23:59:59 of that same day.
                            listRiskSubminContentl[i].LastDateUser = listRiskSubminContentl[i].LastDateUser.Value.Date.AddDays(1).AddSeconds(-1);
                            if (listRiskSubminContentl[i].DEAL_DEPARTMENT_ID == null)
                            {
                                throw new Exception("行【" + (i + 1) + "】整改实施单位不能为空！");
                            }
                            if (listRiskSubminContentl[i].DEAL_USER_ID == null)
                            {
                                throw new Exception("行【" + (i + 1) + "】整改责任人不能为空！");
                            }
                            // Copying the responsible person and unit onto USER_ID and
                            // DEPARTMENT_ID feeds deptIds later, which reads DEPARTMENT_ID; with
                            // status 完善 this copy does not run.
                            listRiskSubminContentl[i].USER_ID = listRiskSubminContentl[i].DEAL_USER_ID;
                            listRiskSubminContentl[i].DEPARTMENT_ID = listRiskSubminContentl[i].DEAL_DEPARTMENT_ID;

                            if (listRiskSubminContentl[i].CHECK_USER_ID == null)
                            {
                                throw new Exception("行【" + (i + 1) + "】验收人不能为空！");
                            }
                            // Both IDs are non-null at this point, so this rejects a row whose
                            // responsible person is also its acceptor.
                            if (listRiskSubminContentl[i].DEAL_USER_ID == listRiskSubminContentl[i].CHECK_USER_ID)
                            {
                                throw new Exception("行【" + (i + 1) + "】整改责任人和验收人不能同一个人！");
                            }
                            // Check project and category are required in every case except a 妥善
                            // request made in January or February, because the second clause lets
                            // 妥善 through only from month 3 on.
                            if (DataHelper.GetRequestType(HttpContext.Request.Headers) != RequestTypeEnum.妥善 ||
                                (DataHelper.GetRequestType(HttpContext.Request.Headers) == RequestTypeEnum.妥善 && DateTime.Now.Month > 2))
                            {
                                if (listRiskSubminContentl[i].CHECK_PROJECT_ID == null)
                                {
                                    throw new Exception("请选择行【" + (i + 1) + "】的检查项目！");
                                }
                                if (listRiskSubminContentl[i].CHECK_PROJECT_CATEGORY_ID == null)
                                {
                                    throw new Exception("请选择行【" + (i + 1) + "】的检查项目分类！");
                                }
                            }
                        }
                    }

                    // SUBMIT_TYPE is set to manual even with status 完善; later it decides whether a
                    // single deal user is passed to the approval service.
                    entity.SUBMIT_TYPE = (int)SUBMIT_TYPE.手动上报;
                    if (entity.CHECKTIME == null)
                    {
                        entity.CHECKTIME = DateTime.Now;
                    }
                }
                else if (entity.SUBMIT_STATUS != (int)BS_RISK_SubmitStatus.完善)//修改 
                {
                    // Rows of a check-linked report must have a reason list (it may be empty), a
                    // check question and a demand, on top of the same person and deadline rules as
                    // manual rows.
                    for (int i = 0; i < listRiskSubminContentl.Count(); i++)
                    {
                        if (listRiskSubminContentl[i].Nav_ListRiskQuestionReason == null)//修改 去除布控
                        {
                            throw new Exception("行【" + (i + 1) + "】隐患原因不能为空！");
                        }
                        if (string.IsNullOrEmpty(listRiskSubminContentl[i].ADDRESS))
                        {
                            throw new Exception("行【" + (i + 1) + "】隐患地点不能为空！");
                        }
                        if (listRiskSubminContentl[i].CHECK_QUESTION_ID == null || string.IsNullOrEmpty(listRiskSubminContentl[i].DEMAND))//修改 去除布控
                        {
                            throw new Exception("行【" + (i + 1) + "】整改建议与措施不能为空！");
                        }
                        if (listRiskSubminContentl[i].LastDateUser == null)
                        {
                            throw new Exception("行【" + (i + 1) + "】整改期限不能为空！");
                        }
                        listRiskSubminContentl[i].LastDateUser = listRiskSubminContentl[i].LastDateUser.Value.Date.AddDays(1).AddSeconds(-1);
                        // The comparison runs after the move to 23:59:59, so choosing the system
                        // deadline's own date passes only if LastDateSystem is also at the end of
                        // that day.
                        if (listRiskSubminContentl[i].LastDateUser.Value > listRiskSubminContentl[i].LastDateSystem.Value)
                        {
                            throw new Exception("行【" + (i + 1) + "】整改期限不能超过【" + listRiskSubminContentl[i].LastDateSystem.Value.Date.ToString("yyyy-MM-dd") + "】！");
                        }
                        if (listRiskSubminContentl[i].DEAL_DEPARTMENT_ID == null)
                        {
                            throw new Exception("行【" + (i + 1) + "】整改实施单位不能为空！");
                        }
                        if (listRiskSubminContentl[i].DEAL_USER_ID == null)
                        {
                            throw new Exception("行【" + (i + 1) + "】整改责任人不能为空！");
                        }
                        listRiskSubminContentl[i].USER_ID = listRiskSubminContentl[i].DEAL_USER_ID;
                        listRiskSubminContentl[i].DEPARTMENT_ID = listRiskSubminContentl[i].DEAL_DEPARTMENT_ID;

                        if (listRiskSubminContentl[i].CHECK_USER_ID == null)
                        {
                            throw new Exception("行【" + (i + 1) + "】验收人不能为空！");
                        }
                        if (listRiskSubminContentl[i].DEAL_USER_ID == listRiskSubminContentl[i].CHECK_USER_ID)
                        {
                            throw new Exception("行【" + (i + 1) + "】整改责任人和验收人不能同一个人！");
                        }
                        if (listRiskSubminContentl[i].CHECK_PROJECT_ID == null)
                        {
                            throw new Exception("请选择行【" + (i + 1) + "】的检查项目！");
                        }
                        if (listRiskSubminContentl[i].CHECK_PROJECT_CATEGORY_ID == null)
                        {
                            throw new Exception("请选择行【" + (i + 1) + "】的检查项目分类！");
                        }
                    }
                }
                if (entity.CHECK_ID != null)
                {
                    // The linked safety check is loaded with its details and marked 已处理; both
                    // commit paths save it, and if it is not found nothing about it is updated.
                    modelCheck = GetEntity<T_BS_SAFE_CHECK>(entity.CHECK_ID.Value, "Nav_ListSafeCheckDetail");
                    if (modelCheck != null)
                        modelCheck.RISKSTATE = (int)RiskStateENUM.已处理;
                }
                #endregion
                #region 隐患内容
                //问题原因
                List<T_BS_RISK_SUBMIT_CONTENT_REASON> listSubmitContentReason = new List<T_BS_RISK_SUBMIT_CONTENT_REASON>();
                //当前隐患审批单ID
                List<Guid> notictId = new List<Guid>();
                //当前隐患需要审批的隐患处理单ID：T_BS_RISK_SUBMIT_NOTICE.ID
                List<Guid> upApproveId = new List<Guid>();
                //当前隐患需要审批的发布人ID
                List<Guid> useId = new List<Guid>();
                //当前隐患级别code集合
                List<string> levelCode = new List<string>();
                // Holds one department per content row, in row order, for the approval service.
                List<Guid> deptIds = new List<Guid>();
                //处理通知
                List<T_BS_RISK_SUBMIT_NOTICE> listSubmitNotice = new List<T_BS_RISK_SUBMIT_NOTICE>();
                //行号
                int line = 0;

                // Maps each question level to the IDs of its content rows; a key is added only
                // when the first row of that level creates a notice, so later rows of the level
                // can append to it.
                Dictionary<int, List<Guid>> keyValuePairs = new Dictionary<int, List<Guid>>();

                // Question levels in the order their notices were created.
                List<int> quesLevels = new List<int>();
                if (listRiskSubminContentl.Any() && listRiskSubminContentl.Count > 0)
                {

                    foreach (var item in listRiskSubminContentl)
                    {
                        // 1-based row number, used only in the error message below.
                        line++;
                        // 流程
                        if (item.DEPARTMENT_ID != null)
                        {
                            deptIds.Add(item.DEPARTMENT_ID.Value);
                        }
                        else
                        {
                            // A row without a department still adds an empty Guid, so deptIds
                            // keeps one entry per content row.
                            deptIds.Add(Guid.Empty);
                        }
                        //隐患内容附件
                        if (item.Nav_Files != null && item.Nav_Files.Any())
                        {
                            listContentFile.AddRange(item.Nav_Files);
                        }
                        // Notices are built only outside status 完善; in that status the rows keep
                        // the approval and notice IDs they arrived with.
                        if (entity.SUBMIT_STATUS != (int)BS_RISK_SubmitStatus.完善)
                        {
                            // 问题等级是否存在
                            var newNotice = listSubmitNotice.FirstOrDefault(e => e.QUESTION_LEVEL == item.QUESTION_LEVEL);
                            // The first row of each level creates a notice whose code suffix is
                            // the number of notices so far plus one. With levels 2, 1, 2 this
                            // gives CODE_1 for level 2 and CODE_2 for level 1, and the third row
                            // joins CODE_1.
                            if (newNotice == null)
                            {
                                newNotice = new T_BS_RISK_SUBMIT_NOTICE()
                                {
                                    ID = Guid.NewGuid(),
                                    CODE = entity.CODE + "_" + (levelCode.Count() + 1),
                                    NAME = entity.NAME + ((BSQuestionLevelEnum)item.QUESTION_LEVEL).GetDescription() + "级隐患",
                                    RISK_SUBMIT_ID = item.RISK_SUBMIT_ID.Value,
                                    QUESTION_LEVEL = item.QUESTION_LEVEL,
                                    NOTICETIME = DateTime.Now,
                                    RiskContentState = (int)RiskContentState.已开启,
                                    APPROVE_ID = Guid.NewGuid(),
                                    ORG_ID = item.ORG_ID
                                };
                                listSubmitNotice.Add(newNotice);
                                item.APPROVE_ID = newNotice.APPROVE_ID;
                                item.RISK_SUBMIT_NOTICE_ID = newNotice.ID;
                                // These four lists grow together, so index n in upApproveId,
                                // quesLevels, levelCode and notictId describes the same notice.
                                upApproveId.Add(newNotice.ID);
                                quesLevels.Add(item.QUESTION_LEVEL);
                                levelCode.Add(newNotice.QUESTION_LEVEL.ToString());
                                notictId.Add(newNotice.APPROVE_ID.Value);
                                keyValuePairs.Add(item.QUESTION_LEVEL, new List<Guid>() { item.ID });
                            }
                            else
                            {
                                // Later rows of an existing level reuse that notice's approval and
                                // notice IDs.
                                item.APPROVE_ID = newNotice.APPROVE_ID;
                                item.RISK_SUBMIT_NOTICE_ID = newNotice.ID;
                                keyValuePairs[item.QUESTION_LEVEL].Add(item.ID);
                            }
                        }
                        //问题原因
                        if (item.Nav_ListRiskQuestionReason != null && item.Nav_ListRiskQuestionReason.Any())
                        {
                            foreach (var reason in item.Nav_ListRiskQuestionReason)
                            {
                                // Each reason takes the report's ORG_ID before being gathered for
                                // the batch save.
                                reason.ORG_ID = entity.ORG_ID;
                            }
                            listSubmitContentReason.AddRange(item.Nav_ListRiskQuestionReason);
                        }

                        if (item.Nav_SafeCheckDetail == null && item.SAFE_CHECK_DETAIL_ID != null)
                        {
                            // The check detail is loaded when only its ID was sent, so its result
                            // can be read below.
                            item.Nav_SafeCheckDetail = GetEntity<T_BS_SAFE_CHECK_DETAIL>(e => e.ID == item.SAFE_CHECK_DETAIL_ID);
                        }
                        //检查结果为问题的不允许修改整改建议
                        if (item.Nav_SafeCheckDetail != null && item.Nav_SafeCheckDetail.CHECKRESULT == (int)CHECKRESULTEnum.问题)
                        {
                            if (item.Nav_CheckMain == null && item.CHECK_MAIN_ID != null)
                            {
                                // The check main is loaded with its question so the row's
                                // CHECK_QUESTION_ID can be compared with it.
                                item.Nav_CheckMain = GetEntity<T_BS_CHECK_MAIN>(e => e.ID == item.CHECK_MAIN_ID, "Nav_CheckQuestion");
                            }
                            if (item.Nav_CheckMain != null && item.Nav_CheckMain.Nav_CheckQuestion != null && item.CHECK_QUESTION_ID != item.Nav_CheckMain.Nav_CheckQuestion.ID)
                            {
                                // A changed question is accepted only if another check main pairs
                                // the new question with the same project, category and check
                                // content. Otherwise the row is rejected, showing its line number
                                // and the original demand text.
                                var checkMain = GetEntity<T_BS_CHECK_MAIN>(e => e.CHECK_QUESTION_ID == item.CHECK_QUESTION_ID
                                         && e.CHECK_PROJECT_ID == item.Nav_CheckMain.CHECK_PROJECT_ID
                                         && e.CHECK_PROJECT_CATEGORY_ID == item.Nav_CheckMain.CHECK_PROJECT_CATEGORY_ID
                                         && e.CHECK_PROJECT_CATEGORY_ID == item.Nav_CheckMain.CHECK_PROJECT_CATEGORY_ID
                                         && e.CHECKCONTENT == item.Nav_CheckMain.CHECKCONTENT);

                                if (checkMain == null)
                                {
                                    throw new Exception("行号：【" + line + "】的整改建议与措施【" + item.Nav_CheckMain.Nav_CheckQuestion.DEMAND + "】不能修改，操作失败！");
                                }
                            }
                        }
                    }
                }
                #endregion

                //操作人
                if (entity.USER_ID == null)
                {
                    // A missing operator falls back to the current session user, and the
                    // department is then read from that user's record.
                    entity.USER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                }
                //创建人部门
                if (entity.DEPARTMENT_ID == null)
                {
                    entity.DEPARTMENT_ID = GetEntity<T_FM_USER>(entity.USER_ID.Value).DEPARTMENT_ID;
                }
                //有关联任务且无开始时间-开始时间取任务创建时间
                if (entity.TaskID != Guid.Empty && entity.STARTTIME == null)
                {
                    // When TaskID is not empty and no start time was sent, the start time is taken
                    // from the linked notification task's CREATE_TIME.
                    entity.STARTTIME = GetEntity<T_FM_NOTIFICATION_TASK>(entity.TaskID).CREATE_TIME;
                }

                if (listContentFile.Count > 0)
                {
                    // Content attachments gathered from all rows get their image navigation
                    // cleared and are pointed at this report's ID before saving.
                    foreach (var item in listContentFile)
                    {
                        item.Nav_ImgFile = null;
                        item.RISK_SUBMIT_ID = entity.ID;
                    }
                }

                //修改
                if (entity.SUBMIT_STATUS == (int)BS_RISK_SubmitStatus.完善)
                {
                    // Status 完善 only saves the edited data in one UnifiedCommit: no notices are
                    // created and no approval is started.
                    UnifiedCommit(() =>
                    {
                        if (entity != null)
                            UpdateEntityNoCommit(entity);
                        //关联检查信息
                        if (modelCheck != null)
                            UpdateEntityNoCommit(modelCheck);

                        //隐患附件
                        if (files != null && files.Any())
                            BantchSaveEntityNoCommit(files);
                        //隐患内容附件
                        if (listContentFile != null && listContentFile.Any())
                            BantchSaveEntityNoCommit(listContentFile);

                        //隐患内容
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                            BantchSaveEntityNoCommit(listRiskSubminContentl);
                        //问题原因
                        if (listSubmitContentReason.Any())
                            BantchSaveEntityNoCommit(listSubmitContentReason);


                    });
                }
                else
                {
                    #region 审批单号生成
                    //查找年份，截取code后面的字符串
                    List<string> codeApproves = new List<string>();

                    // The approval code reuses the report code from the current year onward,
                    // falling back to the previous year. For a CODE of "YHSB" followed by 12 time
                    // digits, yearIndex is 4 and the code is "YHSB" plus those 12 digits, 16
                    // characters.
                    int yearIndex = entity.CODE.IndexOf(DateTime.Now.Year.ToString());
                    if (yearIndex == -1)
                    {
                        yearIndex = entity.CODE.IndexOf((DateTime.Now.Year - 1).ToString());
                    }
                    string codeDate = string.Empty;
                    // An index of -1, or 0 when the code starts with the year, falls back to a
                    // 14-digit timestamp, giving an 18-character code.
                    if (yearIndex > 0)
                    {
                        codeDate = entity.CODE.Substring(yearIndex);
                    }
                    else
                    {
                        codeDate = (DateTime.Now.ToString("yyyyMMddHHmmss"));
                    }

                    string code = "YHSB" + (codeDate);
                    // Codes longer than 20 characters are cut to 20. That only happens when the
                    // part from the year onward is longer than 16 characters.
                    if (code.Length > 20)
                    {
                        code = code.Substring(0, 20);
                    }
                    codeApproves.Add(code);
                    // One approval code per notice: the first is the base code and the rest append
                    // 1, 2 and so on, so three levels give base, base1 and base2.
                    if (levelCode.Count > 1)
                    {
                        for (int i = 1; i < levelCode.Count; i++)
                        {
                            codeApproves.Add(code + i);
                        }
                    }
                    #endregion
                    #region 确定审批单根据
                    //定義處理人
                    Guid? dealUserId = null;
                    // A single deal user is passed only for manual reports whose rows all name the
                    // same DEAL_USER_ID; otherwise dealUserId stays null.
                    if (entity.SUBMIT_TYPE == (int)SUBMIT_TYPE.手动上报 && listRiskSubminContentl != null && listRiskSubminContentl.Count > 0)
                    {
                        var listDealUserID = listRiskSubminContentl.Select(e => e.DEAL_USER_ID).Distinct();
                        if (listDealUserID != null && listDealUserID.Count() == 1)
                        {
                            dealUserId = listRiskSubminContentl[0].DEAL_USER_ID;
                        }
                    }
                    #endregion

                    // The callback saves the same data as the 完善 commit plus the new notices. It
                    // is passed to InsertApproveRisk with the approval codes, notice IDs, approval
                    // IDs, levels, deptIds and the level-to-row map, and the report ID goes in as
                    // NoticeID.
                    MFlowPermitService.InsertApproveRisk(codeApproves, "BS006",
                        upApproveId, "BS006_SHOWPRINT", entity.TaskID, true, () =>
                    {
                        if (entity != null)
                            UpdateEntityNoCommit(entity);

                        if (listSubmitNotice.Any())
                            BantchSaveEntityNoCommit(listSubmitNotice);

                        // 关联检查信息
                        if (modelCheck != null)
                            UpdateEntityNoCommit(modelCheck);
                        //隐患附件
                        if (files != null && files.Any())
                            BantchSaveEntityNoCommit(files);
                        if (listContentFile != null && listContentFile.Any())
                            BantchSaveEntityNoCommit(listContentFile);

                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                            BantchSaveEntityNoCommit(listRiskSubminContentl);

                        if (listSubmitContentReason.Any())
                            BantchSaveEntityNoCommit(listSubmitContentReason);
                    }, levelCode, notictId, dealUserId, "BS006_VIEW", null, deptIds, FMTASKTYPE.风险研判, null,QuestionLevel: quesLevels, NoticeID:entity.ID, NoticeQuestionLeve: keyValuePairs);
                }


                // Reached only when every check passed and the chosen save path returned without
                // throwing.
                return true;
            });
        }
    }
}

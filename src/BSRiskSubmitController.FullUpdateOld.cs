/*
 * Takes a risk submission with its detail rows and attachments, checks it, and saves it either
 * directly or through an approval flow. The detail rows, main attachments and per-row files are
 * taken off the entity and saved in their own batch calls. Rows are checked one way for manual
 * reports (no CHECK_ID) and another way for check-originated ones. When the status is not
 * BS_RISK_SubmitStatus.完善, one notice is made for each distinct QUESTION_LEVEL and every row is
 * bound to its level's notice. A 完善 submission is written in a single UnifiedCommit; any other
 * status hands approval codes, notice data and a save delegate to
 * MFlowPermitService.InsertApproveRisk.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using Autofac.Core;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 重大隐患上报Api接口
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 重大隐患上报新增编辑CRUD方法
        /// </summary>
        [HttpPost]
        [Route("FullUpdateOld")]
        public JsonActionResult<bool> FullUpdateOld([FromBody] T_BS_RISK_SUBMIT entity)
        {
            // Every check failure below throws inside this delegate, and the delegate itself only
            // ever returns true.
            return SafeExecute(() =>
            {
                // The default code is "YHSB" plus the time to the minute (yyyyMMddHHmm), so it is
                // 16 characters, and two submissions in the same minute get the same default code.
                if (string.IsNullOrEmpty(entity.CODE))
                    entity.CODE = "YHSB" + DateTime.Now.ToString("yyyyMMddHHmm");
                // The main attachments and the detail rows are held in locals and the entity's
                // collections are set to null, so updating the entity does not carry its children.
                // The children are written by their own batch saves in the commit blocks.
                List<T_BS_RISK_SUBMIT_FILE> files = entity.Nav_Files;
                entity.Nav_Files = null;
                List<T_BS_RISK_SUBMIT_CONTENT_FILE> listContentFile = new List<T_BS_RISK_SUBMIT_CONTENT_FILE>();
                List<T_BS_RISK_SUBMIT_CONTENT> listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;
                entity.Nav_ListRiskSubmitContent = null;
                // A null or empty detail list is rejected before any other check or lookup.
                if (listRiskSubminContentl == null || listRiskSubminContentl.Count < 1)
                {
                    throw new Exception("隐患上报明细不能为空！");
                }

                //手动上报
                if (entity.CHECK_ID == null)
                {
                    // In a manual report with status 完善, all field checks are skipped. For any
                    // other status the check type, check level, attachments and every row's fields
                    // are required, and rows are numbered from 1 in the messages.
                    if (entity.SUBMIT_STATUS != (int)BS_RISK_SubmitStatus.完善)
                    {
                        if (entity.CHECK_TYPE_ID == null) throw new Exception("请选择检查类型！");
                        if (entity.CHECK_TYPE_LEVEL_ID == null) throw new Exception("请选择检查层级！");
                        // Only a null attachment list is rejected, so an empty list passes this
                        // check.
                        if (files == null) throw new Exception("请上传附件，手动上报必须上传附件！");

                        for (int i = 0; i < listRiskSubminContentl.Count(); i++)
                        {
                            if (string.IsNullOrEmpty(listRiskSubminContentl[i].DESCREPTION)) throw new Exception("行【" + (i + 1) + "】检查问题不能为空！");
                            // A QUESTION_LEVEL of 0 counts as not set.
                            if (listRiskSubminContentl[i].QUESTION_LEVEL == 0) throw new Exception("行【" + (i + 1) + "】问题等级不能为空！");
                            if (string.IsNullOrEmpty(listRiskSubminContentl[i].DEMAND)) throw new Exception("行【" + (i + 1) + "】整改建议与措施不能为空！");
                            if (string.IsNullOrEmpty(listRiskSubminContentl[i].ADDRESS)) throw new Exception("行【" + (i + 1) + "】隐患地点不能为空！");
                            if (listRiskSubminContentl[i].USER_ID == null || listRiskSubminContentl[i].USER_ID == Guid.Empty) throw new Exception("行【" + (i + 1) + "】通知责任人不能为空！");
                            if (listRiskSubminContentl[i].DEPARTMENT_ID == null || listRiskSubminContentl[i].DEPARTMENT_ID == Guid.Empty) throw new Exception("行【" + (i + 1) + "】责任单位不能为空！");
                        }
                    }
                    // Every submission without a CHECK_ID is marked as a manual report, including
                    // those with status 完善.
                    entity.SUBMIT_TYPE = (int)SUBMIT_TYPE.手动上报;


                    // CHECKTIME is filled with the current time only when the client sent none.
                    if(entity.CHECKTIME == null)
                        entity.CHECKTIME = DateTime.Now;
                }
                //检查发起,上报状态不为上报时校验明细
                else if (entity.SUBMIT_STATUS != (int)BS_RISK_SubmitStatus.完善)
                {
                    // In check-originated rows, the reason list must be present but may be empty,
                    // and both CHECK_QUESTION_ID and DEMAND are required under one message.
                    for (int i = 0; i < listRiskSubminContentl.Count(); i++)
                    {
                        if (listRiskSubminContentl[i].Nav_ListRiskQuestionReason == null)
                            throw new Exception("行【" + (i + 1) + "】隐患原因不能为空！");
                        if (string.IsNullOrEmpty(listRiskSubminContentl[i].ADDRESS)) throw new Exception("行【" + (i + 1) + "】隐患地点不能为空！");
                        if (listRiskSubminContentl[i].USER_ID == null || listRiskSubminContentl[i].USER_ID == Guid.Empty) throw new Exception("行【" + (i + 1) + "】通知责任人不能为空！");
                        if (listRiskSubminContentl[i].DEPARTMENT_ID == null || listRiskSubminContentl[i].DEPARTMENT_ID == Guid.Empty) throw new Exception("行【" + (i + 1) + "】责任单位不能为空！");
                        if (listRiskSubminContentl[i].CHECK_QUESTION_ID == null || string.IsNullOrEmpty(listRiskSubminContentl[i].DEMAND)) throw new Exception("行【" + (i + 1) + "】整改建议与措施不能为空！");
                    }
                }

                //修改检查主表
                T_BS_SAFE_CHECK modelCheck = null;
                if (entity.CHECK_ID != null)
                {
                    // The linked safe check is loaded with its details and marked 已处理. It is saved
                    // later in the same commit as the submission, and if it is not found nothing
                    // is marked.
                    modelCheck = this.GetEntity<T_BS_SAFE_CHECK>((Guid)entity.CHECK_ID, "Nav_ListSafeCheckDetail");
                    if (modelCheck != null)
                        modelCheck.RISKSTATE = (int)RiskStateENUM.已处理;
                }

                List<T_BS_RISK_SUBMIT_CONTENT_REASON> listSubmitContentReason = new List<T_BS_RISK_SUBMIT_CONTENT_REASON>();

                //新增确认消息
                List<Guid> userIDList = new List<Guid>();
                // noticeIDList, noticeLevleList and userIDList grow together, so index k in each
                // refers to the same notice. listDepartmentID instead gets one entry per row, with
                // Guid.Empty when a row has no department.
                List<Guid> noticeIDList = new List<Guid>();
                List<string> noticeLevleList = new List<string>();
                List<Guid> listDepartmentID = new List<Guid>();
                List<T_BS_RISK_SUBMIT_NOTICE> listSubmitNotice = new List<T_BS_RISK_SUBMIT_NOTICE>();
                int rowCount = 0;
                // By this point the list is known to be non-empty, so this check always passes.
                if (listRiskSubminContentl.Any() && listRiskSubminContentl.Count > 0)
                {
                    foreach (T_BS_RISK_SUBMIT_CONTENT item in listRiskSubminContentl)
                    {
                        // rowCount is the 1-based row number used in the demand-change error
                        // message below.
                        rowCount++;
                        if (item.DEPARTMENT_ID != null)
                            listDepartmentID.Add((Guid)item.DEPARTMENT_ID);
                        else
                        {
                            listDepartmentID.Add(Guid.Empty);
                        }
                        if(item.Nav_Files!=null && item.Nav_Files.Any())
                        {
                            listContentFile.AddRange(item.Nav_Files);
                        }
                        // Notices are built only when the status is not 完善, so a 完善 submission has
                        // empty notice, level and user lists.
                        if (entity.SUBMIT_STATUS != (int)BS_RISK_SubmitStatus.完善)
                        {
                            // Levels are compared as strings, and only the first row of each
                            // distinct level creates a notice. For levels 2, 1, 2, notices CODE_1
                            // (level 2) and CODE_2 (level 1) are made, and the third row reuses
                            // CODE_1's IDs.
                            if (!noticeLevleList.Contains(item.QUESTION_LEVEL.ToString()))
                            {
                                T_BS_RISK_SUBMIT_NOTICE bS_RISK_SUBMIT_NOTICE = new T_BS_RISK_SUBMIT_NOTICE();
                                bS_RISK_SUBMIT_NOTICE.ID = Guid.NewGuid();
                                // The suffix is the number of distinct levels seen so far plus
                                // one.
                                bS_RISK_SUBMIT_NOTICE.CODE = entity.CODE + "_" + (noticeLevleList.Count() + 1);
                                bS_RISK_SUBMIT_NOTICE.NAME = entity.NAME + ((BSQuestionLevelEnum)item.QUESTION_LEVEL).GetDescription();
                                bS_RISK_SUBMIT_NOTICE.RISK_SUBMIT_ID = (Guid)item.RISK_SUBMIT_ID;
                                bS_RISK_SUBMIT_NOTICE.QUESTION_LEVEL = item.QUESTION_LEVEL;
                                bS_RISK_SUBMIT_NOTICE.NOTICETIME = DateTime.Now;
                                bS_RISK_SUBMIT_NOTICE.RiskContentState = (int)RiskContentState.已开启;
                                // APPROVE_ID is a new Guid. The same value is copied onto the row
                                // and added to userIDList.
                                bS_RISK_SUBMIT_NOTICE.APPROVE_ID = Guid.NewGuid();

                                bS_RISK_SUBMIT_NOTICE.ORG_ID = item.ORG_ID;
                                listSubmitNotice.Add(bS_RISK_SUBMIT_NOTICE);
                                //隐患content子表绑定消息Gud
                                item.APPROVE_ID = bS_RISK_SUBMIT_NOTICE.APPROVE_ID;
                                item.RISK_SUBMIT_NOTICE_ID = bS_RISK_SUBMIT_NOTICE.ID;


                                noticeIDList.Add(bS_RISK_SUBMIT_NOTICE.ID);
                                noticeLevleList.Add(bS_RISK_SUBMIT_NOTICE.QUESTION_LEVEL.ToString());
                                userIDList.Add((Guid)bS_RISK_SUBMIT_NOTICE.APPROVE_ID);
                            }
                            else
                            {
                                //隐患content子表绑定消息Gud
                                item.APPROVE_ID = listSubmitNotice.First(e => e.QUESTION_LEVEL == item.QUESTION_LEVEL).APPROVE_ID;
                                // A later row of a level already seen takes the APPROVE_ID and
                                // notice ID of the first notice with that level.
                                item.RISK_SUBMIT_NOTICE_ID = listSubmitNotice.First(e => e.QUESTION_LEVEL == item.QUESTION_LEVEL).ID;
                            }

                          
                        }
                        // Each reason is stamped with the submission's ORG_ID and collected for
                        // one batch save.
                        if (item.Nav_ListRiskQuestionReason != null && item.Nav_ListRiskQuestionReason.Any())
                        {
                            foreach (T_BS_RISK_SUBMIT_CONTENT_REASON reason in item.Nav_ListRiskQuestionReason)
                            {
                                reason.ORG_ID = entity.ORG_ID;
                            }
                            listSubmitContentReason.AddRange(item.Nav_ListRiskQuestionReason);
                        }

                        //判断是否修改过整改建议
                        if (item.Nav_SafeCheckDetail == null && item.SAFE_CHECK_DETAIL_ID != null)
                        {
                            // When only SAFE_CHECK_DETAIL_ID was sent, the detail is loaded so its
                            // CHECKRESULT can be tested.
                            item.Nav_SafeCheckDetail = this.GetEntity<T_BS_SAFE_CHECK_DETAIL>(e => e.ID == item.SAFE_CHECK_DETAIL_ID);
                        }
                        // Only rows whose check result is 问题 are checked for a changed question.
                        if (item.Nav_SafeCheckDetail != null && item.Nav_SafeCheckDetail.CHECKRESULT == (int)CHECKRESULTEnum.问题)
                        {
                            if (item.Nav_CheckMain == null && item.CHECK_MAIN_ID != null)
                            {
                                item.Nav_CheckMain = this.GetEntity<T_BS_CHECK_MAIN>(e => e.ID == item.CHECK_MAIN_ID, "Nav_CheckQuestion");
                            }
                            // When the row's CHECK_QUESTION_ID differs from the question on its
                            // check main, another check main with the same project, category and
                            // content but the new question must exist. Otherwise the request is
                            // rejected, naming the row and the original demand.
                            if (item.Nav_CheckMain != null && item.Nav_CheckMain.Nav_CheckQuestion != null && item.CHECK_QUESTION_ID != item.Nav_CheckMain.Nav_CheckQuestion.ID)
                            {

                                T_BS_CHECK_MAIN bS_CHECK_MAIN = this.GetEntity<T_BS_CHECK_MAIN>(e => e.CHECK_QUESTION_ID == item.CHECK_QUESTION_ID
                                && e.CHECK_PROJECT_ID == item.Nav_CheckMain.CHECK_PROJECT_ID
                                && e.CHECK_PROJECT_CATEGORY_ID == item.Nav_CheckMain.CHECK_PROJECT_CATEGORY_ID
                                && e.CHECK_PROJECT_CATEGORY_ID == item.Nav_CheckMain.CHECK_PROJECT_CATEGORY_ID
                                && e.CHECKCONTENT == item.Nav_CheckMain.CHECKCONTENT);
                                if (bS_CHECK_MAIN == null)
                                {
                                    throw new Exception("行号：【" + rowCount + "】的整改建议与措施【" + item.Nav_CheckMain.Nav_CheckQuestion.DEMAND + "】不能修改，操作失败！");
                                }
                            }
                        }

                    }
                }

                // The submitter is always the current session user, whatever the client sent.
                entity.USER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                if (entity.DEPARTMENT_ID == null)
                {
                    // When no department was sent, it defaults to the submitting user's
                    // department.
                    entity.DEPARTMENT_ID = this.GetEntity<T_FM_USER>((Guid)entity.USER_ID).DEPARTMENT_ID;
                }
                if (entity.TaskID != Guid.Empty && entity.STARTTIME == null)
                {
                    // When a task is given and STARTTIME is empty, STARTTIME is taken from the
                    // notification task's creation time.
                    entity.STARTTIME = this.GetEntity<T_FM_NOTIFICATION_TASK>(entity.TaskID).CREATE_TIME;
                }

                //处理图片
                if (listContentFile.Count > 0)
                {
                    foreach (T_BS_RISK_SUBMIT_CONTENT_FILE item in listContentFile)
                    {
                        // The image navigation is cleared and each content file is tied to the
                        // submission ID before the batch save.
                        item.Nav_ImgFile = null;
                        item.RISK_SUBMIT_ID = entity.ID;
                    }
                }




                //手动上报
                if (entity.SUBMIT_STATUS == (int)BS_RISK_SubmitStatus.完善)
                {
                    // A 完善 submission creates no notices and goes through no approval; all updates
                    // and batch saves run in one UnifiedCommit.
                    this.UnifiedCommit(()=>
                    {
                        if (entity != null) this.UpdateEntityNoCommit(entity);//上报主表
                        if (modelCheck != null) this.UpdateEntityNoCommit(modelCheck);
                        if (files != null && files.Any()) this.BantchSaveEntityNoCommit(files);//上报文件附件
                        if (listContentFile != null && listContentFile.Any()) this.BantchSaveEntityNoCommit(listContentFile);//上报明细文件
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any()) this.BantchSaveEntityNoCommit(listRiskSubminContentl);

                        if (listSubmitContentReason.Any()) this.BantchSaveEntityNoCommit(listSubmitContentReason);
                    });
                }
                //安全检查生成
                else
                {
                    List<string> listCode = new List<string>();
                    var yearIndex = entity.CODE.IndexOf(DateTime.Now.Year.ToString());
                    string codeDate = string.Empty;
                    string code = entity.CODE;
                    if (yearIndex >= 0)
                        codeDate = code.Substring(yearIndex);
                    codeDate = DateTime.Now.ToString("yyyyMMddHHmmss");
                    // There is one approval code per notice: the base is "YHSB" plus the time to
                    // the second, and each later notice adds its index. With three levels the
                    // codes are X, X1 and X2, in the same order as noticeIDList.
                    var codeApprove = "YHSB" + codeDate;
                    listCode.Add(codeApprove);
                    if (noticeLevleList.Count > 1)
                    {
                        for (int j = 1; j < noticeLevleList.Count; j++)
                        {
                            listCode.Add(codeApprove + j);
                        }

                    }

                    // InsertApproveRisk receives the codes, notice IDs, levels, user IDs and
                    // per-row departments, plus a delegate holding the writes. The delegate does
                    // the same saves as the 完善 branch and also saves the notices.
                    MFlowPermitService.InsertApproveRisk(
                        listCode,
                        "BS006",
                        noticeIDList,
                        "BS006_SHOWPRINT",
                        entity.TaskID,
                        true,
                        () =>
                        {
                            if (entity != null) this.UpdateEntityNoCommit(entity);//上报主表
                           
                            // Notices are saved only in this branch.
                            if (listSubmitNotice.Any()) this.BantchSaveEntityNoCommit(listSubmitNotice);
                            if (modelCheck != null) this.UpdateEntityNoCommit(modelCheck);
                            if (files != null && files.Any()) this.BantchSaveEntityNoCommit(files);//上报文件附件
                            if (listContentFile != null && listContentFile.Any()) this.BantchSaveEntityNoCommit(listContentFile);//上报明细文件
                            if (listRiskSubminContentl != null && listRiskSubminContentl.Any()) this.BantchSaveEntityNoCommit(listRiskSubminContentl);
                            if (listSubmitContentReason.Any()) this.BantchSaveEntityNoCommit(listSubmitContentReason);
                        },
                        noticeLevleList,
                        userIDList,
                        null,
                        "BS006_VIEW",
                        null,
                        listDepartmentID,
                        FMTASKTYPE.重大隐患上报_上报);
                }

                // Reached only when no check or lookup above threw.
                return true;
            });
        }

    }
}

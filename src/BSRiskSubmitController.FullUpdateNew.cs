/*
 * Saves the content of a risk submission, either as a partial save when the status is 完善 or as a
 * full report that starts an approval flow. It takes the parent submission from the body or loads
 * it by id, then copies the status and check classification onto it. For any other status, it
 * checks the required fields in a fixed order and throws on the first one that is missing. It then
 * fills in defaults, marks a linked safe check as handled and, for a full report, builds one
 * notice that has a new approval id. All saves run at the end inside a commit callback, so an
 * exception thrown earlier leaves nothing written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// BSRiskSubmit 控制器
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {

        /// <summary>
        /// 更新记录集合
        /// </summary>
        /// <param name="entityContent">待更新数据</param>
        /// <returns>影响行数</returns>
        [HttpPost]
        [Route("FullUpdateNew")]
        public JsonActionResult<bool> FullUpdateNew([FromBody] T_BS_RISK_SUBMIT_CONTENT entityContent)
        {
            // The whole body runs inside SafeExecute, and the lambda returns true only when it
            // reaches the end.
            return SafeExecute(() =>
            {
                // The body may carry the parent submission as a navigation object. If it does not,
                // RISK_SUBMIT_ID must have a value or the ! access fails before the lookup.
                var entity = entityContent.Nav_Submit;
                if (null == entity)
                {
                    // In this loaded-entity branch, CHECKOBJECT from the body overwrites any
                    // stored value whenever it is supplied.
                    entity = GetEntity<T_BS_RISK_SUBMIT>(entityContent.RISK_SUBMIT_ID!.Value);
                    entity.SUBMIT_STATUS = entityContent.SUBMIT_STATUS;
                    if (entityContent.CHECK_TYPE_ID.HasValue)
                        entity.CHECK_TYPE_ID = entityContent.CHECK_TYPE_ID;
                    if (entityContent.CHECK_TYPE_LEVEL_ID.HasValue)
                        entity.CHECK_TYPE_LEVEL_ID = entityContent.CHECK_TYPE_LEVEL_ID;
                    if (entityContent.CHECKOBJECT.HasValue)
                        entity.CHECKOBJECT = entityContent.CHECKOBJECT;
                }
                else
                {
                    entity.SUBMIT_STATUS = entityContent.SUBMIT_STATUS;
                    if (entityContent.CHECK_TYPE_ID.HasValue)
                        entity.CHECK_TYPE_ID = entityContent.CHECK_TYPE_ID;
                    if (entityContent.CHECK_TYPE_LEVEL_ID.HasValue)
                        entity.CHECK_TYPE_LEVEL_ID = entityContent.CHECK_TYPE_LEVEL_ID;
                    // In this branch, CHECKOBJECT is only filled in when the submission has none,
                    // so a value already on the navigation object wins over the body's value.
                    if (!entity.CHECKOBJECT.HasValue && entityContent.CHECKOBJECT.HasValue)
                        entity.CHECKOBJECT = entityContent.CHECKOBJECT;
                }


                // Attachments and reasons are kept in locals and detached from the content.
                // Updating the content then does not carry them along, and they are saved through
                // the separate batch calls below.
                var files = entityContent.Nav_Files;

                entityContent.Nav_Files = null;

                var listRiskQuestionReason = entityContent.Nav_ListRiskQuestionReason;
                entityContent.Nav_ListRiskQuestionReason = null;

                //手动上报验证
                if (entity.SUBMIT_STATUS != (int)MS.Domain.Enums.BS_RISK_SubmitStatus.完善)
                {
                    // Validation for a full report runs from here. It reads the classification
                    // from the submission and all other fields from the content.
                    if (!entity.CHECKOBJECT.HasValue)
                    {
                        throw new Exception("请选择检查范围！");
                    }

                    if (!entity.CHECK_TYPE_ID.HasValue)
                    {
                        throw new Exception("请选择检查类型！");
                    }

                    if (!entity.CHECK_TYPE_LEVEL_ID.HasValue)
                    {
                        throw new Exception("请选择检查层级！");
                    }
                    // Only a null attachment list is rejected here; the list is not checked for
                    // being empty.
                    if (null == files)
                    {
                        throw new Exception("请上传附件，手动上报必须上传附件！");
                    }
                    // Because && binds tighter than ||, a non-PC request always requires project
                    // and category. A PC request requires them only after February, so a PC
                    // request in January or February skips these two checks.
                    if ((HttpContext.Request.Headers.GetRequestType() != NORNEZA.Utility.RequestType.PC || HttpContext.Request.Headers.GetRequestType() == NORNEZA.Utility.RequestType.PC 
                        && DateTime.Now.Month>2))
                    {
                        if (!entityContent.CHECK_PROJECT_ID.HasValue)
                        {
                            throw new Exception("请选择的检查项目！");
                        }

                        if (!entityContent.CHECK_PROJECT_CATEGORY_ID.HasValue)
                        {
                            throw new Exception("请选择的检查项目分类！");
                        }
                    }
                    if (!entityContent.RISK_AREA_ID.HasValue)
                    {
                        throw new Exception("检查区域不能为空！");
                    }

                    if (string.IsNullOrEmpty(entityContent.ADDRESS))
                    {
                        throw new Exception("隐患地点不能为空！");
                    }
                    if (!entityContent.CHECK_CONTENTS_ID.HasValue)
                    {
                        throw new Exception("检查内容不能为空！");
                    }
                    if (!entityContent.CHECK_QUESTION_ID.HasValue)
                    {
                        throw new Exception("检查问题不能为空！");
                    }
                    if (string.IsNullOrEmpty(entityContent.DESCREPTION))
                    {
                        throw new Exception("检查问题不能为空！");
                    }

                    // A QUESTION_LEVEL of 0 counts as unset.
                    if (entityContent.QUESTION_LEVEL == 0)
                    {
                        throw new Exception("问题等级不能为空！");
                    }
                    if (string.IsNullOrEmpty(entityContent.DEMAND))
                    {
                        throw new Exception("整改建议与措施不能为空！");
                    }

                    if (!entityContent.LastDateUser.HasValue)
                    {
                        throw new Exception("整改期限不能为空！");
                    }
                    if (!entityContent.LastDateSystem.HasValue)
                    {
                        throw new Exception("系统整改期限不能为空！");
                    }

                    // This comparison uses the raw user deadline, before it is moved to the end of
                    // its day.
                    if (entityContent.LastDateUser.Value > entityContent.LastDateSystem.Value)
                    {
                        throw new Exception("整改期限不能大于系统整改期限！");
                    }

                    // The deadline becomes the last second of its day. A value of 10:30 becomes
                    // 23:59:59 on that same date.
                    entityContent.LastDateUser = entityContent.LastDateUser.Value.Date.AddDays(1).AddSeconds(-1);//到23时59 59秒

                    if (listRiskQuestionReason == null || !listRiskQuestionReason.Any())
                    {
                        throw new Exception("隐患原因不能为空！");
                    }

                    if (!entityContent.DEAL_DEPARTMENT_ID.HasValue)
                    {
                        throw new Exception("整改实施单位不能为空！");
                    }

                    if (!entityContent.DEAL_USER_ID.HasValue)
                    {
                        throw new Exception("整改责任人不能为空！");
                    }

                    // The responsible user and department are copied into USER_ID and
                    // DEPARTMENT_ID. The task department list below reads DEPARTMENT_ID.
                    entityContent.USER_ID = entityContent.DEAL_USER_ID;

                    entityContent.DEPARTMENT_ID = entityContent.DEAL_DEPARTMENT_ID;

                    if (!entityContent.CHECK_USER_ID.HasValue)
                    {
                        throw new Exception("验收人不能为空！");
                    }

                    // The responsible person and the acceptance checker must be different users.
                    if (entityContent.DEAL_USER_ID == entityContent.CHECK_USER_ID)
                    {
                        throw new Exception("整改责任人和验收人不能同一个人！");
                    }
                }
                // Check time and code are set only when empty, so repeated saves keep the first
                // values.
                if (!entity.CHECKTIME.HasValue)
                    entity.CHECKTIME = DateTime.Now;
                if (string.IsNullOrEmpty(entity.CODE))
                {
                    // The code is "YHSB" plus a 12-digit timestamp down to the minute, which makes
                    // 16 characters. The code builder further down searches this text for the
                    // year.
                    entity.CODE = "YHSB" + DateTime.Now.ToString("yyyyMMddHHmm");
                }

                //修改检查结果
                T_BS_SAFE_CHECK? modelCheck = null;
                if (entity.CHECK_ID.HasValue)
                {
                    // The safe check is loaded with its details and set to 已处理. It is saved in
                    // both save paths.
                    modelCheck = GetEntity<T_BS_SAFE_CHECK>(entity.CHECK_ID.Value, "Nav_ListSafeCheckDetail");
                    if (null != modelCheck)
                    {
                        //检查结果有隐患
                        modelCheck.RISKSTATE = (int)MS.Domain.Enums.RiskStateENUM.已处理;
                    }
                }

                var guidsApprove = new List<Guid>();

                var guidsNotice = new List<Guid>();
                var notices = new List<string>();
                var listTaskDepartmentID = new List<Guid>();
                // Guid.Empty is used when no department is set. This can happen on the 完善 path,
                // which skips the copy above.
                listTaskDepartmentID.Add(entityContent.DEPARTMENT_ID.HasValue?entityContent.DEPARTMENT_ID.Value:Guid.Empty);

                List<T_BS_RISK_SUBMIT_NOTICE> listSubmitNotice = new List<T_BS_RISK_SUBMIT_NOTICE>();

                if (entity.SUBMIT_STATUS != (int)MS.Domain.Enums.BS_RISK_SubmitStatus.完善 && string.IsNullOrEmpty(entityContent.NAME) && entityContent.QUESTION_LEVEL > 0)
                {
                    try
                    {
                        // The default name is the level's description plus a fixed suffix. If the
                        // enum description lookup throws, the name stays empty.
                        entityContent.NAME = ((MS.Domain.Enums.BSQuestionLevelEnum)entityContent.QUESTION_LEVEL).GetDescription() + "级隐患";
                    }
                    catch
                    {
                    }
                }

                if (entity.SUBMIT_STATUS != (int)MS.Domain.Enums.BS_RISK_SubmitStatus.完善)
                {
                    var model = listSubmitNotice.FirstOrDefault(e => e.QUESTION_LEVEL == entityContent.QUESTION_LEVEL);
                    // A new notice is created for the submission's question level. Its ids are
                    // recorded in guidsNotice, notices and guidsApprove for the flow call.
                    if (model == null)
                    {
                        //新增隐患通知单
                        model = new T_BS_RISK_SUBMIT_NOTICE();
                        model.ID = Guid.NewGuid();
                        // The notice code is the content code plus "_" and a one-based count, so
                        // the first notice gets the suffix "_1".
                        model.CODE = entityContent.CODE + "_" + (notices.Count() + 1);
                        model.NAME = ((MS.Domain.Enums.BSQuestionLevelEnum)entityContent.QUESTION_LEVEL).GetDescription();
                        // If the content name already contains the level description, for example
                        // after the default above, it is used as is. Otherwise the description is
                        // appended to the name.
                        if (entityContent.NAME.Contains(model.NAME))
                        {
                            model.NAME = entityContent.NAME;
                        }
                        else
                        {
                            model.NAME = entityContent.NAME + model.NAME;
                        }
                        model.RISK_SUBMIT_ID = entityContent.RISK_SUBMIT_ID!.Value;
                        model.QUESTION_LEVEL = entityContent.QUESTION_LEVEL;
                        model.NOTICETIME = DateTime.Now;
                        model.RiskContentState = (int)MS.Domain.Enums.RiskContentState.已开启;
                        model.APPROVE_ID = Guid.NewGuid();
                        model.ORG_ID = entityContent.ORG_ID;
                        listSubmitNotice.Add(model);
                        // The content is linked to the new notice and its approval id, so both are
                        // saved with the content update.
                        entityContent.APPROVE_ID = model.APPROVE_ID;
                        entityContent.RISK_SUBMIT_NOTICE_ID = model.ID;
                        guidsNotice.Add(model.ID);
                        notices.Add(model.QUESTION_LEVEL.ToString());

                        guidsApprove.Add(model.APPROVE_ID!.Value);
                    }
                    else
                    {
                        entityContent.APPROVE_ID = model.APPROVE_ID;
                        entityContent.RISK_SUBMIT_NOTICE_ID = model.ID;
                    }
                }

                if (listRiskQuestionReason != null && listRiskQuestionReason.Any())
                {
                    foreach (var item in listRiskQuestionReason)
                    {
                        // Each reason takes the submission's ORG_ID. Its navigation is cleared so
                        // that only the reason row itself is saved.
                        item.ORG_ID = entity.ORG_ID;
                        item.Nav_RiskReason = null!;
                    }
                }

                if (files != null && files.Count > 0)
                {
                    foreach (var item in files)
                    {
                        // Each attachment is tied to the submission by id, and its image
                        // navigation is cleared before the batch save.
                        item.Nav_ImgFile = null!;
                        item.RISK_SUBMIT_ID = entity.ID!;
                    }
                }

                // The linked safe check detail is loaded only when the body gives an id but no
                // object.
                if (entityContent.Nav_SafeCheckDetail == null && entityContent.SAFE_CHECK_DETAIL_ID.HasValue)
                {
                    entityContent.Nav_SafeCheckDetail = GetEntity<T_BS_SAFE_CHECK_DETAIL>(e => e.ID == entityContent.SAFE_CHECK_DETAIL_ID);
                }

                // Only a detail whose result is 问题 is checked for a changed question.
                if (entityContent.Nav_SafeCheckDetail != null && entityContent.Nav_SafeCheckDetail.CHECKRESULT == (int)MS.Domain.Enums.CHECKRESULTEnum.问题)
                {
                    if (entityContent.Nav_CheckMain == null && entityContent.CHECK_MAIN_ID.HasValue)
                    {
                        entityContent.Nav_CheckMain = GetEntity<T_BS_CHECK_MAIN>(e => e.ID == entityContent.CHECK_MAIN_ID, "Nav_CheckQuestion");
                    }
                    //检查项目等
                    if (entityContent.Nav_CheckMain != null && entityContent.Nav_CheckMain.Nav_CheckQuestion != null)
                    {
                        // The question may change only to one that some check main row pairs with
                        // the same project, category and check content. Otherwise the call throws
                        // and quotes the original recommended measures.
                        if (entityContent.CHECK_QUESTION_ID != entityContent.Nav_CheckMain.Nav_CheckQuestion.ID)
                        {
                            var checkMain = GetEntity<T_BS_CHECK_MAIN>(e => e.CHECK_QUESTION_ID == entityContent.CHECK_QUESTION_ID && e.CHECK_PROJECT_ID == entityContent.Nav_CheckMain.CHECK_PROJECT_ID
                            && e.CHECK_PROJECT_CATEGORY_ID == entityContent.Nav_CheckMain.CHECK_PROJECT_CATEGORY_ID && e.CHECK_PROJECT_CATEGORY_ID == entityContent.Nav_CheckMain.CHECK_PROJECT_CATEGORY_ID && e.CHECKCONTENT == entityContent.Nav_CheckMain.CHECKCONTENT);

                            if (checkMain == null)
                            {
                                throw new Exception("整改建议与措施【" + entityContent.Nav_CheckMain.Nav_CheckQuestion.DEMAND + "】不能修改，操作失败！");
                            }
                        }
                    }
                }

                // The user defaults to the current session user. This must run before the
                // department default, which reads USER_ID to look up that user's department.
                if (!entity.USER_ID.HasValue)
                {
                    entity.USER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                }

                if (!entity.DEPARTMENT_ID.HasValue)
                {
                    entity.DEPARTMENT_ID = GetEntity<BaseData.Domain.Entities.FM.T_FM_USER>(entity.USER_ID!.Value).DEPARTMENT_ID;
                }
                //代办开始时间
                if (entityContent.TaskID != Guid.Empty && !entity.STARTTIME.HasValue)
                {
                    var task = GetEntity<BaseData.Domain.Entities.T_FM_NOTIFICATION_TASK>(entityContent.TaskID);
                    //开始时间就是任务创建的时间
                    entity.STARTTIME = task.CREATE_TIME;
                }

                // Creator and create time are overwritten on every call, not only the first time.
                entity.CREATER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                entity.CREATE_TIME = DateTime.Now;

                //保存
                if (entity.SUBMIT_STATUS == (int)MS.Domain.Enums.BS_RISK_SubmitStatus.完善)
                {
                    // The 完善 path writes content, submission, safe check, attachments and reasons
                    // in one unified commit. It creates no notice and starts no flow.
                    UnifiedCommit(() =>
                    {
                        if (entityContent != null)
                            UpdateEntityNoCommit(entityContent);
                        if (entity != null)
                            UpdateEntityNoCommit(entity);
                        if (modelCheck != null)
                            UpdateEntityNoCommit(modelCheck);

                        if (files != null && files.Any())
                            BantchSaveEntityNoCommit(files);

                        if (listRiskQuestionReason != null && listRiskQuestionReason.Any())
                            BantchSaveEntityNoCommit(listRiskQuestionReason);
                    });
                }
                else
                {
                    // For a full report, the submission's department follows the content's
                    // department when the two differ.
                    if (entityContent.DEPARTMENT_ID != null && entity.DEPARTMENT_ID != entityContent.DEPARTMENT_ID)
                    {
                        entity.DEPARTMENT_ID = entityContent.DEPARTMENT_ID;
                    }

                    var codes = new List<string>();

                    // The flow code reuses the submission code's timestamp, found by searching for
                    // the current year and then the previous year.
                    int index = entity.CODE.IndexOf(DateTime.Now.Year.ToString());
                    if (index == -1)
                    {
                        index = entity.CODE.IndexOf((DateTime.Now.Year - 1).ToString());
                    }
                    string date = string.Empty;

                    // A year found at index 0 or not found at all falls back to a fresh 14-digit
                    // timestamp. That gives "YHSB" plus 14 digits, 18 characters in total.
                    if (index > 0)
                    {
                        date = entity.CODE.Substring(index);
                    }
                    else
                    {
                        date = DateTime.Now.ToString("yyyyMMddHHmmss");
                    }

                    string code = "YHSB" + date;

                    if (code.Length > 20)
                    {
                        code = code.Substring(0, 20);
                    }

                    codes.Add(code);



                    if (notices.Count > 1)
                    {
                        // For each notice after the first, the code gets a numeric suffix.
                        for (int i = 1; i < notices.Count; i++)
                        {
                            codes.Add(code + i);
                        }
                    }
                    var userId = entityContent.DEAL_USER_ID;
                    var types = new List<int> { entityContent.QUESTION_LEVEL };
                    // The question level is mapped to the list of content ids it covers. Here that
                    // is the single current content.
                    var infos = new Dictionary<int, List<Guid>> { { entityContent.QUESTION_LEVEL, new List<Guid> { entityContent.ID } } };
                    //发送流程
                    MFlowPermitService.InsertApproveRisk(codes, "BS006", guidsNotice, "BS006_SHOWPRINT", entityContent.TaskID, true, () =>
                    {
                        if (entityContent != null)
                            UpdateEntityNoCommit(entityContent);
                        if (entity != null)
                            UpdateEntityNoCommit(entity);
                        if (listSubmitNotice.Any())
                            BantchSaveEntityNoCommit(listSubmitNotice);

                        if (modelCheck != null)
                            UpdateEntityNoCommit(modelCheck);

                        if (files != null && files.Any())
                            BantchSaveEntityNoCommit(files);

                        if (listRiskQuestionReason != null && listRiskQuestionReason.Any())
                            BantchSaveEntityNoCommit(listRiskQuestionReason);
                       
                    }, notices, guidsApprove, userId, "BS073_SHOWPRINT", null, listTaskDepartmentID, BaseData.Domain.Enums.FMTASKTYPE.YHSB,null,null,110,entity.ID,types, infos);
                }

                return true;
            });
        }
    }
}

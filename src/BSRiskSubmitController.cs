/*
 * Returns one risk submission record for a posted ID, which may refer to several kinds of record.
 * The lookup tries the ID first as a submission ID, then as a safety-check ID linked to a
 * submission. It then tries it as a notice ID that points to a submission, in which case the
 * lookup restarts. If none of these match, it builds an unsaved submission from the safety check
 * itself. For submissions that already exist, it loads their content rows and passes them to the
 * reason filler. When submitted rows have no system deadline yet, it first fills in their handler
 * and computes that deadline.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;
using NORNEZA.MS.Domain.Entities.BS;
using Microsoft.AspNetCore.Http;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险申报控制器
    /// </summary>
    [Route("api/BS/BSRiskSubmit")]
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        private IFMFlowPermitService MFlowPermitService { get; set; }
        private IPFApproveCallBackService ApproveCallBackService { get; set; }
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        private IPFCodeRuleService CodeRuleService { get; set; }
        private IPFSysLogService SysLogService { get; set; }
        private IFMDepartmentService DepartmentService { get; set; }
        private IBSOperateLogService OperateLogService { get; set; }

        /// <summary>
        /// Each injected service is kept in the matching private property.
        /// </summary>
        public BSRiskSubmitController(IFMNotificationTaskService notificationTaskService,
            IFMFlowPermitService mFlowPermitService, IPFCodeRuleService codeRuleService, IPFSysLogService sysLogService,
            IPFApproveCallBackService approveCallBackService, IFMDepartmentService departmentService, IBSOperateLogService operateLogService)
        {
            NotificationTaskService = notificationTaskService;
            MFlowPermitService = mFlowPermitService;
            CodeRuleService = codeRuleService;
            SysLogService = sysLogService;
            ApproveCallBackService = approveCallBackService;
            DepartmentService = departmentService;
            OperateLogService = operateLogService;
        }

        #region 重写风险申报相关方法

        /// <summary>
        /// 获取风险申报
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_RISK_SUBMIT> Get([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                T_BS_RISK_SUBMIT modelSub;
                // Only the first filter rule is read, and its value must be a Guid string. An
                // empty rule list makes the index throw, and a malformed value makes the Guid
                // constructor throw.
                var listRule = filter.FilterGroup.Rules.ToList();
                Guid guid = new Guid(listRule[0].Value.ToString());
                T_BS_RISK_SUBMIT_NOTICE notice;
            // Restart point for the lookup, used after a notice redirects guid to its submission's
            // ID.
            kaishi:
                modelSub = GetEntity<T_BS_RISK_SUBMIT>((e => e.ID == guid), new[] { "Nav_CheckType", "Nav_CheckTypeLevel.Nav_Enums", "Nav_Files.Nav_ImgFile.Nav_File", "Nav_User" });
                if (modelSub == null)
                {
                    // Second attempt: guid is the safety check the submission was raised from.
                    // This attempt also loads the check and the department.
                    modelSub = GetEntity<T_BS_RISK_SUBMIT>((e => e.CHECK_ID == guid), new[] { "Nav_Check", "Nav_CheckType", "Nav_CheckTypeLevel.Nav_Enums", "Nav_Files.Nav_ImgFile.Nav_File", "Nav_Department", "Nav_User" });
                    if (modelSub == null)
                    {
                        // Third attempt: guid is a notice. A notice with a submission ID replaces
                        // guid and repeats the whole lookup, while a notice without one falls
                        // through.
                        notice = GetEntity<T_BS_RISK_SUBMIT_NOTICE>(guid);
                        if (notice != null && notice.RISK_SUBMIT_ID != null)
                        {
                            guid = notice.RISK_SUBMIT_ID.Value;
                            goto kaishi;
                        }
                        // Last resort: guid is read as a safety check ID, and a new submission is
                        // built from that check in memory only.
                        var modelCheck = GetEntity<T_BS_SAFE_CHECK>(guid, new[] { "Nav_User", "Nav_CheckType", "Nav_CheckTypeLevel.Nav_Enums", "Nav_ListSafeCheckDetail" });
                        modelSub = new T_BS_RISK_SUBMIT();

                        // A fresh ID is assigned here so that the copied file rows below can point
                        // at this submission.
                        modelSub.ID = Guid.NewGuid();
                        modelSub.CODE = modelCheck.CODE;
                        if (modelCheck.CHECKOBJECT != null)
                        {
                            // Any exception from converting the check object to the enum is
                            // swallowed, so CHECKOBJECT keeps its default value.
                            try
                            {
                                modelSub.CHECKOBJECT = (BSMineTypeEnum)modelCheck.CHECKOBJECT;
                            }
                            catch
                            {
                            }
                        }
                        // The name joins the level enum's name and the check type's name, so level
                        // "X" and type "Y" give "XY".
                        modelSub.NAME = modelCheck.Nav_CheckTypeLevel.Nav_Enums.NAME + modelCheck.Nav_CheckType.NAME;

                        modelSub.Nav_Check = modelCheck;
                        modelSub.Nav_CheckType = modelCheck.Nav_CheckType;
                        modelSub.Nav_CheckTypeLevel = modelCheck.Nav_CheckTypeLevel;

                        // The check's planning user becomes both creator and user, so
                        // USERID_DOPLAN must have a value here.
                        modelSub.CREATER_ID = modelCheck.USERID_DOPLAN.Value;
                        modelSub.CHECK_ID = modelCheck.ID;

                        modelSub.CHECKTIME = modelCheck.CHECKTIME;
                        // The new record starts as unsubmitted, marked as a hazard-rectification
                        // submission, and not order-ended.
                        modelSub.SUBMIT_STATUS = (int)BS_RISK_SubmitStatus.UnSubmit;
                        modelSub.USER_ID = modelSub.CREATER_ID;
                        modelSub.DEPARTMENT_ID = modelCheck.Nav_User.DEPARTMENT_ID;
                        modelSub.SUBMIT_TYPE = (int)SUBMIT_TYPE.隐患整改;
                        modelSub.ISORDEREND = false;

                        modelSub.CHECK_TYPE_ID = modelCheck.CHECK_TYPE_ID;
                        modelSub.CHECK_TYPE_LEVEL_ID = modelCheck.CHECK_TYPE_LEVEL_ID;

                        modelSub.ORG_ID = modelCheck.ORG_ID;
                        // Each file on the safety check is copied into a new submission file with
                        // its own ID and the same image file. Nav_Files is set only when at least
                        // one file exists.
                        var listmodelFile = GetEntities<T_BS_SAFE_CHECK_FILE>(e => e.SAFE_CHECK_ID == guid, null, new[] { "Nav_ImgFile.Nav_File" });
                        if (listmodelFile != null && listmodelFile.Any())
                        {
                            var listRiskfile = new List<T_BS_RISK_SUBMIT_FILE>();
                            foreach (var item in listmodelFile)
                            {
                                listRiskfile.Add(new T_BS_RISK_SUBMIT_FILE()
                                {
                                    ID = Guid.NewGuid(),
                                    ORG_ID = modelSub.ORG_ID,
                                    RISK_SUBMIT_ID = modelSub.ID,
                                    IMG_FILE_ID = item.IMG_FILE_ID,
                                    Nav_ImgFile = item.Nav_ImgFile
                                });
                            }
                            modelSub.Nav_Files = listRiskfile;
                        }
                    }
                    else
                    {
                        // The submission was found through its check, so content rows are loaded
                        // together with their question-reason links.
                        var listmodelContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == modelSub.ID, null, new[] { "Nav_Question", "Nav_ListRiskQuestionReason.Nav_RiskReason", "Nav_User", "Nav_UserDeal", "Nav_UserCheck", "Nav_DepartmentDeal", "Nav_Department", "Nav_RiskArea" });
                        if (listmodelContent != null && listmodelContent.Any())
                        {
                            modelSub.Nav_ListRiskSubmitContent = listmodelContent.ToList();
                        }
                        // 原因赋值
                        GetListContentRiskQuestionReason(modelSub.Nav_ListRiskSubmitContent);
                    }
                }
                else
                {
                    // The submission was found by its own ID, so content rows are loaded with
                    // check detail and check-project navigation instead of reason links.
                    var listmodelContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == modelSub.ID, null, new[] { "Nav_SafeCheckDetail", "Nav_CheckMain", "Nav_CheckMain.Nav_CheckProject", "Nav_Question", "Nav_User", "Nav_UserDeal", "Nav_UserCheck", "Nav_DepartmentDeal", "Nav_Department", "Nav_RiskArea" });
                    if (listmodelContent != null && listmodelContent.Any())
                    {
                        modelSub.Nav_ListRiskSubmitContent = listmodelContent.ToList();
                        // Only the first row's state and deadline are checked, and that result
                        // decides for every row.
                        if (modelSub.Nav_ListRiskSubmitContent[0].RiskContentState == (int)RiskContentState.SUBMITED)
                        {
                            // 保存时间问题
                            if (modelSub.Nav_ListRiskSubmitContent[0].LastDateSystem == null)
                            {
                                // 接收
                                for (int i = 0; i < modelSub.Nav_ListRiskSubmitContent.Count; i++)
                                {
                                    // A row that has a reporting user but no actual handler gets
                                    // the reporter and the reporter's department as its handler.
                                    // DEPARTMENT_ID must therefore be set whenever USER_ID is.
                                    if (modelSub.Nav_ListRiskSubmitContent[i].USER_ID != null && modelSub.Nav_ListRiskSubmitContent[i].ACTUAL_DEAL_USER_ID == null)
                                    {
                                        modelSub.Nav_ListRiskSubmitContent[i].Nav_UserDeal = modelSub.Nav_ListRiskSubmitContent[i].Nav_User;
                                        modelSub.Nav_ListRiskSubmitContent[i].DEAL_USER_ID = modelSub.Nav_ListRiskSubmitContent[i].USER_ID.Value;
                                        modelSub.Nav_ListRiskSubmitContent[i].DEAL_DEPARTMENT_ID = modelSub.Nav_ListRiskSubmitContent[i].DEPARTMENT_ID.Value;
                                        modelSub.Nav_ListRiskSubmitContent[i].Nav_DepartmentDeal = modelSub.Nav_ListRiskSubmitContent[i].Nav_Department;
                                    }
                                    // The deadline is the end of today at 23:59:59 plus the delay
                                    // days for the question level. A delay of 3 gives 23:59:59
                                    // three days after today. These values change only the
                                    // returned objects.
                                    var dealyDay = GetDealyDays(modelSub.Nav_ListRiskSubmitContent[i].QUESTION_LEVEL);
                                    modelSub.Nav_ListRiskSubmitContent[i].LastDateSystem = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 23:59:59")).AddDays(dealyDay);
                                }
                            }
                        }
                    }
                    // 原因赋值
                    GetListContentRiskQuestionReason(modelSub.Nav_ListRiskSubmitContent);
                }

                // The result is either a loaded record or the unsaved one built from the safety
                // check.
                return modelSub;
            });
        }
        #endregion
    }
}

/*
 * Serves the safety risk notice API through two controllers: one returns a whole notice with its
 * content rows, and the other reads, pages and updates the per-person notices. Read actions scan
 * the KeywordFilter rules for an ID and options. They load the entity and its content rows with
 * named navigation paths, and fill display text for question levels when the request type read
 * from the headers is 2. OrderPaged narrows results by department when DepartmentService reports
 * that the caller may not see everything. FullUpdate validates the rectification rows and moves
 * every content row to awaiting verification. It then builds one confirmation task and log set per
 * distinct checker and saves everything in a single UnifiedCommit block.
 */
using NORNEZA.BaseData.Domain.IServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全隐患通知
    /// </summary>
    [Route("api/BS/BSRiskSubmitNotice")]
    public class BSRiskSubmitNoticeController : AuthorizeApiController<T_BS_RISK_SUBMIT_NOTICE>
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="notificationTaskService"></param>
        /// <param name="mFlowPermitService"></param>
        /// <param name="codeRuleService"></param>
        /// <param name="approveCallBackService"></param>
        /// <param name="departmentService"></param>
        public BSRiskSubmitNoticeController(IFMNotificationTaskService notificationTaskService, IFMFlowPermitService mFlowPermitService, IPFCodeRuleService codeRuleService, IPFApproveCallBackService approveCallBackService, IFMDepartmentService departmentService)
        {
            this.NotificationTaskService = notificationTaskService;
            this.MFlowPermitService = mFlowPermitService;
            this.CodeRuleService = codeRuleService;
            this.ApproveCallBackService = approveCallBackService;
            this.DepartmentService = departmentService;
        }
        /// <summary>
        /// 流程状态查看
        /// </summary>
        private IFMFlowPermitService MFlowPermitService { get; set; }
        /// <summary>
        /// 任务提醒
        /// </summary>
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        /// <summary>
        /// 单号生成服务
        /// </summary>
        private IPFCodeRuleService CodeRuleService { get; set; }
        /// <summary>
        /// 审批回调
        /// </summary>
        private IPFApproveCallBackService ApproveCallBackService { get; set; }
        /// <summary>
        /// 部门
        /// </summary>
        private IFMDepartmentService DepartmentService { get; set; }


        #region 常规操作
        #region 流程状态查看
        /// <summary>
        /// 根据Id获取检查通知单信息以及检查内容
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("GetNotice")]
        public JsonActionResult<T_BS_RISK_SUBMIT_NOTICE> GetNotice([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // ID stays Guid.Empty when no rule is named ID. When several are, the last one
                // wins, and a value that is not a GUID makes the Guid constructor throw.
                Guid ID = Guid.Empty;
                if (filter.FilterGroup.Rules.Count > 0)
                {
                    var filterGroupRules = filter.FilterGroup.Rules.ToList();
                    foreach (var rule in filterGroupRules)
                    {
                        if (rule.Field == "ID")
                        {
                            ID = new Guid(rule.Value.ToString());
                        }
                    }
                }
                // The include paths load the submission's check type, its level with enums, the
                // submission images, and the approval chain down to each approver's signature
                // image, so one response carries all of them.
                T_BS_RISK_SUBMIT_NOTICE _enity = GetEntity<T_BS_RISK_SUBMIT_NOTICE>(e => e.ID == ID
                   , "Nav_Submit.Nav_CheckType", "Nav_Submit.Nav_CheckTypeLevel.Nav_Enums"
                   , "Nav_Submit.Nav_Files.Nav_ImgFile.Nav_File"
                   , "Nav_Approve.Nav_ApproveDetails.Nav_ApproveUser.Nav_UserSignFiles.Nav_ImgFile.Nav_File");


                // Content rows are fetched in a separate query by notice ID, with their own
                // navigations, and then attached to the notice.
                IEnumerable<T_BS_RISK_SUBMIT_CONTENT> listContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(
               e => e.RISK_SUBMIT_NOTICE_ID == ID
              , null
              , "Nav_SafeCheckDetail"
              , "Nav_Question"
              , "Nav_ListRiskQuestionReason.Nav_RiskReason"
              , "Nav_Files.Nav_ImgFile.Nav_File"
              , "Nav_DepartmentDeal"
              , "Nav_UserDeal"
              , "Nav_UserCheck"
              , "Nav_User"
              , "Nav_Department"
              );
                if (listContent != null && listContent.Any())
                {
                    _enity.Nav_ListRiskSubmitContent = listContent.ToList();
                    if (_enity.Nav_ListRiskSubmitContent != null && _enity.Nav_ListRiskSubmitContent.Count > 0)
                    {
                        // Level text is filled only when the request type read from the headers is
                        // 2; other callers get the raw QUESTION_LEVEL only.
                        if (DataHelper.GetRequestType(Request.Headers) == 2)
                        {
                            _enity.Nav_ListRiskSubmitContent.ForEach(e =>
                            {
                                try
                                {
                                    // Only positive levels are converted. An exception from the
                                    // enum cast or GetDescription is swallowed, so that row keeps
                                    // an unset QUESTION_LEVEL_SHOW while the other rows still get
                                    // theirs.
                                    if (e.QUESTION_LEVEL > 0)
                                        e.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)e.QUESTION_LEVEL).GetDescription();
                                }
                                catch (Exception)
                                { }
                            });
                        }
                    }
                }
                else
                {
                    // With no matching rows the list is set to empty, so the response carries an
                    // empty list rather than whatever was loaded.
                    _enity.Nav_ListRiskSubmitContent = new List<T_BS_RISK_SUBMIT_CONTENT>();
                }
                return _enity;
            });
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// API安全隐患通知单部门
    /// </summary>
    [Route("api/BS/BSRiskSubmitNoticePerson")]
    public class BSRiskSubmitNoticePersonController : AuthorizeApiController<T_BS_RISK_SUBMIT_NOTICE_PERSON>
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="notificationTaskService"></param>
        /// <param name="mFlowPermitService"></param>
        /// <param name="codeRuleService"></param>
        /// <param name="approveCallBackService"></param>
        /// <param name="departmentService"></param>
        /// <param name="operateLogService"></param>
        public BSRiskSubmitNoticePersonController(IFMNotificationTaskService notificationTaskService, IFMFlowPermitService mFlowPermitService, IPFCodeRuleService codeRuleService, IPFApproveCallBackService approveCallBackService, IFMDepartmentService departmentService, IBSOperateLogService operateLogService)
        {
            this.NotificationTaskService = notificationTaskService;
            this.MFlowPermitService = mFlowPermitService;
            this.CodeRuleService = codeRuleService;
            this.ApproveCallBackService = approveCallBackService;
            this.DepartmentService = departmentService;
            this.OperateLogService = operateLogService;
        }
        /// <summary>
        /// 流程状态查看
        /// </summary>
        private IFMFlowPermitService MFlowPermitService { get; set; }
        /// <summary>
        /// 任务提醒
        /// </summary>
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        /// <summary>
        /// 单号生成服务
        /// </summary>
        private IPFCodeRuleService CodeRuleService { get; set; }
        /// <summary>
        /// 审批回调
        /// </summary>
        private IPFApproveCallBackService ApproveCallBackService { get; set; }
        /// <summary>
        /// 部门
        /// </summary>
        private IFMDepartmentService DepartmentService { get; set; }
        /// <summary>
        /// 日志
        /// </summary>
        private IBSOperateLogService OperateLogService { get; set; }

        #region 检查开始--------检查管理
        #region 详情查看
        /// <summary>
        /// 隐患整改-详情查看
        /// </summary>
        [HttpPost, Route("GetDetailCheck")]
        public JsonActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> Get([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // Three inputs come from the filter rules. ID works as in GetNotice. ISLOGIN
                // counts only when its value is exactly "1". RiskContentState is parsed with
                // int.Parse, so a non-integer value throws.
                Guid ID = Guid.Empty;
                //前后端使用状态
                int RiskContentState = 0;
                //布建队-首次登陆
                bool bjd = false;

                if (filter.FilterGroup.Rules.Count > 0)
                {
                    var filterGroupRules = filter.FilterGroup.Rules.ToList();
                    foreach (var rule in filterGroupRules)
                    {
                        if (rule.Field == "ID")
                        {
                            ID = new Guid(rule.Value.ToString());
                        }
                        else if (rule.Field == "ISLOGIN" && rule.Value.ToString() == "1")
                        {
                            bjd = true;
                        }
                        else if (rule.Field == "RiskContentState")
                        {
                            RiskContentState = int.Parse(rule.Value.ToString());
                        }
                    }
                }

                T_BS_RISK_SUBMIT_NOTICE_PERSON _enity = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.ID == ID, "Nav_Submit.Nav_Check", "Nav_User.Nav_Department");

                IEnumerable<T_BS_RISK_SUBMIT_CONTENT> listContent;
                Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> where = e => e.RISK_SUBMIT_NOTICE_PERSON_ID == ID;

                // YHQR takes precedence over the login flag: it keeps only rows in that state
                // whose actual deal user is the caller. The login flag alone keeps rows where the
                // caller is deal user, actual deal user or checker. With neither, every row of the
                // notice is returned.
                if (RiskContentState == (int)MS.Domain.Enums.RiskContentState.YHQR)
                {
                    where = where.And(e => (e.RiskContentState == RiskContentState && e.ACTUAL_DEAL_USER_ID == AppContext.CurrentSession.UserID));
                }
                else if (bjd)
                {
                    where = where.And(e => e.DEAL_USER_ID == AppContext.CurrentSession.UserID || e.ACTUAL_DEAL_USER_ID == AppContext.CurrentSession.UserID || e.CHECK_USER_ID == AppContext.CurrentSession.UserID);
                }

                listContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(where
                      , null
                      , "Nav_Question"
                      , "Nav_ListRiskQuestionReason.Nav_RiskReason"
                      , "Nav_User"
                      , "Nav_Department"
                      , "Nav_DepartmentDeal"
                      , "Nav_UserDeal"
                      , "Nav_UserCheck"
                      , "Nav_UserActualDeal"
                      , "Nav_Files.Nav_ImgFile.Nav_File"
                      );
                _enity.Nav_ListRiskSubmitContent = listContent.ToList();

                // Conversion of level text runs only when rows were found and the request type is
                // 2. As in GetNotice, only positive row levels are tried and failures are ignored.
                if (_enity.Nav_ListRiskSubmitContent != null && _enity.Nav_ListRiskSubmitContent.Any() && DataHelper.GetRequestType(Request.Headers) == 2)
                {
                    foreach (var item in _enity.Nav_ListRiskSubmitContent)
                    {
                        if (item.QUESTION_LEVEL > 0)
                        {
                            try
                            {
                                item.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)item.QUESTION_LEVEL).GetDescription();
                            }
                            catch (Exception)
                            { }
                        }
                    }
                    // The notice's own level is converted without the positive check used for
                    // rows. Any exception is ignored and the field stays unset.
                    try
                    {
                        _enity.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)_enity.QUESTION_LEVEL).GetDescription();
                    }
                    catch (Exception)
                    { }
                }
                // Submission files replace Nav_Files only when the notice links a submission and
                // at least one file row exists; otherwise Nav_Files keeps what GetEntity loaded.
                if (_enity.RISK_SUBMIT_ID != null)
                {
                    var listFile = GetEntities<T_BS_RISK_SUBMIT_FILE>(e => e.RISK_SUBMIT_ID == _enity.RISK_SUBMIT_ID, null, "Nav_ImgFile.Nav_File");
                    if (listFile != null && listFile.Any())
                        _enity.Nav_Files = listFile;
                }
                return _enity;
            });
        }
        #endregion
        #region 通用方法-----内控使用
        /// <summary>
        /// 根据条件和分页条件获取分页数据
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost, Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData(result =>
            {
                //条件
                bool IsAllSearch = true;//是部门查看

                // departmentIds starts with the caller's department. DepartmentID.Value throws
                // when the session has no department, and the OrgId cast throws when the filter
                // has none.
                List<Guid> departmentIds = new List<Guid>();
                departmentIds.Add(AppContext.CurrentSession.DepartmentID.Value);
                // GetDepartmentIds receives departmentIds and IsAllSearch by ref, and the filter
                // below depends on what they hold afterward. IsAllSearch starts true, so unless
                // the call clears it, only the deletion flag is applied.
                this.DepartmentService.GetDepartmentIds((Guid)pageFilter.OrgId, new List<Guid> { AppContext.CurrentSession.DepartmentID.Value }, ref departmentIds, ref IsAllSearch);

                Expression<Func<T_BS_RISK_SUBMIT_NOTICE_PERSON, bool>> whereexp = e => e.IS_DELETED == false;

                // When restricted, Nav_Submit is added to the include list because the predicate
                // reads its DEPARTMENT_ID. Notices whose submission has no department are
                // excluded.
                if (!IsAllSearch)
                {
                    pageFilter.Include.Add("Nav_Submit");
                    whereexp = whereexp.And(e => (e.Nav_Submit.DEPARTMENT_ID != null && departmentIds.Contains((Guid)e.Nav_Submit.DEPARTMENT_ID)));
                }
                PagedActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> _enitys = GetOrderPageEntities(whereexp, pageFilter);

                // Only the data and total count are copied from the paged query into the result.
                result.Data = _enitys.Data;
                result.TotalCount = _enitys.TotalCount;
                if (result.TotalCount > 0)
                {
                    if (DataHelper.GetRequestType(Request.Headers) == 2)
                    {
                        // OPERATETYPE_SHOW is filled only for a non-empty result and request type
                        // 2.
                        result.Data.ForEach(e =>
                        {
                            e.OPERATETYPE_SHOW = e.OPERATETYPE.GetDescription();
                        });
                    }
                }
            });
        }
        #endregion
        #endregion
        /// <summary>
        /// 整改落实
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost, Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_RISK_SUBMIT_NOTICE_PERSON entity)
        {
            return SafeExecute(() =>
            {
                var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;
                // A null or empty row list is rejected before anything else is read or written.
                if (listRiskSubminContentl == null || !listRiskSubminContentl.Any())
                {
                    throw new Exception("上报明细不能为空！");
                }
                var task = (T_FM_NOTIFICATION_TASK)null;//推送过来的消息任务
                DateTime? TASK_ENDDT = null;
                // Row validation and the pushed-task lookup run only for rectification. Other
                // operate types go straight to the state changes with a null task and a null
                // TASK_ENDDT.
                if (entity.OPERATETYPE == OperateType.Rectification)
                {
                    List<int> checkUser = new List<int>();
                    List<int> checkUserEq = new List<int>();
                    // Row numbers are collected 1-based. Because of the continue, a row without an
                    // actual deal user goes only into checkUser. For example, rows 2 and 4 missing
                    // a user give "2,4" in the message.
                    for (int i = 0; i < listRiskSubminContentl.Count; i++)
                    {
                        if (listRiskSubminContentl[i].ACTUAL_DEAL_USER_ID == null)
                        {
                            checkUser.Add(i + 1);
                            continue;
                        }
                        if (listRiskSubminContentl[i].CHECK_USER_ID != null && listRiskSubminContentl[i].ACTUAL_DEAL_USER_ID.Value == listRiskSubminContentl[i].CHECK_USER_ID.Value)
                        {
                            checkUserEq.Add(i + 1);
                        }
                    }
                    // Every row missing a user is reported in one message before the equality
                    // check is reported. Both exceptions are thrown before any write.
                    if (checkUser.Count > 0)
                    {
                        throw new Exception($"请选择行【{string.Join(",", checkUser)}】的整改落实人！");
                    }
                    if (checkUserEq.Count > 0)
                    {
                        throw new Exception($"行【{string.Join(",", checkUserEq)}】的整改落实人与验收人不能相同！");
                    }
                    //获取提醒打印日志
                    task = NotificationTaskService.GetEntityTask(entity.TaskID, "BS074_SHOWPRINT", -1);
                    if (task != null)
                        TASK_ENDDT = task.TASK_ENDDT;
                }
                List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new List<T_FM_NOTIFICATION_TASK>();
                //接受者
                List<Guid> ListNoticeAll = new List<Guid>();
                List<string> ListNoticeAllNAME = new List<string>();
                //日志
                List<T_BS_OPERATE_LOG> listOperateLog = new List<T_BS_OPERATE_LOG>();
                //任务截止时间
                DateTime dtEnd = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.BS042_SHOWPRINT, (Guid)entity.ORG_ID, DateTime.Now);
                listRiskSubminContentl.ForEach((T_BS_RISK_SUBMIT_CONTENT item) =>
                {
                    // Every submitted row, whatever its checker, moves to AwaitingVerification and
                    // is flagged ISDEALUSERCHECK. CHECK_USER_ID is cast to Guid, so a row with no
                    // checker throws here.
                    item.RiskContentState = (int)MS.Domain.Enums.RiskContentState.AwaitingVerification;
                    item.ISDEALUSERCHECK = true;
                    // Rows are grouped by checker: only the first row with a given checker creates
                    // a task and log entries, using that row's deadline and ID. Rows with checkers
                    // A, B, A give two tasks, for A and B.
                    if (!ListNoticeAll.Contains((Guid)item.CHECK_USER_ID))
                    {
                        //添加接收用户ID
                        ListNoticeAll.Add((Guid)item.CHECK_USER_ID);
                        // The user name is kept in a parallel list, so Last() on both lists pairs
                        // the ID and name just added.
                        ListNoticeAllNAME.Add(GetEntity<T_FM_USER>((Guid)item.CHECK_USER_ID).NAME);
                        // The deadline is LastDateUser when it is earlier than dtEnd, else dtEnd.
                        // With dtEnd at 18:00, a LastDateUser of 12:00 ends the task at 12:00,
                        // while 20:00 or no value gives 18:00. The title is the notice name with
                        // its notice prefix text removed and a checker confirmation prefix added.
                        listNoticeDeal.AddRange(NotificationTaskService.InsertUserNoticeTaskModels("验收人确认：" + entity.NAME.Replace("隐患整改通知：", ""), entity.ID, entity.ORG_ID, new List<Guid> { ListNoticeAll.Last() }, new List<string> { ListNoticeAllNAME.Last() }, DateTime.Now, (item.LastDateUser.HasValue && item.LastDateUser.Value < dtEnd) ? item.LastDateUser.Value : dtEnd, 0,"BS042_SHOWPRINT" /*隐患落实验收页面*/));
                        //整改落实日志
                        listOperateLog.AddRange(OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.PendingCheck, (Guid)entity.RISK_SUBMIT_ID, AppContext.CurrentSession.UserID.Value, null, new List<Guid> { ListNoticeAll.Last() }, new List<string> { ListNoticeAllNAME.Last() }, entity.ORG_ID, item.ID, null, false, TASK_ENDDT));
                    }
                });
                // All writes happen in one UnifiedCommit block after every list is built, so a
                // validation exception thrown earlier leaves nothing written.
                UnifiedCommit(() =>
                {
                    UpdateEntityNoCommit(entity);//通知主表数据
                    if (listRiskSubminContentl != null && listRiskSubminContentl.Any()) BantchSaveEntity(listRiskSubminContentl);
                    if (listNoticeDeal != null && listNoticeDeal.Any()) BantchSaveEntity(listNoticeDeal);
                    if (listOperateLog != null && listOperateLog.Any()) BantchSaveEntity(listOperateLog);
                    // Only the three named columns of the pushed task are written, and only when
                    // the task was found.
                    if (task != null) UpdateEntityNoCommit(task, "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID");
                });
                return true;
            });
        }

        /// <summary>
        /// 根据Id获取单条数据
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("GetNoticePeson")]
        public JsonActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> GetNoticePeson([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // GetEntity receives a null expression and the filter, so the filter's own rules
                // select the row.
                var entity = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(null, filter);
                // Level text is set only when a notice is found, its level is positive and the
                // request type is 2. There is no try/catch here, so a conversion failure
                // propagates from the action.
                if (entity != null && entity.QUESTION_LEVEL > 0 && DataHelper.GetRequestType(HttpContext.Request.Headers) == 2)
                {
                    entity.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)entity.QUESTION_LEVEL).GetDescription();
                }
                return entity;
            });
        }
    }
}

/*
 * Handles delay applications for risk-rectification content items assigned to the logged-in user.
 * The flow runs in this order: list the content and notice persons that still qualify, build
 * candidate detail rows, then validate the details and either save a draft or submit an approval
 * through MFlowPermitService. Approval callbacks and rejection go through ApproveCallBackService,
 * and delete endpoints remove applications along with their approvals and tasks. Across these
 * endpoints, a content item's RiskContentState moves from EXAMINE or ReturnToRectify to Delay on
 * submit, and deletion puts it back to EXAMINE.
 */
using Microsoft.AspNetCore.Mvc;
using NORNEZA.BaseData.Domain.Entities.FM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;


namespace NORNEZA.BS.WebApi.Controllers.Api
{
	/// <summary>
	/// 风险检查延期申请
	/// </summary>	
	[Route("api/BS/BSRiskSubmitDelayApply")]
    public class BSRiskSubmitDelayApplyController : AuthorizeApiController<T_BS_RISK_SUBMIT_DELAY_APPLY>
	{
        #region 构造函数
        /// <summary>
        /// 服务接口
        /// </summary>
        IFMFlowPermitService MFlowPermitService { get; set; }
        /// <summary>
        /// Services are assigned only in the constructor. NotificationTaskService is used only by
        /// DealBack, CodeRuleService and MFlowPermitService only by the submit branch of
        /// FullUpdate, DepartmentService only by the OrderPaged query, and OperateLogService only
        /// by CheckDetail.
        /// </summary>
        IFMNotificationTaskService NotificationTaskService { get; set; }
        IPFCodeRuleService CodeRuleService { get; set; }
        IPFApproveCallBackService ApproveCallBackService { get; set; }
        IFMDepartmentService DepartmentService { get; set; }
        private IBSOperateLogService OperateLogService { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public BSRiskSubmitDelayApplyController(IFMNotificationTaskService notificationTaskService, IFMFlowPermitService mFlowPermitService, IPFCodeRuleService codeRuleService,
            IPFApproveCallBackService approveCallBackService, IFMDepartmentService departmentService, IBSOperateLogService operateLogService)
        {
            NotificationTaskService = notificationTaskService;
            MFlowPermitService = mFlowPermitService;
            CodeRuleService = codeRuleService;
            ApproveCallBackService = approveCallBackService;
            DepartmentService = departmentService;
            OperateLogService = operateLogService;
        }
        #endregion

        #region 重写检查内容明细排序查询
        /// <summary>
        /// 重写检查内容明细排序查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedSubContent")]
        public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT> OrderPagedArea([FromBody] KeywordPageFilter pageFilter)
        {
            // Every matching content row is loaded into memory first, and counting and paging
            // happen there, so TotalCount is the full match count. PageIndex starts at 1: with
            // PageIndex 3 and Limit 10, the first 20 rows (newest CREATE_TIME first) are skipped.
            return SafeGetPagedData<T_BS_RISK_SUBMIT_CONTENT>((result) =>
            {
                // Only the date part is kept, so any LastDateUser from midnight today onward still
                // counts as not overdue.
                var dtNowDate = DateTime.Now.Date;
                var LoginID = AppContext.CurrentSession.UserID.Value;

                // Matches undeleted items whose actual dealer is the current user and whose
                // deadline is today or later. An item must also be either not sent back (ISBACK
                // null or false) and in EXAMINE, or sent back (ISBACK true) and in
                // ReturnToRectify. The outer parentheses make the earlier conditions apply to both
                // branches.
                Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> funcWhere =
                 e => e.ACTUAL_DEAL_USER_ID.HasValue
               && e.ACTUAL_DEAL_USER_ID == LoginID
               && !e.IS_DELETED && e.LastDateUser.HasValue && e.LastDateUser.Value >= dtNowDate
               && ((!e.ISBACK.HasValue || !e.ISBACK.Value) && e.RiskContentState == (int)RiskContentState.EXAMINE
               || ((e.ISBACK.HasValue && e.ISBACK.Value) && e.RiskContentState == (int)RiskContentState.ReturnToRectify));

                // No page filter is passed. The listed navigations are loaded so each row carries
                // the dealer's department and its question.
                var listContent = GetEntities(funcWhere, null, "Nav_UserActualDeal.Nav_Department", "Nav_Question").ToList();

                result.TotalCount = listContent.Count;
                result.Data = listContent.OrderByDescending(e => e.CREATE_TIME)
                                .Skip((pageFilter.PageIndex - 1) * pageFilter.Limit)
                                .Take(pageFilter.Limit).ToList();



            });
        }
        #endregion

        #region 重写检查内容明细排序查询
        /// <summary>
        /// 重写检查内容明细排序查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPagedNoticePerson")]
        public PagedActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> OrderPagedNoticePerson([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_RISK_SUBMIT_NOTICE_PERSON>((result) =>
            {
                var dtNowDate = DateTime.Now.Date;
                var LoginID = AppContext.CurrentSession.UserID.Value;

                // A notice person matches when at least one of its content items is assigned to
                // the current user, is undeleted, has a deadline today or later, and is in
                // EXAMINE, Delay or ReturnToRectify. Unlike the other queries here, Delay items
                // are included, so persons with an application already submitted still appear.
                Expression<Func<T_BS_RISK_SUBMIT_NOTICE_PERSON, bool>> funcWhere =
                e => e.Nav_ListRiskSubmitContent.FirstOrDefault(w => w.ACTUAL_DEAL_USER_ID.HasValue
               && w.ACTUAL_DEAL_USER_ID.Value == LoginID && !w.IS_DELETED && w.LastDateUser.HasValue && w.LastDateUser.Value >= dtNowDate
               && (w.RiskContentState == (int)RiskContentState.EXAMINE || w.RiskContentState == (int)RiskContentState.Delay
               || w.RiskContentState == (int)RiskContentState.ReturnToRectify)) != null;
                // Unlike the previous query, pageFilter is passed to GetEntities, so the flag set
                // on it above takes effect for this lookup.
                pageFilter.IgnoreDataRule = true;
                var listContent = GetEntities(funcWhere, pageFilter, "Nav_ListRiskSubmitContent").Distinct();

                result.TotalCount = listContent.Count();
                // Ordering is by CODE descending, and paging is applied to the distinct notice
                // persons, so the counted total matches the paged set.
                result.Data = listContent.OrderByDescending(e => e.CODE)
                                .Skip((pageFilter.PageIndex - 1) * pageFilter.Limit)
                                .Take(pageFilter.Limit).ToList();
                // Descriptions are filled only when rows exist and the request type read from the
                // headers is 2. Rows with QUESTION_LEVEL of 0 or less keep QUESTION_LEVEL_SHOW
                // unchanged.
                if (result.TotalCount > 0 && DataHelper.GetRequestType(Request.Headers) == 2)
                {
                    result.Data.ForEach(e => {
                        if (e.QUESTION_LEVEL > 0)
                        {
                            e.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)e.QUESTION_LEVEL).GetDescription();
                        }
                    });
                }
            });
        }
        #endregion

        #region 重写内容明细排序查询
        /// <summary>
        /// 重写内容明细排序查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetNoticePersonCanDelayContent")]
        public PagedActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL> GetNoticePersonCanDelayContent([FromBody] KeywordFilter filter)
        {
            // Builds unsaved delay-detail rows for one notice person whose ID comes in Keyword.
            // With an empty Keyword, no data is set. A Keyword that is not a GUID makes the Guid
            // constructor throw.
            return SafeGetPagedData<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>((result) =>
            {
                if (!String.IsNullOrEmpty(filter.Keyword))
                {
                    Guid NoticePersonID = new Guid(filter.Keyword);
                    var dtNowDate = DateTime.Now.Date;
                    var LoginID = AppContext.CurrentSession.UserID.Value;
                    // Only EXAMINE and ReturnToRectify items are taken. Items already moved to
                    // Delay by a submitted application are therefore never offered again.
                    var listContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_NOTICE_PERSON_ID == NoticePersonID
                                 && e.ACTUAL_DEAL_USER_ID.HasValue
                                 && e.ACTUAL_DEAL_USER_ID.Value == LoginID
                                 && !e.IS_DELETED && e.LastDateUser.HasValue && e.LastDateUser.Value >= dtNowDate
                                 && (e.RiskContentState == (int)RiskContentState.EXAMINE
                                 || e.RiskContentState == (int)RiskContentState.ReturnToRectify)).ToList();
                    var listContID = listContent.Select(e => e.ID);
                    // Collects the content items already referenced by some delay detail. Their
                    // IDs are skipped in the loop below, so each content item is offered at most
                    // once.
                    var listDetail = GetEntities<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => listContID.Contains(e.Nav_SubmitContent.ID), null, "Nav_SubmitContent").Select(e => e.Nav_SubmitContent);
                    var listDetailContent = new List<Guid>();
                    if (listDetail != null && listDetail.Count() > 0)
                    {
                        listDetailContent.AddRange(listDetail.Select(e => e.ID));
                    }
                    List<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL> listDetails = new List<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>();
                    // Content with no existing detail becomes a new detail row carrying its ID,
                    // notice person, level and question. The current deadline is copied into
                    // LastDate for the later comparison in FullUpdate, and LastDateApply stays
                    // unset for the user to fill. Each item needs CHECK_QUESTION_ID set, because
                    // .Value is read from it.
                    for (int i = 0; i < listContent.Count; i++)
                    {
                        if (listDetailContent.Count > 0 && listDetailContent.Contains(listContent[i].ID))
                        {
                            continue;
                        }
                        else
                        {
                            listDetails.Add(new T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL()
                            {
                                RISK_SUBMIT_CONTENT_ID = listContent[i].ID,
                                RISK_SUBMIT_NOTICE_PERSON_ID = listContent[i].RISK_SUBMIT_NOTICE_PERSON_ID.Value,
                                QUESTION_LEVEL = listContent[i].QUESTION_LEVEL,
                                CHECK_QUESTION_ID = listContent[i].CHECK_QUESTION_ID.Value,
                                LastDate = listContent[i].LastDateUser,
                                Nav_SubmitContent = listContent[i]
                            });
                        }
                    }
                    // No paging is applied: all candidate rows are returned, and TotalCount equals
                    // their number.
                    result.Data = listDetails;
                    result.TotalCount = listDetails.Count;
                }


            });
        }
        #endregion

        #region 修改保存
        /// <summary>
        /// 修改保存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_RISK_SUBMIT_DELAY_APPLY entity)
        {
            // Validates the incoming details and normalizes their deadlines, then checks that the
            // application and every content item belong to the current user. When OPERARTETYPE is
            // Save it stores a draft in one commit. Otherwise it starts an approval and moves the
            // content to Delay.
            return SafeExecute(() =>
            {
                var lstDetail = entity.Nav_ListApplyDetail;
                // Both a null and an empty detail list are rejected. The next check also rejects a
                // list whose rows are all marked deleted.
                if (lstDetail == null || lstDetail.Count < 1)
                {
                    throw new Exception("延期整改明细不能为空!");
                }
                //删除的明细也保留，保存为已删除
                var listApplyDetail = lstDetail.ToList();
                if (!listApplyDetail.Any(x => x.IS_DELETED == false))
                {
                    throw new Exception("延期整改明细不能为空!");
                }
                // Strips the notification prefix that the name may carry, so NAME must not be null
                // here.
                entity.NAME = entity.NAME.Replace("隐患整改通知：", "");

                var listContentID = new List<Guid>();
                int index = 1;
                // Runs backwards so that Remove does not shift rows not yet visited. Rows marked
                // deleted that were never linked to an application are dropped entirely. Deleted
                // rows that are already linked stay in the list.
                for (var i = listApplyDetail.Count - 1; i > -1; i--)
                {
                    if (listApplyDetail[i].RISK_SUBMIT_DELAY_APPLY_ID == Guid.Empty && listApplyDetail[i].IS_DELETED == true)
                    {
                        listApplyDetail.Remove(listApplyDetail[i]);
                    }
                }
                if (listApplyDetail.Count < 1)
                {
                    throw new Exception("延期整改明细不能为空!");
                }
                // index counts only rows that are not deleted, so error row numbers and NAME/CODE
                // suffixes are 1-based over kept rows. With rows [deleted, A, B], A gets 1 and B
                // gets 2, so CODE becomes "<code>_1" and "<code>_2".
                foreach (var item in listApplyDetail)
                {
                    if (item.IS_DELETED)
                        continue;
                    // The strict field checks run only on submit. A draft (Save) may hold rows
                    // with no content, reason or date.
                    if (entity.OPERARTETYPE != (int)WOPerateTypeEnum.Save)
                    {
                        if (item.RISK_SUBMIT_CONTENT_ID == Guid.Empty)
                        {
                            throw new Exception("行【" + index + "】检查问题描述不能为空!");
                        }
                        if (string.IsNullOrEmpty(item.REASON))
                        {
                            throw new Exception("行【" + index + "】延期理由不能为空!");
                        }

                        // The temporary measure is required only when the row's level is BigRisk.
                        // Other levels may leave TEMPDEMAND empty.
                        if (string.IsNullOrEmpty(item.TEMPDEMAND) && item.QUESTION_LEVEL == (int)BSQuestionLevelEnum.BigRisk)
                        {
                            throw new Exception("行【" + index + "】重大隐患临时整改建议与措施不能为空!");
                        }
                        if (!item.LastDateApply.HasValue)
                        {
                            throw new Exception("行【" + index + "】延期后整改期限不能为空!");
                        }
                        // Moves the chosen date to the last second of that day. A value of day D
                        // at 14:30 becomes day D at 23:59:59.
                        item.LastDateApply = item.LastDateApply.Value.Date.AddDays(1).AddSeconds(-1);
                        // The requested deadline may not be earlier than the current one in
                        // LastDate. If LastDate is null, the lifted comparison is false and the
                        // check passes.
                        if (item.LastDateApply < item.LastDate)
                        {
                            throw new Exception("行【" + index + "】申请延期整改期限不能小于整改期限!");
                        }
                        // Because the value is already end-of-day, choosing today itself passes.
                        // Only earlier days fail.
                        if (item.LastDateApply < DateTime.Now.Date)
                        {
                            throw new Exception("行【" + index + "】申请延期整改期限不能小于当前日期!");
                        }
                    }
                    // Applies the same normalization to draft rows. Running it twice gives the
                    // same result, because .Date drops the 23:59:59 before the day is added again.
                    if (item.LastDateApply.HasValue)
                        item.LastDateApply = item.LastDateApply.Value.Date.AddDays(1).AddSeconds(-1);
                    // Links each kept row to this application and its org. Detail names use the
                    // parent NAME as it stands here, before the prefix from the next step is
                    // added. listContentID gathers the content of non-deleted rows only.
                    item.RISK_SUBMIT_DELAY_APPLY_ID = entity.ID;
                    item.ORG_ID = entity.ORG_ID;
                    item.NAME = entity.NAME + index;
                    item.CODE = entity.CODE + "_" + index;
                    listContentID.Add(item.RISK_SUBMIT_CONTENT_ID);
                    index++;
                }
                // Removes any existing delay prefix before adding it, so saving the same
                // application again does not stack the prefix.
                entity.NAME = "延期申请：" + entity.NAME.Replace("延期申请：", "");
                // Loads the content rows together with their deal user and deal department, which
                // the approver dictionaries below read from the first row.
                var listContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => listContentID.Contains(e.ID), null, "Nav_UserDeal", "Nav_DepartmentDeal").ToList();
                foreach (var item in listContent)
                {
                    // Any content whose user deadline is before today aborts the request. This
                    // applies to drafts as well as submissions.
                    if (item.LastDateUser.HasValue && item.LastDateUser < DateTime.Now.Date)
                    {
                        throw new Exception("该隐患已经超过整改期限，不能延期整改!");
                    }
                }
                Guid userID = AppContext.CurrentSession.UserID.Value;
                //草稿与提交都只能是自己的延期申请与隐患
                var modelStored = GetEntity<T_BS_RISK_SUBMIT_DELAY_APPLY>(entity.ID);
                if (modelStored != null && modelStored.USER_ID != userID || listContent.Any(e => e.ACTUAL_DEAL_USER_ID != userID))
                {
                    throw new Exception("操作失败，不允许操作他人的延期申请!");
                }
                // The detail collection is detached from the parent. Details are written
                // separately from listApplyDetail in both branches.
                entity.Nav_ListApplyDetail = null;
                // The applicant department is taken from the current user, whose DEPARTMENT_ID
                // must be set. USER_ID is always overwritten with the current user.
                entity.APPLY_DEPARTMENT_ID = GetEntity<T_FM_USER>(userID).DEPARTMENT_ID.Value;
                entity.USER_ID = userID;
                if (entity.OPERARTETYPE == (int)WOPerateTypeEnum.Save)
                {
                    //保存业务操作
                    UnifiedCommit(() =>
                    {
                        // The application and all kept details, deleted ones included, are written
                        // in the same unified commit.
                        UpdateEntityNoCommit(entity);
                        BantchSaveEntityNoCommit(listApplyDetail);
                    });
                }
                else
                {
                    // Ownership is checked again per detail, loading the content when the
                    // navigation is missing. Rows kept as deleted are checked too, because this
                    // loop does not skip them.
                    foreach (var item in listApplyDetail)
                    {
                        if (item.Nav_SubmitContent == null)
                        {
                            item.Nav_SubmitContent = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(item.RISK_SUBMIT_CONTENT_ID);
                        }
                        if (item.Nav_SubmitContent.ACTUAL_DEAL_USER_ID != userID)
                        {
                            throw new Exception("操作失败，不允许操作他人的延期申请!");
                        }
                    }
                    // Requests one serial of CodeType 1 for the application's org. It becomes the
                    // first argument of InsertApprove.
                    var filterCode = new SystemCodeFilter()
                    {
                        CodeType = 1,
                        Count = 1,
                        OrgId = entity.ORG_ID
                    };
                    var woSerialCode = CodeRuleService.NewGenSerial(filterCode);

                    string strCode = string.Empty;
                    // Level BigRisk or General passes its own number as text. Every other level
                    // passes the fixed "30_40_50".
                    if (entity.QUESTION_LEVEL == (int)BSQuestionLevelEnum.BigRisk || entity.QUESTION_LEVEL == (int)BSQuestionLevelEnum.General)
                    {
                        strCode = entity.QUESTION_LEVEL + "";
                    }
                    else
                    {
                        strCode = "30_40_50";
                    }
                    // The state change is only in memory here. It is persisted by the delegate
                    // given to InsertApprove. Once saved, the Delay state keeps these items out of
                    // the candidate lists above.
                    foreach (var item in listContent)
                    {
                        item.RiskContentState = (int)RiskContentState.Delay;
                    }
                    //流程类型编码  人员 Dictionary
                    var dictUser = new Dictionary<int, T_FM_USER>();
                    //部门 Dictionary
                    var dictDepartment = new Dictionary<int, Guid>();
                    var modelUser = GetEntity<T_FM_USER>(userID, "Nav_Department");
                    // Only the first content row supplies the approvers: key 1 is its deal user,
                    // and key 2 is its deal department. listContent must therefore contain at
                    // least one row.
                    dictUser.Add(1, listContent[0].Nav_UserDeal);
                    dictDepartment.Add(2, listContent[0].Nav_DepartmentDeal.ID);
                    // Nav_User was not among the navigations loaded with listContent. When it is
                    // null, the notice person is loaded by USER_ID, which must then be set.
                    var modelUserNoticePerson = listContent[0].Nav_User;
                    if (modelUserNoticePerson == null)
                    {
                        modelUserNoticePerson = GetEntity<T_FM_USER>(listContent[0].USER_ID.Value);
                    }
                    // GetDepartMentLevelMaster may return an empty user object rather than null.
                    // The NAME test therefore also falls back to the notice person as approver key
                    // 3 when no master was found.
                    var modelUserMasterDeal = GetDepartMentLevelMaster(modelUserNoticePerson);
                    if (modelUserMasterDeal != null && !string.IsNullOrEmpty(modelUserMasterDeal.NAME))
                    {
                        dictUser.Add(3, modelUserMasterDeal);
                    }
                    else
                    {
                        dictUser.Add(3, modelUserNoticePerson);
                    }
                    // A fresh approval ID is stored on the application and passed to
                    // InsertApprove. The delegate holds the writes for the application, its
                    // details and the content rows, so they are saved only when InsertApprove
                    // invokes it.
                    entity.APPROVE_ID = Guid.NewGuid();
                    List<Guid> lisContID = listContent.Select(e => e.ID).ToList();
                    MFlowPermitService.InsertApprove(woSerialCode, "BS046", strCode, entity.ID, "BS046_SHOWPRINT", entity.TaskID, true,
                        delegate ()
                        {
                            if (entity != null)
                                UpdateEntityNoCommit(entity);
                            BantchSaveEntityNoCommit(listApplyDetail);
                            BantchSaveEntityNoCommit(listContent);
                        }, entity.APPROVE_ID, null, dictUser, dictDepartment, null, null, null, null,
                            FMTASKTYPE.BSRISKSUBMITDELAY, null, null, (int)FLOWTABTYPEENUM.BSRISKSUBMITTABGW, entity.RISK_SUBMIT_ID, null, null, lisContID);
                }


                return true;
            });
        }
        #endregion

        #region 获取部门领导用户
        /// <summary>
        /// 获取部门领导用户
        /// </summary>
        /// <returns></returns>
        T_FM_USER GetDepartMentLevelMaster(T_FM_USER modelUser)
        {
            // Starts as an empty user. If no Position department or no matching role or user is
            // found, the caller receives this object or the lookup's result, and it checks both
            // null and an empty NAME.
            var user = new T_FM_USER();
            var modelDep = GetEntity<T_FM_DEPARTMENT>(modelUser.DEPARTMENT_ID.Value);
            // Walks up the parent chain from the user's own department and stops at the first
            // Position-type department or at a root with no parent. For a user in a team directly
            // under Position P, the loop moves once, to P.
            while (modelDep.DEPARTMENT_TYPE != (int)FMDepartmentTypeEnum.Position && modelDep.PARENT_ID != null)
            {
                modelDep = GetEntity<T_FM_DEPARTMENT>(e => e.ID == modelDep.PARENT_ID);
            };
            if (modelDep.DEPARTMENT_TYPE == (int)FMDepartmentTypeEnum.Position)
            {
                // Picks the first approval role for Position departments whose name contains the
                // given text, then the user holding that role in the department found.
                var approveRol = GetEntity<T_PF_APPROVAL_ROLE>(e => e.DEPARTMENT_TYPE == (int)FMDepartmentTypeEnum.Position && e.NAME.Contains("负责人"));
                if (approveRol != null)
                {
                    user = GetEntity<T_FM_USER>(e => e.APPROVE_ROLE_ID == approveRol.ID && e.DEPARTMENT_ID == modelDep.ID);
                }
            }
            return user;
        }
        #endregion

        #region 发起时审批完成回调
        /// <summary>
        /// 发起时审批完成回调
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("DealEnd")]
        public JsonActionResult<bool> DealEnd(string id)
        {
            // Passes its own route and the ID to the shared callback service, which produces the
            // result.
            return SafeExecute(() =>
            {
                return ApproveCallBackService.CallBack("BS/BSRiskSubmitDelayApply/DealEnd", id);
            });
        }
        #endregion

        #region 根据ID获取所有数据
        /// <summary>
        /// 根据ID获取所有数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetAll")]
        public JsonActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY> GetAll([FromBody] KeywordFilter filter)
        {
            // Returns the stored application matching the filter. When none is found, it builds an
            // unsaved application prefilled from the content-deal record named by the filter's ID
            // rule.
            return SafeExecute(() =>
            {
                var result = GetEntity<T_BS_RISK_SUBMIT_DELAY_APPLY>(filter: filter);
                if (result == null)
                {
                    var ID = Guid.Empty;
                    // FilterGroup must be non-null. If several rules target "ID", the last one
                    // wins, and a value that is not a GUID throws.
                    if (filter.FilterGroup.Rules != null)
                    {
                        var listRule = filter.FilterGroup.Rules.ToList();
                        foreach (var item in listRule)
                        {
                            if (item.Field == "ID")
                            {
                                ID = new Guid(item.Value.ToString());
                            }
                        }
                    }
                    var detail = GetEntity<T_BS_RISK_SUBMIT_CONTENT_DEAL>(ID, "Nav_SubmitContent");
                    if (detail != null)
                    {
                        // Pre-fills a new application for the current user. The deal record must
                        // have RISK_SUBMIT_ID and RISK_SUBMIT_CONTENT_ID set, since .Value is read
                        // from both.
                        result = new T_BS_RISK_SUBMIT_DELAY_APPLY
                        {
                            USER_ID = AppContext.CurrentSession.UserID.Value,
                            QUESTION_LEVEL = detail.QUESTION_LEVEL,
                            RISK_SUBMIT_ID = detail.RISK_SUBMIT_ID.Value,
                            RISK_SUBMIT_CONTENT_ID = detail.RISK_SUBMIT_CONTENT_ID.Value
                        };
                    }
                }
                else
                {
                    //延期时，只能查看已经发现或整改中的数据
                    if(result.OPERARTETYPE==(int)WOPerateTypeEnum.Delay)
                    {
                        // For applications whose OPERARTETYPE is Delay, details are narrowed to
                        // EXAMINE content that the current user checks and has not checked yet. If
                        // none match, the full list is returned unchanged. Every detail needs
                        // Nav_SubmitContent loaded.
                        var LoginID = AppContext.CurrentSession.UserID.Value;
                        var applyDetail = result.Nav_ListApplyDetail;
                        if (applyDetail != null && applyDetail.Count() > 0)
                        {
                            var Details = applyDetail.ToList().FindAll(e => e.Nav_SubmitContent.RiskContentState == (int)RiskContentState.EXAMINE
                      && e.CHCEKUSERID ==LoginID && !e.CHCEKTIME.HasValue);
                            if (Details !=null && Details.Count >0)
                            {
                                result.Nav_ListApplyDetail = Details;
                            }
                        }

                    }
                    else
                    {
                       // Otherwise, approval steps are sorted by NUM so they come back in
                       // sequence.
                       if(result.Nav_Approve!=null&&result.Nav_Approve.Nav_ApproveDetails!=null&& result.Nav_Approve.Nav_ApproveDetails.Count()>0)
                            result.Nav_Approve.Nav_ApproveDetails = result.Nav_Approve.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();
                    }
                   
                }
                if (result != null && result.QUESTION_LEVEL > 0)
                {
                    // Descriptions are added only for browser requests and only for levels above
                    // 0.
                    if (DataHelper.GetRequestType(Request.Headers) == (int)EnumRequestType2.Browser)
                    {
                        // Any exception from the description lookup leaves QUESTION_LEVEL_SHOW
                        // unset instead of failing the request.
                        try
                        {
                            result.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)result.QUESTION_LEVEL).GetDescription();
                        }
                        catch
                        { }
                    }
                   
                }
                return result;
            });
        }
        #endregion

        #region 检查发起人是否完成处理检查明细
        /// <summary>
        /// 检查发起人是否完成处理检查明细
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CheckDetail")]
        public JsonActionResult<bool> CheckDetail([FromBody] KeywordFilter filter)
        {
            // Marks the listed details as checked by the current user, updates the related
            // notification task and records operate logs, all in one commit.
            return SafeExecute(() =>
            {
                var id = new Guid(filter.Keyword);
                var taskId = new Guid(filter.Parameter1);
                // Parameter2 is a comma-separated list of detail IDs. Empty entries are dropped,
                // so "a,,b" yields two IDs, and each must be a valid GUID.
                var listDetailIdText = filter.Parameter2.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                List<Guid> listDetailGuid = new List<Guid>();
                foreach (var d in listDetailIdText)
                {
                    listDetailGuid.Add(new Guid(d));
                }

                var LoginID = AppContext.CurrentSession.UserID.Value;
                // Only details that the current user checks and that have no CHCEKTIME are taken.
                // Sending the same IDs again therefore finds nothing to stamp.
                var details = GetEntities<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(
                    e => listDetailGuid.Contains(e.ID) && e.CHCEKUSERID == LoginID && e.CHCEKTIME == null, null, "Nav_SubmitContent").ToList();
                var task = GetEntity<T_FM_NOTIFICATION_TASK>(taskId);
                // The task must exist, since its fields are set right away. Its status is Normal
                // when TASK_ENDDT is at or after now, and Overdue otherwise.
                task.TASK_DT = DateTime.Now;
                if (task.TASK_ENDDT >= task.TASK_DT)
                    task.NOTICE_STATUS = (int)FMNoticeStatusEnum.Normal;
                else
                    task.NOTICE_STATUS = (int)FMNoticeStatusEnum.Overdue;
                List<T_BS_OPERATE_LOG> listOperateLog = new List<T_BS_OPERATE_LOG>();
                // Each detail gets the check time, and its content must have RISK_SUBMIT_ID set.
                // The log query uses the content ID and the task end date.
                for (int i = 0; i < details.Count; i++)
                {
                    details[i].CHCEKTIME = DateTime.Now;
                    //查询操作日志
                    listOperateLog.AddRange(OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.BSRISKSUMBITDELAY2, details[i].Nav_SubmitContent.RISK_SUBMIT_ID.Value, LoginID,
                        null, null, null, filter.OrgId, details[i].RISK_SUBMIT_CONTENT_ID, null,false, task.TASK_ENDDT));
                }
                // The details, the three listed task fields and any collected logs are written
                // together.
                UnifiedCommit(() =>
                {
                    BantchUpdateEntityNoCommit(details);
                    if (task != null)
                        UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });

                    if (listOperateLog!=null && listOperateLog.Any())
                        BantchSaveEntityNoCommit(listOperateLog);
                });
                return true;
            });
        }
        #endregion

        #region 批量删除
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("BatchDeleteFull")]
        public JsonActionResult<bool> BatchDeleteFull(string ids)
        {
            return SafeExecute(() =>
            {
                // An empty ids string returns false without touching data. Each comma-separated
                // entry must be a GUID.
                if (string.IsNullOrEmpty(ids)) return false;
                var aryList = ids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => new Guid(i)).ToList();
                // Works from the details of the given applications. An application with no detail
                // rows is therefore not deleted here.
                var applyDetail = GetEntities<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => aryList.Contains(e.RISK_SUBMIT_DELAY_APPLY_ID), null, "Nav_Apply.Nav_Approve.Nav_ApproveDetails", "Nav_SubmitContent").ToList();
                if (applyDetail != null && applyDetail.Count > 0)
                {
                    Guid userID = AppContext.CurrentSession.UserID.Value;
                    var detailIds = applyDetail.Select(e => e.ID).ToList();
                    var idsApply = new List<Guid>();
                    var content = new List<T_BS_RISK_SUBMIT_CONTENT>();
                    var listApproveId = new List<Guid>();
                    var listApproveDetailId = new List<Guid>();
                    // Every detail's content is reset to EXAMINE. Each application is checked
                    // once, the first time it is seen: its creator must be the current user, and
                    // unless it is a draft, its first approval step by NUM must still be current.
                    for (var r = 0; r < applyDetail.Count; r++)
                    {
                        applyDetail[r].Nav_SubmitContent.RiskContentState = (int)RiskContentState.EXAMINE;
                        content.Add(applyDetail[r].Nav_SubmitContent);
                        if (!idsApply.Contains(applyDetail[r].Nav_Apply.ID))
                        {
                            idsApply.Add(applyDetail[r].Nav_Apply.ID);
                            if (applyDetail[r].Nav_Apply.CREATER_ID != userID)
                            {
                                throw new Exception("只能删除自己的延期申请！");
                            }
                            //草稿没有审批
                            if (applyDetail[r].Nav_Apply.Nav_Approve == null)
                                continue;
                            // That step check needs at least one approval detail on the approval.
                            listApproveId.Add(applyDetail[r].Nav_Apply.Nav_Approve.ID);
                            var listApp = applyDetail[r].Nav_Apply.Nav_Approve.Nav_ApproveDetails.OrderBy(s => s.NUM).ToList();
                            if (!listApp[0].IS_CURRENT)
                            {
                                throw new Exception("只能删除未审批过的延期申请！");
                            }
                            listApproveDetailId.AddRange(applyDetail[r].Nav_Apply.Nav_Approve.Nav_ApproveDetails.Select(q => q.ID));
                        }
                    }
                    // Tasks are matched by SOURCE_DATA_ID against the approval IDs gathered above.
                    var listTask = GetEntities<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID.HasValue && listApproveId.Contains(e.SOURCE_DATA_ID.Value));
                    // Any exception thrown above ends the request before this commit, so nothing
                    // is deleted or reset.
                    UnifiedCommit(() =>
                    {
                        //删除延期整改明细
                        BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(detailIds);
                        BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_DELAY_APPLY>(idsApply);
                        BantchDeleteEntityNoCommit<T_PF_APPROVE>(listApproveId);
                        BantchDeleteEntityNoCommit<T_PF_APPROVE_DETAIL>(listApproveDetailId);
                        BantchDeleteEntityNoCommit<T_FM_NOTIFICATION_TASK>(listTask.Select(e => e.ID).ToList());
                        //将隐患状态设置为整改中
                        BantchUpdateEntityNoCommit(content);
                    });
                }
                return true;
            });
        }
        #endregion

        #region 根据ID删除
        /// <summary>
        /// 根据ID删除
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("DeleteFull")]
        public JsonActionResult<bool> DeleteFull(string id)
        {
            return SafeExecute(() =>
            {
                // Deletes one application with its details, approval, approval details and the
                // approver's task, and resets its content to EXAMINE. An empty id returns false.
                if (string.IsNullOrEmpty(id)) return false;
                var ApplyID = new Guid(id);
                var applyDetail = GetEntities<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => e.RISK_SUBMIT_DELAY_APPLY_ID == ApplyID, null, "Nav_Apply.Nav_Approve.Nav_ApproveDetails", "Nav_SubmitContent").ToList();
                if (applyDetail != null && applyDetail.Count > 0)
                {
                    // All details share this application, so the first row's creator decides
                    // ownership.
                    if (applyDetail[0].Nav_Apply.CREATER_ID != AppContext.CurrentSession.UserID)
                    {
                        throw new Exception("只能删除自己的延期申请！");
                    }
                    var ids = applyDetail.Select(e => e.ID).ToList();
                    var content = new List<T_BS_RISK_SUBMIT_CONTENT>();
                    for (var r = 0; r < applyDetail.Count; r++)
                    {
                        applyDetail[r].Nav_SubmitContent.RiskContentState = (int)RiskContentState.EXAMINE;
                        content.Add(applyDetail[r].Nav_SubmitContent);
                    }

                    //草稿没有审批
                    var listApp = applyDetail[0].Nav_Apply.Nav_Approve?.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList() ?? new List<T_PF_APPROVE_DETAIL>();
                    // A draft has no approval and yields an empty list, so it passes. Otherwise
                    // the first step by NUM must still be current.
                    if (listApp.Count > 0 && !listApp[0].IS_CURRENT)
                    {
                        throw new Exception("该延期申请已经审批过，操作失败！");
                    }
                    var listDetailID = listApp.Select(e => e.ID).ToList();

                    //审批人的待办来源为审批
                    var task = GetEntity<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID.HasValue && e.SOURCE_DATA_ID == applyDetail[0].Nav_Apply.APPROVE_ID);
                    UnifiedCommit(() =>
                    {
                        //删除延期整改明细
                        BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(ids);
                        DeleteEntityNoCommit(applyDetail[0].Nav_Apply);
                        if (applyDetail[0].Nav_Apply.Nav_Approve != null)
                            DeleteEntityNoCommit(applyDetail[0].Nav_Apply.Nav_Approve);
                        BantchDeleteEntityNoCommit<T_PF_APPROVE_DETAIL>(listDetailID);
                        if (task != null)
                            DeleteEntityNoCommit(task);
                        //将隐患状态设置为整改中
                        BantchUpdateEntityNoCommit(content);
                    });

                }
                return true;
            });
        }
        #endregion

        #region 重写内容明细排序查询
        /// <summary>
        /// 重写内容明细排序查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<T_BS_RISK_SUBMIT_DELAY_APPLY> ContentDetailOrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData((result) =>
            {
                // The list starts with the user's own department and is passed by ref together
                // with the org, so GetDepartmentIds can extend it. pageFilter.OrgId must be set.
                var departmentIds = new List<Guid> { AppContext.CurrentSession.DepartmentID.Value };
                DepartmentService.GetDepartmentIds(pageFilter.OrgId.Value, new List<Guid> { AppContext.CurrentSession.DepartmentID.Value },
                    ref departmentIds);
                Guid loginID = AppContext.CurrentSession.UserID.Value;
                // Shows undeleted applications that the user made or that were applied from any
                // department in the list.
                Expression<Func<T_BS_RISK_SUBMIT_DELAY_APPLY, bool>> funcWhere = e => !e.IS_DELETED && (e.USER_ID == loginID || departmentIds.Contains(e.APPLY_DEPARTMENT_ID));
                var data = GetOrderPageEntities(funcWhere, pageFilter);
                result.Data = data.Data;
                result.TotalCount = data.TotalCount;

            });
        }
        #endregion

        #region 发起时审批完成回调
        /// <summary>
        /// 发起时审批完成回调
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("DealEndNew")]
        public JsonActionResult<bool> DealEndNew([FromBody]T_PF_APPROVE entity)
        {
            // An approval with STATUS 0 goes to DealBack. Any other status goes to the shared
            // callback with this route.
            if (entity.STATUS == 0) return DealBack(entity);
            return SafeExecute(() =>
            {
                return ApproveCallBackService.CallBackNew("BS/BSRiskSubmitDelayApply/DealEndNew", entity,true);
            });
        }
        #endregion

        #region 审批驳回
        /// <summary>
        /// 审批驳回
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("DealBack")]
        public JsonActionResult<bool> DealBack([FromBody]T_PF_APPROVE entity)
        {
            // Handles a rejected approval. The service fills the approval, its details, the
            // finished task and info through ref parameters. The application is then marked Back,
            // and a notice task is created for its applicant.
            return SafeExecute(() =>
            {
                T_PF_APPROVE modelApp = null;
                List<T_PF_APPROVE_DETAIL> listAppDetail = null;
                T_FM_NOTIFICATION_TASK taskFinish = null;
                var info = string.Empty;
                var bRes = ApproveCallBackService.GetApproject(entity, ref modelApp, ref listAppDetail, ref taskFinish, ref info);
                if (!bRes)
                    throw new Exception("驳回失败！");

                // Either ref result missing aborts before any write.
                if (modelApp == null || listAppDetail == null)
                    throw new Exception("获取驳回信息失败！");
                // The application must exist and have Nav_User loaded, because the applicant's
                // name is read for the new task.
                var modelApply = GetEntity<T_BS_RISK_SUBMIT_DELAY_APPLY>(entity.DATA_ID, "Nav_User");
                modelApply.OPERARTETYPE = (int)WOPerateTypeEnum.Back;
                // The notice runs from now to 12 hours later and carries code "BS046". This method
                // does not change the content rows' state.
                var taskBack = NotificationTaskService.InsertUserNoticeTaskModel("延期整改申请驳回", entity.DATA_ID, entity.ORG_ID, modelApply.USER_ID, modelApply.Nav_User.NAME
                     , DateTime.Now, DateTime.Now.AddHours(12), 0, "BS046");
                // The approval, application, approval details and both tasks are written together.
                // Null parts are skipped.
                UnifiedCommit(() =>
                {
                    if (modelApp != null)
                        UpdateEntityNoCommit(modelApp);
                    UpdateEntityNoCommit(modelApply);
                    if (listAppDetail != null && listAppDetail.Count > 0)
                        BantchUpdateEntityNoCommit(listAppDetail);
                    if (taskFinish != null)
                        UpdateEntityNoCommit(taskFinish);
                    if (taskBack != null)
                        UpdateEntityNoCommit(taskBack);
                });
                return true;
            });
        }
        #endregion
    }
}

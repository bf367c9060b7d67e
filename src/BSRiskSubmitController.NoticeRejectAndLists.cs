/*
 * Handles the rejection callback from approval of a risk submit notice, and serves two paged lists
 * of submitted risk content and its handling records. On rejection, the approval data comes from
 * ApproveCallBackService. The notice and each of its content rows are then marked as rejected, and
 * a notification task is built for the submitter. All of these changes are saved in one
 * UnifiedCommit. Both list endpoints expand the session department through DepartmentService into
 * a list of department ids. They combine it with matches on the logged-in user id in an expression
 * that GetOrderPageEntities uses to filter, order and page.
 */
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api;

/// <summary>
/// 隐患上报信息api
/// </summary>
public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
{
    #region 获取回调数据

    /// <summary>
    ///     获取隐患上报审批（驳回）回调数据
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    [HttpPost("GetSubNoticeRejectedData")]
    public JsonActionResult<bool> GetSubNoticeRejectedData([FromBody] T_PF_APPROVE entity)
    {
        return SafeExecute(() => SubNoticeRejected(entity));
    }

    /// <summary>
    ///     驳回的处理（NoticeNew 驳回时也走这里）
    /// </summary>
    private bool SubNoticeRejected(T_PF_APPROVE entity)
    {
        T_PF_APPROVE? modelApp = null;
        List<T_PF_APPROVE_DETAIL>? listAppDetail = null;
        T_FM_NOTIFICATION_TASK? taskFinish = null;
        var msg = string.Empty;
        // GetApproject fills the four ref variables; when it returns false the method stops here,
        // before any entity has been changed.
        var result = ApproveCallBackService.GetApproject(entity, ref modelApp, ref listAppDetail, ref taskFinish, ref msg);
        if (!result)
            throw new Exception("驳回失败！");
        if (modelApp == null || listAppDetail == null)
            throw new Exception("获取驳回信息失败！");

        // The Nav_Submit navigation is requested with the notice because the submitter id is read
        // from it further down.
        var subNotice =
            GetEntity<T_BS_RISK_SUBMIT_NOTICE>(entity.DATA_ID, "Nav_Submit");
        subNotice.RiskContentState = (int)RiskContentState.上报驳回;

        IEnumerable<T_BS_RISK_SUBMIT_CONTENT> listSubContent;
        // If no content rows are linked to the notice, the method throws, so nothing is saved.
        listSubContent = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_NOTICE_ID == subNotice.ID);
        if (listSubContent == null || !listSubContent.Any())
        {
            throw new Exception("获取隐患上报信息失败！");
        }

        // The state is only changed in memory here; it is written together with everything else
        // inside UnifiedCommit.
        listSubContent.ForEach(e => e.RiskContentState = (int)RiskContentState.上报驳回);

        var submit = subNotice.Nav_Submit;
        // The creator of the submit record receives the rejection task, so a missing creator id
        // aborts the rejection.
        if (!submit.CREATER_ID.HasValue)
            throw new Exception("获取上报人员信息失败！");

        var submitUser = GetEntity<T_FM_USER>(submit.CREATER_ID.Value);

        //插入任务消息通知
        var noticeBack = new T_FM_NOTIFICATION_TASK();
        var noticeTitle = taskFinish.NOTICE_TITLE;
        // Cleans the finished task's title, for example "隐患上报 - 待审批" loses the dash, then "待审批",
        // then every space, leaving "隐患上报", which becomes "(驳回)隐患上报".
        noticeTitle = noticeTitle.Replace("-", "").Replace("待审批", "").Replace(" ", "");
        // The new task points at the notice id and the submitter, starts now and is due one day
        // later under code "BS062".
        noticeBack = NotificationTaskService.InsertUserNoticeTaskModel("(驳回)" + noticeTitle,
            subNotice.ID, subNotice.ORG_ID, submit.CREATER_ID.Value, submitUser.NAME, DateTime.Now, DateTime.Now.AddDays(1),
            0, "BS062");

        // Every check that can throw runs before this point. The approval, its details, the
        // contents, the notice, the new task and the finished task are staged with the NoCommit
        // calls and written in one commit.
        UnifiedCommit(() =>
        {
            if (modelApp != null)
                UpdateEntityNoCommit(modelApp);

            if (listAppDetail != null && listAppDetail.Count > 0)
                BantchUpdateEntityNoCommit(listAppDetail);

            if (listSubContent != null && listSubContent.Any())
                BantchUpdateEntityNoCommit(listSubContent);

            if (subNotice != null)
                UpdateEntityNoCommit(subNotice);

            if (noticeBack != null)
                UpdateEntityNoCommit(noticeBack);

            if (taskFinish != null)
                UpdateEntityNoCommit(taskFinish);
        });

        return true;
    }
    #endregion

    /// <summary>
    ///     获取列表数据
    /// </summary>
    /// <returns></returns>
    [HttpPost("GetChecklistPageListData")]
    public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT> GetChecklistPageListData([FromBody] KeywordPageFilter pageFilter)
    {
        var result = new PagedActionResult<T_BS_RISK_SUBMIT_CONTENT>();

        // The list is seeded with the session department and passed by ref, so DepartmentService
        // adds to it the ids it finds for the filter's org.
        var departmentIds = new List<Guid>() { AppContext.CurrentSession.DepartmentID.Value };
        DepartmentService.GetDepartmentIds(pageFilter.OrgId.Value, new List<Guid>()
            { AppContext.CurrentSession.DepartmentID.Value }, ref departmentIds);
        var loginID = AppContext.CurrentSession.UserID.Value;

        // A row is shown when it is not deleted, has a department and either involves the user as
        // submitter, dealer, actual dealer or checker, or belongs to a department in the list.
        Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> expression =
            e => !e.IS_DELETED && e.DEPARTMENT_ID.HasValue &&
                 (e.USER_ID == loginID || e.DEAL_USER_ID == loginID ||
                  e.ACTUAL_DEAL_USER_ID == loginID ||
                  e.CHECK_USER_ID == loginID ||
                  departmentIds.Contains(e.DEPARTMENT_ID.Value));

        var res = GetOrderPageEntities<T_BS_RISK_SUBMIT_CONTENT>(expression, pageFilter, null);
        result.Data = res.Data;
        result.TotalCount = res.TotalCount;

        return result;
    }

    /// <summary>
    ///     环保专工处理隐患列表
    /// </summary>
    /// <param name="pageFilter"></param>
    /// <returns></returns>
    [HttpPost("GetBSRiskPageListData")]
    public PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL> GetBSRiskPageListData([FromBody] KeywordPageFilter pageFilter)
    {
        var result = new PagedActionResult<T_BS_RISK_SUBMIT_CONTENT_DEAL>();

        var isAllDepartment = true;
        var departmentIds = new List<Guid>() { AppContext.CurrentSession.DepartmentID.Value };
        DepartmentService.GetDepartmentIds(pageFilter.OrgId.Value, new List<Guid>()
            { AppContext.CurrentSession.DepartmentID.Value }, ref departmentIds, ref isAllDepartment);
        var loginID = AppContext.CurrentSession.UserID.Value;

        // The last term lets any row with a department through, so when all departments are
        // visible every non-deleted row with a department, or one involving the user, is returned.
        Expression<Func<T_BS_RISK_SUBMIT_CONTENT_DEAL, bool>> expression =
            e => !e.IS_DELETED &&
                 (e.DEAL_USER_ID == loginID ||
                  e.ACTUAL_DEAL_USER_ID == loginID ||
                  e.CHECK_USER_ID == loginID || e.Nav_SubmitContent.DEPARTMENT_ID.HasValue);
        // The department restriction is only added when the service reports that the user does not
        // see all departments; the records the user deals with, carries out or checks stay.
        if (!isAllDepartment)
        {
            // For example, a row from a department outside the list is kept only when the user is
            // its dealer, actual dealer or checker.
            expression = expression.And(e => e.DEAL_USER_ID == loginID || e.ACTUAL_DEAL_USER_ID == loginID ||
                e.CHECK_USER_ID == loginID || departmentIds.Contains(e.Nav_SubmitContent.DEPARTMENT_ID.Value));
        }

        var res = GetOrderPageEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL>(expression, pageFilter, null);
        result.Data = res.Data;
        result.TotalCount = res.TotalCount;

        // Only for request type 2 is the enum description filled into DEALSITUATION_SHOW; rows
        // whose DEALSITUATION is zero or less keep it unset.
        if (result.TotalCount > 0 && Request.Headers.GetRequestType() == 2)
        {
            result.Data.ForEach(e =>
            {
                if (e.DEALSITUATION > 0)
                {
                    e.DEALSITUATION_SHOW = ((DealSituation)e.DEALSITUATION).GetDescription();
                }
            });
        }
        return result;
    }
}

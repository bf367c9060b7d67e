/*
 * Controller actions for safety-check records. One marks the logged-in user's per-check user rows
 * as in progress. One forwards an approval-end callback, and a helper finds a notification task
 * and stamps its finish status. The last deletes a check together with its child rows, the
 * detail-user grandchild rows and its approval records. Each write path first reads rows through
 * GetEntity or GetEntities and collects entities or ID lists. It then queues every change with
 * NoCommit calls inside a single UnifiedCommit block.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Services;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSSafeCheckController : AuthorizeApiController
        <T_BS_SAFE_CHECK>
    {
        #region 修改个人检查状态
        /// <summary>
        /// 修改个人检查状态
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateUserSafeCheckState")]
        public JsonActionResult<Boolean> UpdateUserSafeCheckState([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // id stays empty when the filter has no rules. In that case nothing is read or
                // changed, and the action still returns true.
                var id = string.Empty;
                var list = filter.FilterGroup.Rules;
                if (list != null && list.Any())
                {
                    // Only the first rule's Value is used, and it is taken as the safety-check ID.
                    id = list.ToList()[0].Value.ToString();
                }

                if (!string.IsNullOrEmpty(id))
                {
                    Guid LoginUserID = AppContext.CurrentSession.UserID.Value;
                    // Picks only this check's rows that belong to the current user and whose state
                    // is unset or NoStart. Rows already Current or later are left alone, so
                    // calling again for the same check changes nothing more.
                    var listUserChange = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e =>
                        e.SAFE_CHECK_ID == Guid.Parse(id) && 
                        e.USER_ID == LoginUserID &&
                        (!e.SAFECHECKSTATE.HasValue || e.SAFECHECKSTATE.Value ==(int)SafeCheckDetailUserState.NoStart));
                    if(listUserChange != null)
                    {
                        foreach (var ucItem in listUserChange)
                        {
                            // The state moves to Current only in memory here. The rows are written
                            // by the commit block below.
                            ucItem.SAFECHECKSTATE = (int)SafeCheckDetailUserState.Current;
                            ucItem.MODIFY_TIME = DateTime.Now;
                        }
                    }
                    // The save is queued with a NoCommit call and committed by UnifiedCommit. When
                    // no rows matched, the block queues nothing.
                    UnifiedCommit(() =>
                    {
                     
                        if (listUserChange.Any()) BantchSaveEntityNoCommit(listUserChange);
                    });
                }
                return true;

            });
        }
        #endregion

        #region 提交或修改
        /// <summary>
        /// 提交或修改
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullCheckUpdate")]
        public JsonActionResult<Boolean> FullCheckUpdate([FromBody] T_BS_SAFE_CHECK entity)
        {
            return SafeExecute(() =>
            {
                return true;

            },0);
        }
        #endregion

        #region  審批結束回調
        [HttpGet]
        [Route("CheckAuditEnd")]
        public JsonActionResult<Boolean> CheckAuditEnd(string id)
        {
            return SafeExecute(() =>
            {

                // Passes this endpoint's route string and the record id to the shared approval
                // callback service, which produces the result returned to the caller.
                return ApproveCallBackService.CallBack("BS/BSSafeCheck/CheckAuditEnd", id);
            }, 0 ) ;
        }

        /// <summary>
        /// NonAction keeps this public helper from being routed as an endpoint. It changes the
        /// returned task only in memory and saves nothing, so the caller must persist it.
        /// </summary>
        [NonAction]
        public T_FM_NOTIFICATION_TASK GetTaskEnd(Guid TaskID, string APPROVE_CODE, Guid ORG_ID, Guid? DATA_ID, Guid? UserID)
        {
            T_FM_NOTIFICATION_TASK entity = null;
            #region 修改任务状态
            // With a task ID, the task is fetched directly within the given organisation.
            if (TaskID != Guid.Empty)
            {

                entity = GetEntity<T_FM_NOTIFICATION_TASK>(i => i.ID == TaskID, new BaseFilter(ORG_ID));
            }
            else
            {
                // Without a task ID, the approval is located by approval code and data ID. The
                // task then searched for is the untreated, non-deleted one for the given user
                // whose SOURCE_DATA_ID is that approval's ID. If either lookup finds nothing, null
                // is returned.
                var modelApprove = GetEntity<T_PF_APPROVE>(i => i.APPROVE_CODE == APPROVE_CODE && i.DATA_ID == DATA_ID);
                if (modelApprove != null)
                {
                    entity = GetEntity<T_FM_NOTIFICATION_TASK>(i => i.SOURCE_DATA_ID == modelApprove.ID && i.NOTICE_STATUS == (int)MS.Domain.Enums.FMNoticeStatusEnum.Untreated && i.IS_DELETED == false && i.USER_ID == UserID, new BaseFilter(ORG_ID));
                }
            }
            if (entity != null)
            {
                entity.TASK_DT = DateTime.Now;
                // Finishing on or before the end time counts as on time. For example, with
                // TASK_ENDDT at 18:00, a call at 17:59 or at exactly 18:00 gives Normal, and one
                // at 18:01 gives Overdue.
                if (DateTime.Now <= entity.TASK_ENDDT)
                    entity.NOTICE_STATUS = (int)MS.Domain.Enums.FMNoticeStatusEnum.Normal;
                else
                    entity.NOTICE_STATUS = (int)MS.Domain.Enums.FMNoticeStatusEnum.Overdue;
                // The modifier is the session's user, which may be null because the nullable ID is
                // assigned as is.
                entity.MODIFIER_ID = AppContext.CurrentSession.UserID;

            }
            return entity;
            #endregion
        }
        #endregion

        #region 彻底删除（包含孙表）
        [HttpGet]
        [Route("FullDelete")]
        public JsonActionResult<Boolean> FullDelete(string id)
        {
            return SafeExecute(() =>
            {

                // A string that is not in GUID form makes the Guid constructor throw here, before
                // anything is loaded or deleted.
                Guid checkID = new Guid(id);
                // The dotted path also loads each detail's user rows. That lets the grandchild IDs
                // be gathered from the loaded graph without querying per detail.
                string[] includePaths = { "Nav_ListCheckRiskArea", "Nav_ListCheckUserSign", "Nav_ListCheckProject",
                    "Nav_ListCheckProjectCategory", "Nav_ListSafeCheckDetail", "Nav_ListSafeCheckDetail.Nav_ListCheckDetailUser",
                    "Nav_Files"};

                var entity = GetEntity<T_BS_SAFE_CHECK>(t => t.ID == checkID, false, includePaths);
                // A check that does not exist is treated as already deleted, and the action
                // returns true.
                if (entity == null)
                {
                    return true;
                }

                // One ID list per table, all filled before anything is deleted, so every delete
                // can run inside one commit block.
                List<Guid> areaIds = new List<Guid>();
                List<Guid> signIds = new List<Guid>();
                List<Guid> projectIds = new List<Guid>();
                List<Guid> categoryIds = new List<Guid>();
                List<Guid> detailIds = new List<Guid>();
                List<Guid> detailUserIds = new List<Guid>();
                List<Guid> filesIds = new List<Guid>();
                List<Guid> listApproveId = new List<Guid>();
                List<Guid> listApproveDetailId = new List<Guid>();
                //删除危险区域
                if (entity.Nav_ListCheckRiskArea != null && entity.Nav_ListCheckRiskArea.Any())
                {
                    areaIds.AddRange(entity.Nav_ListCheckRiskArea.Select(t => t.ID).ToList());

                }
                //删除人员个人签名
                if (entity.Nav_ListCheckUserSign != null && entity.Nav_ListCheckUserSign.Any())
                {
                    signIds.AddRange(entity.Nav_ListCheckUserSign.Select(t => t.ID).ToList());

                }
                //删除检查项目
                if (entity.Nav_ListCheckProject != null && entity.Nav_ListCheckProject.Any())
                {
                    projectIds.AddRange(entity.Nav_ListCheckProject.Select(t => t.ID).ToList());

                }
                //删除安全检查种类
                if (entity.Nav_ListCheckProjectCategory != null && entity.Nav_ListCheckProjectCategory.Any())
                {
                    categoryIds.AddRange(entity.Nav_ListCheckProjectCategory.Select(t => t.ID).ToList());

                }
                //删除责任人
                if (entity.Nav_ListSafeCheckDetail != null && entity.Nav_ListSafeCheckDetail.Any())
                {
                    detailIds.AddRange(entity.Nav_ListSafeCheckDetail.Select(t => t.ID).ToList());
                    // Adds the user-row IDs of every loaded detail. Two details with three and two
                    // users give five IDs in detailUserIds.
                    entity.Nav_ListSafeCheckDetail.ForEach((t) =>
                    {
                        detailUserIds.AddRange(t.Nav_ListCheckDetailUser.Select(e => e.ID).ToList());
                    });

                }
                //删除检查附件
                if (entity.Nav_Files != null && entity.Nav_Files.Any())
                {
                    filesIds.AddRange(entity.Nav_Files.Select(t => t.ID).ToList());

                }
                // A check can point at two approvals, APPROVE_ID and APPROVE_CHECKAUDIT_ID. Each
                // one that is set adds its approval ID and the IDs of all its approval detail
                // rows.
                if (entity.APPROVE_ID.HasValue)
                {
                    var modelapprove = GetEntity<T_PF_APPROVE>(entity.APPROVE_ID.Value);
                    var listdetail = GetEntities<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == modelapprove.ID);
                    listApproveId.Add(modelapprove.ID);
                    listApproveDetailId.AddRange(listdetail.Select(e => e.ID));
                }
                if (entity.APPROVE_CHECKAUDIT_ID.HasValue)
                {
                    var modelapprove = GetEntity<T_PF_APPROVE>(entity.APPROVE_CHECKAUDIT_ID.Value);
                    var listdetail = GetEntities<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == modelapprove.ID);
                    listApproveId.Add(modelapprove.ID);
                    listApproveDetailId.AddRange(listdetail.Select(e => e.ID));
                }

                // Child tables are deleted first, then detail users, files, approval details
                // before their approvals, and the check itself last. Each delete is queued, and
                // UnifiedCommit commits them together.
                UnifiedCommit(() =>
                {
                    if (areaIds != null && areaIds.Any()) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_RISK_AREA>(areaIds);
                    if (signIds != null && signIds.Any()) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_USERSIGN>(signIds);
                    if (projectIds != null && projectIds.Any()) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_PROJECT>(projectIds);
                    if (categoryIds != null && categoryIds.Any()) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_PROJECT_CATEGORY>(categoryIds);
                    if (detailIds != null && detailIds.Any()) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_DETAIL>(detailIds);
                    if (detailUserIds != null && detailUserIds.Any()) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_DETAIL_USER>(detailUserIds);
                    if (filesIds != null && filesIds.Any()) BantchDeleteEntityNoCommit<T_BS_SAFE_CHECK_FILE>(filesIds);
                    if (listApproveDetailId.Count > 0) BantchDeleteEntityNoCommit<T_PF_APPROVE_DETAIL>(listApproveDetailId);
                    if (listApproveId.Count > 0) BantchDeleteEntityNoCommit<T_PF_APPROVE>(listApproveId);
                    if (entity != null) DeleteEntityNoCommit<T_BS_SAFE_CHECK>(entity);
                });
                return true;
            },0);
        }
        #endregion
    }
}

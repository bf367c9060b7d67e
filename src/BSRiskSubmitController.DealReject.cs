/*
 * Handles a rejected review of a hazard rectification. It loads the approval, its details and the
 * finished task through the approval callback service. It then marks the deal record and its
 * hazard content as returned for rectification and creates a fresh to-do for the user who did the
 * actual rectification. It also moves the after-rectification images back into the deal-file
 * table. Nothing is written until the end, where every staged change goes into one UnifiedCommit
 * call.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 风险巡检接口
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 隐患审核驳回后修改(修改后重新回到被驳回人的待办箱)
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [NonAction]
        public bool RiskDealAppBackModify(T_PF_APPROVE entity)
        {
            T_PF_APPROVE modelApp = null;
            List<T_PF_APPROVE_DETAIL> listAppDetail = null;
            T_FM_NOTIFICATION_TASK taskFinish = null;
            string msg = string.Empty;
            // GetApproject fills modelApp, listAppDetail, taskFinish and msg through the ref
            // parameters; a false result stops the rejection with an exception before anything is
            // changed.
            var result = ApproveCallBackService.GetApproject(entity, ref modelApp, ref listAppDetail, ref taskFinish,ref msg);
            if (!result) throw new Exception("驳回失败！");
            if (modelApp == null || listAppDetail == null) throw new Exception("获取驳回信息失败！");

            //获取全部隐患信息
            var contentDeal = GetEntity<T_BS_RISK_SUBMIT_CONTENT_DEAL>(entity.DATA_ID, "Nav_UserActualDeal", "Nav_SubmitContent");
            if (contentDeal == null) throw new Exception("获取驳回信息失败！");
            // The sign flags and check time are cleared as well, so the deal record reads as
            // neither signed nor checked again.
            contentDeal.DEALSITUATION = (int)MS.Domain.Enums.DealSituation.Reject;
            contentDeal.ISDEALSIGN = false;
            contentDeal.ISCHECKSIGN = false;
            contentDeal.CHCECKTIME = null;
            var content = contentDeal.Nav_SubmitContent;
            // Needs the Nav_SubmitContent navigation loaded by the GetEntity call above; the
            // content's state is what sends the hazard back to rectification.
            content.RiskContentState = (int)MS.Domain.Enums.RiskContentState.ReturnToRectify;

            //重新生成被驳回人待办
            var taskPrint = GetEntity<T_FM_NOTIFICATION_TASK>(e => e.NOTICE_STATUS == (int)MS.Domain.Enums.FMNoticeStatusEnum.Normal && e.SOURCE_DATA_ID == entity.DATA_ID
                && e.USER_ID == contentDeal.ACTUAL_DEAL_USER_ID.Value && e.SOURCE_FORMCODE == "BS044_SHOWPRINT"
                && e.NOTICE_TITLE.StartsWith("隐患整改单："));
            // Example: if an open print task titled "隐患整改单：A01" exists for this user, the title
            // becomes "(驳回)隐患整改单：A01"; otherwise it is "(驳回)隐患整改单".
            string title = "(驳回)";
            if (taskPrint != null) title += taskPrint.NOTICE_TITLE; else title += "隐患整改单";
            // The task is due one day after now under form code BS044. ACTUAL_DEAL_USER_ID.Value
            // throws if the deal record has no actual deal user.
            var noticeBack = NotificationTaskService.InsertUserNoticeTaskModel(title, contentDeal.ID, contentDeal.ORG_ID, 
                contentDeal.ACTUAL_DEAL_USER_ID.Value, contentDeal.Nav_UserActualDeal.NAME,
                DateTime.Now, DateTime.Now.AddDays(1), 0, "BS044");

            //新获取隐患整改图片
            IEnumerable<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE> listFilesAfter = GetEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == contentDeal.ID, null, null);

            // The IDs are captured here so the same after-rectification images can be deleted
            // inside the commit below.
            var ids = listFilesAfter.Select(e => e.ID).ToList();
            //保存图片
            List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE> listFiles = new List<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>();
            if (listFilesAfter != null && listFilesAfter.Any())
            {
                foreach (var file in listFilesAfter)
                {
                    // Each copy keeps the after-file's ID and image file ID, so an image moves
                    // between the two tables rather than being duplicated; the creator is the
                    // current session user.
                    listFiles.Add(new T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE()
                    {
                        ID = file.ID,
                        ORG_ID = file.ORG_ID,
                        RISK_SUBMIT_CONTENT_DEAL_ID = file.RISK_SUBMIT_CONTENT_DEAL_ID,
                        IMG_FILE_ID = file.IMG_FILE_ID,
                        CREATER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID,
                        CREATE_TIME = DateTime.Now,
                    });
                }
            }
            UnifiedCommit(() =>
            {
                if (modelApp != null) UpdateEntityNoCommit(modelApp);
                if (listAppDetail != null && listAppDetail.Count > 0) BantchUpdateEntityNoCommit(listAppDetail);
                if (contentDeal != null) UpdateEntityNoCommit(contentDeal);
                if (content != null) UpdateEntityNoCommit(content);
                if (noticeBack != null) UpdateEntityNoCommit(noticeBack);
                if (taskFinish != null) UpdateEntityNoCommit(taskFinish);
                // The after-file rows are deleted before their copies are saved with the same IDs.
                if (listFilesAfter != null && listFilesAfter.Any()) BantchDeleteEntityNoCommit<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>(ids);
                if (listFiles != null && listFiles.Any()) BantchSaveEntityNoCommit(listFiles);
            });
            // True is the only return value; every failure surfaces as an exception instead.
            return true;
        }
    }
}

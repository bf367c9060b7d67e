/*
 * Handles a responsible person's acceptance or rejection of rectification content rows, and
 * returns a rectification notice-person record with its content rows. UserCheckAndSendOld loads
 * the notice-person record with its rows and checks that the caller is the rows' deal user. With
 * Parameter4 set to "1" it marks rows as checked, then creates deal records and follow-up
 * notification tasks for rows that become confirmed. Otherwise it sends the checker-confirmed rows
 * back with a reason and creates new tasks for their users. Both branches build every change in
 * memory, update the start task from Parameter1, and write only inside one UnifiedCommit callback.
 * GetNoticePerson accepts either a notice-person id or a content id and fills the content list
 * before returning.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.BS.WebApi.Controllers.Api
{

    /// <summary>
    /// 安全检查隐患模块整改提交 
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 用户验收
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
       [HttpPost]
        [Route("UserCheckAndSendOld")]
        public JsonActionResult<bool> UserCheckAndSendOld([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // Keyword must be a GUID string; the Guid constructor throws on anything else.
                var id = new Guid(filter.Keyword);
                // The two include paths load the user names that later title the notification
                // tasks: Nav_UserDeal when accepting, Nav_User when rejecting.
                var entity = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(id, new string[] {"Nav_ListRiskSubmitContent.Nav_UserDeal","Nav_ListRiskSubmitContent.Nav_User" });
                var LoginID = AppContext.CurrentSession.UserID;
                var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;

                // With more than one content row, acceptance is limited to the rows the caller is
                // responsible for. With one row, the caller must be that row's DEAL_USER_ID.
                if (listRiskSubminContentl != null && listRiskSubminContentl.Count() > 1)
                {
                    // FindAll returns a new list, so from here the ForEach and the save below
                    // touch only the caller's rows, not the other rows of the record.
                    listRiskSubminContentl = listRiskSubminContentl.FindAll(e => e.DEAL_USER_ID == LoginID);
                    if (listRiskSubminContentl is null || !listRiskSubminContentl.Any())
                    {
                        throw new Exception("只有整改责任人才能验收！");
                    }
                }
                else
                {
                    // In the single-row path the list keeps its one row, and a null or empty list
                    // is rejected with the same message.
                    if (listRiskSubminContentl == null || !listRiskSubminContentl.Any() || listRiskSubminContentl[0].DEAL_USER_ID != LoginID)
                    {
                        throw new Exception("只有整改责任人才能验收！");
                    }
                }

                // Parsed before the branch, so both accept and reject need Parameter1 to hold a
                // valid GUID, the start task's id.
                Guid taskId = new Guid(filter.Parameter1);
                // j numbers the deal records across all confirmed rows: the first gets "_1" and
                // the second "_2", even when the rows have different CODE values.
                int j = 0;
                T_BS_RISK_SUBMIT_CONTENT_DEAL ContentDeal = null;
                // One timestamp is shared as the send time and CREATE_TIME of every task made in
                // this request.
                DateTime sendtime = DateTime.Now;
                // Only the exact string "1" accepts; any other value, null included, takes the
                // rejection branch.
                if (filter.Parameter4 == "1")
                {
                    List<T_BS_RISK_SUBMIT_CONTENT_DEAL> listContentDeal = new List<T_BS_RISK_SUBMIT_CONTENT_DEAL>();

                    List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new List<T_FM_NOTIFICATION_TASK>();
                    
                    
                    //标记已查看
                    listRiskSubminContentl.ForEach(item =>
                    {
                        // Set for every row in the list, whichever check flag is set below.
                        item.ACTUAL_DEAL_USER_ID = item.DEAL_USER_ID;
                        if (item.DEAL_USER_ID == LoginID)
                        {
                            item.ISDEALUSERCHECK = true;
                        }
                        else if (item.CHECK_USER_ID == LoginID)
                        {
                         item.ISCHECKERCHECK = true;
                        };
                        // A row reaches YHQR only when both flags are true; a row checked by only
                        // one side keeps its state and gets no deal record.
                        if(item.ISDEALUSERCHECK && item.ISCHECKERCHECK)
                        {
                            item.RiskContentState =(int)RiskContentState.YHQR;
                        }
                        
                       
                    } );
                    // Deal records and follow-up tasks are made for the rows that reached 22.
                    if (listRiskSubminContentl.Any(e => e.RiskContentState == (int)RiskContentState.YHQR))
                    {
                        // Computed once for all rows; the cast throws if the record's ORG_ID is
                        // null.
                        DateTime taskEndTime = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.BSRiskReChange, (Guid)entity.ORG_ID, DateTime.Now, null, null, null);

                        foreach (var riskContent in listRiskSubminContentl.Where(e => e.RiskContentState == (int)RiskContentState.YHQR))
                        {
                            j++;
                            ContentDeal = new T_BS_RISK_SUBMIT_CONTENT_DEAL();
                            ContentDeal.ID = Guid.NewGuid();
                            ContentDeal.ORG_ID = riskContent.ORG_ID;
                            ContentDeal.RISK_SUBMIT_ID = riskContent.RISK_SUBMIT_ID;
                            ContentDeal.RISK_SUBMIT_NOTICE_ID = riskContent.RISK_SUBMIT_NOTICE_ID;
                            ContentDeal.RISK_SUBMIT_NOTICE_PERSON_ID = riskContent.RISK_SUBMIT_NOTICE_PERSON_ID;
                            ContentDeal.RISK_SUBMIT_CONTENT_ID = riskContent.ID;
                            ContentDeal.CODE = riskContent.CODE + "_" + j.ToString();
                            // Drops the notice prefix so the deal name, and the task title built
                            // from it, hold only the content text.
                            ContentDeal.NAME = riskContent.NAME.Replace("隐患整改通知：", "");
                            ContentDeal.QUESTION_LEVEL = riskContent.QUESTION_LEVEL;
                            ContentDeal.DEALSITUATION = (int)DealSituation.整改未落实;
                            ContentDeal.DEAL_USER_ID = riskContent.DEAL_USER_ID;
                            ContentDeal.ACTUAL_DEAL_USER_ID = riskContent.ACTUAL_DEAL_USER_ID;
                            ContentDeal.CHECK_USER_ID = riskContent.CHECK_USER_ID;
                            ContentDeal.REMARK = riskContent.REMARK;
                            listContentDeal.Add(ContentDeal);

                            //通知待办

                           var noticeTask= NotificationTaskService.InsertUserNoticeTaskModel("指定整改落实人：" + ContentDeal.NAME,riskContent.ID,entity.ORG_ID,(Guid)riskContent.DEAL_USER_ID,riskContent.Nav_UserDeal.NAME,sendtime, taskEndTime > riskContent.LastDateUser.Value ? riskContent.LastDateUser.Value : taskEndTime, 0, "BS049");
                            // Overwrites the creation time so it matches the send time passed
                            // above.
                            noticeTask.CREATE_TIME = sendtime;
                            listNoticeDeal.Add(noticeTask);
                        }
                    }



                    //更改启动待办状态

                    var task = default(T_FM_NOTIFICATION_TASK);
                    // Fills task with the start task for taskId if one is found. Only its
                    // NOTICE_STATUS, TASK_DT and MODIFIER_ID fields are written back.
                    GetEntityTask(taskId, ref task);





                    // Nothing is written before this point, so an exception thrown while building
                    // the lists leaves the stored data unchanged.
                    UnifiedCommit(() =>
                    {
                        // The notice-person record is saved along with its rows even though only
                        // the rows were modified.
                        UpdateEntityNoCommit(entity);

                        if (listContentDeal.Count > 0) BantchSaveEntity(listContentDeal);


                        //更新整改内容信息
                        if (listRiskSubminContentl != null && listRiskSubminContentl.Any()) BantchSaveEntity(listRiskSubminContentl);//如果有状态改变 则更新状态

                        if (listNoticeDeal != null && listNoticeDeal.Any()) BantchSaveEntity(listNoticeDeal);

                        // Only the three listed fields of the start task are sent, so its other
                        // columns are not overwritten.
                        if (task != null) UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });
                    });
                }
                else
                {
                    // Rejection requires a reason in Parameter3; an empty or missing one aborts
                    // before anything changes.
                    if (string.IsNullOrEmpty(filter.Parameter3))
                    {
                        throw new Exception("请填写驳回意见！");
                    }
                    // Reads the full navigation list, not the filtered one, keeping only the
                    // caller's rows that the checker confirmed but the deal user has not. If none
                    // match, no rows or tasks are written, but the start task is still updated.
                    var listContent = entity.Nav_ListRiskSubmitContent.FindAll(e => e.DEAL_USER_ID == LoginID && e.ISDEALUSERCHECK == false && e.ISCHECKERCHECK == true);
                    List<T_FM_NOTIFICATION_TASK> listNoticeDeal = new List<T_FM_NOTIFICATION_TASK>();
                    T_FM_NOTIFICATION_TASK notice = null;
                    var k = 0;
                    // Uses the request's OrgId rather than the record's ORG_ID and the notice task
                    // type; the cast throws if OrgId is null.
                    DateTime taskEndTime = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.BSRiskReChangeNotice, (Guid)filter.OrgId, DateTime.Now, null, null, null);

                    foreach (var riskContent in listContent)
                    {

                        // These four assignments send the row back to the opened state: the
                        // checker's confirmation is cleared, the deal user's reason is stored and
                        // any earlier checker reason is removed.
                        riskContent.ISCHECKERCHECK = false;
                        riskContent.DEAL_USER_REFUSED_REASON = filter.Parameter3;
                        riskContent.CHECK_USER_REFUSED_REASON = null;
                        riskContent.RiskContentState = (int)RiskContentState.已开启;
                        // The task goes to the row's USER_ID rather than its deal user, is titled
                        // with the record's NAME and uses the current time instead of sendtime.
                        notice = NotificationTaskService.InsertUserNoticeTaskModel(entity.NAME, riskContent.ID, entity.ORG_ID, (Guid)riskContent.USER_ID, riskContent.Nav_User.NAME, DateTime.Now, taskEndTime, 0, "BS042");
                        listNoticeDeal.Add(notice);
                        k++;
                    }




                    //更改启动待办状态

                    var task = default(T_FM_NOTIFICATION_TASK);
                    GetEntityTask(taskId, ref task);




                    UnifiedCommit(() =>
                    {
                        // Rejection writes through the NoCommit batch methods, while acceptance
                        // calls BantchSaveEntity.
                        if (listContent != null) BantchUpdateEntityNoCommit(listContent);
                        if (listNoticeDeal.Count > 0) BantchSaveEntityNoCommit(listNoticeDeal);

                        if (task != null) UpdateEntityNoCommit(task, new string[] { "NOTICE_STATUS", "TASK_DT", "MODIFIER_ID" });
                    });
                }





                // Returns true whenever no exception was thrown, including a rejection that
                // matched no rows.
                return true;
            });
        }

        /// <summary>
        /// 获取当前整改内容
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetNoticePerson")]
        public JsonActionResult<T_BS_RISK_SUBMIT_NOTICE_PERSON> GetNoticePerson([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
               
                // The first rule's value is taken as the id; an empty rule list or a non-GUID
                // value throws.
                List<FilterRule> list = filter.FilterGroup.Rules.ToList();
                var Id = new Guid(list[0].Value.ToString());

                var modelPersonNotice = GetEntity<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.ID == Id, filter);

                // A null here means the id is a content row's id, so the row is loaded with its
                // parent and wrapped as that parent's only content. The caller then sees just this
                // row, and a missing row throws on the next line.
                if (modelPersonNotice == null)//参数是content的时候
                {
                    var model = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(Id, new string[] { "Nav_SubmitNoticePerson", "Nav_DepartmentDeal", "Nav_UserDeal", "Nav_UserCheck", "Nav_Files.Nav_ImgFile.Nav_File" });
                    modelPersonNotice = model.Nav_SubmitNoticePerson;
                    modelPersonNotice.Nav_ListRiskSubmitContent = new List<T_BS_RISK_SUBMIT_CONTENT>() { model };
                }
                else
                {
                    // Runs only when the filter's includes did not fill the content list, so the
                    // rows are loaded by a separate query.
                    if (modelPersonNotice.Nav_ListRiskSubmitContent == null || !modelPersonNotice.Nav_ListRiskSubmitContent.Any())
                    {
                        //需要处理级联对象

                        List<string> listInclude = new List<string>();
                        foreach (string item in filter.Include)
                        {
                            if (item.Contains("Nav_ListRiskSubmitContent."))
                            {
                                // Strips the 26-character "Nav_ListRiskSubmitContent." prefix,
                                // turning "Nav_ListRiskSubmitContent.Nav_UserDeal" into
                                // "Nav_UserDeal", a path valid on the content entity itself.
                                listInclude.Add(item.Substring(26));
                            }

                        }

                        // If the query returns nothing the list stays as it was, null or empty.
                        var listContentData = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_NOTICE_PERSON_ID == modelPersonNotice.ID, null, listInclude.ToArray());

                        if (listContentData != null && listContentData.Any())
                        {
                            modelPersonNotice.Nav_ListRiskSubmitContent = listContentData.ToList();

                        }
                    }
                }

                // The level text below is filled only for requests that DataHelper classifies as
                // type 2.
                if (DataHelper.GetRequestType(Request.Headers) == 2)
                {
                if (modelPersonNotice.Nav_ListRiskSubmitContent != null && modelPersonNotice.Nav_ListRiskSubmitContent.Any())
                {
                    foreach (var item in modelPersonNotice.Nav_ListRiskSubmitContent)
                    {

                        try
                        {
                            // A QUESTION_LEVEL with no description makes this throw. The empty
                            // catch leaves QUESTION_LEVEL_SHOW unset for that row without failing
                            // the request.
                            item.QUESTION_LEVEL_SHOW = ((BSQuestionLevelEnum)item.QUESTION_LEVEL).GetDescription();
                        }
                        catch
                        {


                        }

                    }
                }
                }
                // The returned record carries whichever content list was set above: the included
                // rows, the separately loaded rows or the single requested row.
                return modelPersonNotice;
            });
        }
    }
}

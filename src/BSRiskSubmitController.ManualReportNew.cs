/*
 * Handles manual hazard reporting and its lookups. FullUpdateUserNew checks a submitted content
 * record and creates or loads its parent submit record. It points the attachments at that parent
 * and, in the 完善 state, picks a rectifier and builds a notification task and an operate log, then
 * saves everything in one UnifiedCommit. GetDpartMentMasterInfo pages an org's departments,
 * filling in a responsible user where none is set and attaching each parent with a safety-role
 * user. OrderPagedQuestion pages check questions and gives each a deadline based on its level.
 */
using NORNEZA.BaseData.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using NORNEZA.BaseData.Domain.IServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 隐患提交接口
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<T_BS_RISK_SUBMIT>
    {
        /// <summary>
        /// 获取手动隐患信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdateUserNew")]
        public JsonActionResult<bool> FullUpdateUserNew([FromBody] T_BS_RISK_SUBMIT_CONTENT entity)
        {
            return SafeExecute(() =>
            {
                // The files are taken out and Nav_Files is cleared, so the content entity is saved
                // without its collection and the files are batch-saved on their own inside the
                // commit.
                List<T_BS_RISK_SUBMIT_CONTENT_FILE> files = entity.Nav_Files;

                entity.Nav_Files = null;

                // Area and address are required only when RiskContentState is 10; other states
                // skip both checks.
                if (entity.RiskContentState == 10)
                {
                    if (entity.RISK_AREA_ID == null)
                    {
                        throw new Exception("检查区域不能为空！");
                    }
                    if (string.IsNullOrEmpty(entity.ADDRESS))
                    {
                        throw new Exception("隐患地点不能为空！");
                    }
                }

                if (string.IsNullOrEmpty(entity.DESCRIBE))
                {
                    throw new Exception("请填写上报描述！");
                }
                // Length counts UTF-16 characters, so 500 Chinese characters pass and 501 fail.
                if (entity.DESCRIBE.Length > 500)
                {
                    throw new Exception("上报描述不能超过500字！");
                }

                // At least one attachment is required on every call, including updates of an
                // existing submit.
                if (files == null || files.Count < 1)
                {
                    throw new Exception("请上传附件！");
                }

                T_BS_RISK_SUBMIT risk = null;
                // A null or empty RISK_SUBMIT_ID means a new parent record. Its new ID is written
                // back into entity.RISK_SUBMIT_ID so the content row links to it.
                if (entity.RISK_SUBMIT_ID == null || entity.RISK_SUBMIT_ID == Guid.Empty)
                {
                    risk = new T_BS_RISK_SUBMIT();
                    risk.ID = Guid.NewGuid();
                    risk.ORG_ID = entity.ORG_ID;

                    //隐患状态
                    risk.SUBMIT_STATUS = entity.RiskContentState;
                    risk.NAME = "手动隐患上报";
                    risk.CHECKOBJECT = BSMineTypeEnum.HiddenDanger;
                    risk.CHECKTIME = risk.CHECKTIME ?? DateTime.Now;
                    // A CODE supplied by the caller is kept. Otherwise the prefix is followed by
                    // the time to the minute, for example "SDSB" plus yyyyMMddHHmm.
                    if (string.IsNullOrEmpty(entity.CODE))
                    {
                        // A non-empty TaskID marks a report raised from a rectification task,
                        // giving the TPM prefix and the BSWDA submit type instead of 手动上报.
                        if (entity.TaskID != Guid.Empty) //隐患整改上报
                        {
                            entity.CODE = "TPM" + DateTime.Now.ToString("yyyyMMddHHmm");
                            risk.SUBMIT_TYPE = (int)SUBMIT_TYPE.BSWDA;
                        }
                        else
                        {
                            entity.CODE = "SDSB" + DateTime.Now.ToString("yyyyMMddHHmm");
                            risk.SUBMIT_TYPE = (int)SUBMIT_TYPE.手动上报;
                        }
                    }
                    risk.CODE = entity.CODE;

                    risk.USER_ID = AppContext.CurrentSession.UserID;
                    risk.DEPARTMENT_ID = AppContext.CurrentSession.DepartmentID;

                    entity.RISK_SUBMIT_ID = risk.ID;
                }
                else
                {
                    // For an existing parent, only its status is overwritten; its code, type and
                    // owner stay as stored.
                    risk = GetEntity<T_BS_RISK_SUBMIT>(entity.RISK_SUBMIT_ID.Value);
                    risk.SUBMIT_STATUS = entity.RiskContentState;
                }

                // Each file is linked to the parent submit record (risk.ID), not to the content
                // record.
                files.ForEach(file =>
                {
                    file.RISK_SUBMIT_ID = risk.ID;
                });

                //创建隐患代办
                T_FM_NOTIFICATION_TASK taskMaster = null;
                T_FM_NOTIFICATION_TASK taskEnd = null;
                List<T_BS_OPERATE_LOG> listLog = null;
                // Only the 完善 status builds a task, a closing task and a log. In any other state
                // all three stay null, and the commit skips them.
                if (risk.SUBMIT_STATUS == (int)BS_RISK_SubmitStatus.完善)//完善状态下，生成整改人代办
                {
                    Guid masterID = Guid.Empty;
                    string masterName = string.Empty;
                    // USER_ID.Value assumes the parent has a reporter. For a new parent it is the
                    // current session user.
                    var master = GetEntity<T_FM_USER>(risk.USER_ID.Value, nameof(T_FM_USER.Nav_Department));
                    if (master.Nav_Department == null)
                    {
                        throw new Exception("未获取到您的组织信息，操作失败！");
                    }
                    //上报部门的负责人为上报人
                    if (master.Nav_Department.USER_ID.HasValue && master.Nav_Department.USER_ID.Value == risk.USER_ID.Value)
                    {
                        masterID = risk.USER_ID.Value;
                        masterName = master.NAME;
                    }
                    else
                    {
                        if (master.Nav_Department.DEPARTMENT_TYPE == 2)//上报人所在部门为中心级部门
                        {
                            if (master.Nav_Department.USER_ID.HasValue)
                            {
                                masterID = master.Nav_Department.USER_ID.Value;
                                // If the head's user row is not found, the name stays null while
                                // the ID is still used.
                                masterName = GetEntity<T_FM_USER>(masterID)?.NAME;
                            }
                            else
                            {
                                //当前部门下负责人角色人员
                                var user = GetEntity<T_FM_USER>(e => !e.IS_DELETED && e.DEPARTMENT_ID == master.DEPARTMENT_ID && e.Nav_ApproveRole.NAME.Contains("负责人"));
                                if (user != null)
                                {
                                    masterID = user.ID;
                                    masterName = user.NAME;
                                }
                            }
                        }
                        else//上报人所在部门为服务级部门
                        {
                            //当前部门下安全员角色人员
                            var user = GetEntity<T_FM_USER>(e => !e.IS_DELETED && e.DEPARTMENT_ID == master.DEPARTMENT_ID && e.Nav_ApproveRole.NAME.Contains("安全员"));
                            if (user != null)
                            {
                                masterID = user.ID;
                                masterName = user.NAME;
                            }
                            else//当前部门下负责人角色
                            {
                                user = GetEntity<T_FM_USER>(e => !e.IS_DELETED && e.DEPARTMENT_ID == master.DEPARTMENT_ID && e.Nav_ApproveRole.NAME.Contains("负责人"));
                                if (user != null)
                                {
                                    masterID = user.ID;
                                    masterName = user.NAME;
                                }
                            }
                        }
                    }
                    // When no candidate was found, the task falls back to the reporter.
                    if (masterID == Guid.Empty)
                    {
                        masterID = risk.USER_ID.Value;
                        masterName = master.NAME;
                    }
                    // The to-do is keyed to the content record (entity.ID), and its deadline comes
                    // from the 手动隐患上报提醒完善 task type starting now. entity.ORG_ID must have a value
                    // here.
                    taskMaster = NotificationTaskService.InsertUserNoticeTaskModel("手动隐患上报-信息完善", entity.ID, risk.ORG_ID, masterID, masterName, DateTime.Now, NotificationTaskService.GetTaskEndTime(FMTASKTYPE.手动隐患上报提醒完善, entity.ORG_ID.Value, DateTime.Now), 0, "BS073");
                    //隐患整改上报生成代办
                    if (entity.TaskID != Guid.Empty)
                    {
                        // The rectification task that started this report is fetched through
                        // GetEntityTask with "BS072_SHOWPRINT". It is then saved alongside the new
                        // task.
                        taskEnd = NotificationTaskService.GetEntityTask(entity.TaskID, "BS072_SHOWPRINT");
                    }

                    // The log names the chosen rectifier as the single target, with the reporter
                    // as the operator.
                    listLog = OperateLogService.GetListOperateLog(OPERATEPOINT_Enums.手动上报隐患, risk.ID, risk.USER_ID.Value, null, new List<Guid>() { masterID }, new List<string>() { masterName }, risk.ORG_ID, entity.ID, null, false);
                }

                // The state has already been copied to risk.SUBMIT_STATUS, so it is cleared on the
                // content entity before saving.
                entity.RiskContentState = null;
                // Every change is staged with the NoCommit methods inside one UnifiedCommit call,
                // so parent, content, files, tasks and logs are written together.
                UnifiedCommit(() =>
                {
                    if (risk != null)
                        UpdateEntityNoCommit(risk);

                    if (entity != null)
                        UpdateEntityNoCommit(entity);

                    if (files != null && files.Any())
                        BantchSaveEntityNoCommit(files);

                    if (taskMaster != null)
                        UpdateEntityNoCommit(taskMaster);

                    if (taskEnd != null)
                        UpdateEntityNoCommit(taskEnd);

                    if (listLog != null && listLog.Count() > 0)
                    {
                        BantchSaveEntityNoCommit(listLog);
                    }
                });

                return true;
            });
        }

        /// <summary>
        ///加载组织树负责人
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetDpartMentMasterInfo")]
        public PagedActionResult<T_FM_DEPARTMENT> GetDpartMentMasterInfo([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_FM_DEPARTMENT>((result) =>
            {
                // Only non-deleted departments with ENABLE_STATUS 0 in the requested org are
                // listed.
                Expression<Func<T_FM_DEPARTMENT, bool>> filter = e => !e.IS_DELETED && e.ENABLE_STATUS == 0 && e.ORG_ID == pageFilter.OrgId;
                var orderData = GetOrderPageEntities(filter, pageFilter, nameof(T_FM_DEPARTMENT.Nav_User));
                var entities = GetEntities(filter, pageFilter, nameof(T_FM_DEPARTMENT.Nav_User));
                // The total is counted before paging, so it reflects all matching departments, not
                // just the page.
                result.TotalCount = entities.Count();
                if (result.TotalCount > 0)
                {
                    // Paging is by name. For example, PageIndex 2 with Limit 10 skips the first 10
                    // and takes the next 10.
                    var listDps = entities.OrderBy(e => e.NAME).Skip((pageFilter.PageIndex - 1) * pageFilter.Limit).Take(pageFilter.Limit);
                    List<Guid> listDepID = new List<Guid>();

                    // Only departments on this page with no assigned head are looked up, and the
                    // result fills Nav_User in memory only.
                    listDepID = listDps.Where(e => e.USER_ID == null).Select(x => x.ID).ToList();
                    if (listDepID != null && listDepID.Any())
                    {
                        listDepID = listDepID.Distinct().ToList();
                        IEnumerable<T_PF_APPROVAL_ROLE> approveRoleList = GetEntities<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("负责人"));
                        var listRoleID = approveRoleList.Select(e => e.ID);
                        if (listRoleID != null && listRoleID.Any())
                        {
                            // The first user found whose approval role name contains 负责人 becomes
                            // the department's shown head.
                            var listUser = GetEntities<T_FM_USER>(e => listDepID.Contains(e.DEPARTMENT_ID.Value) && e.APPROVE_ROLE_ID.HasValue && listRoleID.Contains(e.APPROVE_ROLE_ID.Value));
                            foreach (var item in listDps)
                            {
                                if (item.USER_ID == null)
                                {
                                    T_FM_USER user = null;
                                    user = listUser.FirstOrDefault(x => x.DEPARTMENT_ID == item.ID);
                                    if (user != null)
                                        item.Nav_User = user;
                                }
                            }
                        }
                    }
                    // The parent departments of this page's rows are loaded. For these, the user
                    // shown is one with a 安全员 role, not the head.
                    listDepID = listDps.Where(e => e.PARENT_ID.HasValue).Select(x => x.PARENT_ID.Value).ToList();
                    if (listDepID != null && listDepID.Any())
                    {
                        listDepID = listDepID.Distinct().ToList();
                        // Parents are loaded without the deleted or enabled filter applied to the
                        // page.
                        var listParent = GetEntities<T_FM_DEPARTMENT>(e => listDepID.Contains(e.ID));
                        IEnumerable<T_PF_APPROVAL_ROLE> approveRoleList = GetEntities<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("安全员"));
                        if (approveRoleList != null && approveRoleList.Any())
                        {
                            var listRoleID = approveRoleList.Select(e => e.ID);
                            var listUser = GetEntities<T_FM_USER>(e => listDepID.Contains(e.DEPARTMENT_ID.Value) && e.APPROVE_ROLE_ID.HasValue && listRoleID.Contains(e.APPROVE_ROLE_ID.Value));
                            foreach (var item in listParent)
                            {
                                T_FM_USER user = null;
                                user = listUser.FirstOrDefault(x => x.DEPARTMENT_ID == item.ID);
                                if (user != null)
                                    item.Nav_User = user;
                            }
                        }

                        foreach (var item in listDps)
                        {
                            if (item.PARENT_ID.HasValue)
                            {
                                // Nav_Parent stays null when the parent ID did not match any
                                // loaded department.
                                item.Nav_Parent = listParent.FirstOrDefault(e => e.ID == item.PARENT_ID.Value);
                            }
                        }
                    }
                    result.Data = listDps;
                }
            });
        }

        /// <summary>
        /// 分页动态排查问题
        /// </summary>
        [HttpPost]
        [Route("OrderPagedQuestion")]
        public PagedActionResult<T_BS_CHECK_QUESTION> OrderPagedQuestion([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_QUESTION>((result) =>
            {
                // No filter expression is passed, so paging and ordering come entirely from
                // pageFilter.
                var pageData = GetOrderPageEntities<T_BS_CHECK_QUESTION>(null, pageFilter, null) as PagedActionResult<T_BS_CHECK_QUESTION>;
                if (pageData.TotalCount > 0)
                {
                    // Request type 2 asks for readable level text to be added to each question.
                    int type = DataHelper.GetRequestType(HttpContext.Request.Headers);
                    foreach (var question in pageData.Data)
                    {
                        // The deadline is the end of the last allowed day. If GetDealyDays returns
                        // 3, days is 4, and today 00:00 plus 4 days minus one second gives
                        // 23:59:59 three days from today.
                        int days = GetDealyDays((int)question.QUESTION_LEVEL) + 1;
                        question.LastDateSystem = DateTime.Now.Date.AddDays(days).AddSeconds(-1);
                        if (type == 2)
                        {
                            // Level 0 gets no display text; only positive levels are described.
                            if ((int)question.QUESTION_LEVEL > 0)
                            {
                                question.QUESTION_LEVEL_SHOW = question.QUESTION_LEVEL.GetDescription();
                            }
                        }
                    };
                }
                result.Data = pageData.Data;
                result.TotalCount = pageData.TotalCount;
            });
        }

    }
}

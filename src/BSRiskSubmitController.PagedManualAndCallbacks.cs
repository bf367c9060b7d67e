/*
 * Serves paged lists of risk submission headers, their content lines and their handling details,
 * saves manual hazard submissions, and receives approval callbacks for the rectification notice
 * and deal report. OrderPaged drops deleted headers and can narrow by submit type taken from the
 * menu parameter, then fills in creator names with a single user query. FullUpdateUser checks the
 * submission and, when its status is 完善, links the attachments to the one content line and creates
 * a to-do task for a handler chosen by department role. It saves the header, files, content lines,
 * file links and task in one unified commit. The callbacks send approvals with STATUS 0 to
 * SubNoticeRejected or RiskDealAppBackModify, and pass all others to
 * ApproveCallBackService.CallBackNew with their own route string.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.BaseData.Services;
using NORNEZA.BS.Services.Flow;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 手动隐患上报表 控制器类
    /// 主要用作增删改查操作
    /// </summary>
    public partial class BSRiskSubmitController : AuthorizeApiController<MS.Domain.Entities.BS.T_BS_RISK_SUBMIT>
    {
        #region Action
        /// <summary>
        /// 分页获取数据
        /// </summary>
        /// <param name="pageFilter">分页参数</param>
        /// <returns>分页结果实体</returns>
        [HttpPost]
        [Route("OrderPaged")]
        public PagedActionResult<MS.Domain.Entities.BS.T_BS_RISK_SUBMIT> OrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            //分页参数对象
            return SafeGetPagedData(result =>
            {
                // Base predicate excludes soft-deleted headers, and any type filter is ANDed onto
                // it.
                Expression<Func<T_BS_RISK_SUBMIT, bool>> where = e => !e.IS_DELETED;
                //处理菜单参数
                var parmType = 0;
                // The menu parameter is read as "SUBMIT_TYPE=n": for "SUBMIT_TYPE=2", Split('=')
                // gives ["SUBMIT_TYPE","2"], so parmType becomes 2 and only rows with SUBMIT_TYPE
                // 2 are returned.
                if (!string.IsNullOrEmpty(pageFilter.MenuParameter) && pageFilter.MenuParameter.Contains("SUBMIT_TYPE"))
                {
                    // A missing '=' or a non-numeric value throws inside the try, the exception is
                    // swallowed, and the query runs without the type filter.
                    try
                    {
                        var menuType = pageFilter.MenuParameter.Split('=')[1];
                        parmType = int.Parse(menuType);
                        where = where.And(e =>e.SUBMIT_TYPE == parmType);
                    }
                    catch
                    { }
                }

                // The menu parameter has been used up here, so it is cleared before pageFilter is
                // handed to GetOrderPageEntities.
                pageFilter.MenuParameter= null;
                //执行分页扩展方法
                var pageResult = GetOrderPageEntities(where, pageFilter);

                // On an empty page there are no creators to resolve, so the lookup is skipped.
                if (pageResult.TotalCount > 0)
                {
                    // Only the creators on the current page are collected, de-duplicated, so a
                    // single user query covers the whole page.
                    var listCreateID = pageResult.Data.Where(e => e.CREATER_ID.HasValue).Select(e => e.CREATER_ID.Value).Distinct();
                    if (listCreateID != null && listCreateID.Any())
                    {
                        // One query loads every needed user, and each row below is matched in
                        // memory instead of with a query per row.
                        var users = GetEntities<T_FM_USER>(e => listCreateID.Contains(e.ID));
                        foreach (var item in pageResult.Data)
                        {
                            if (!item.CREATER_ID.HasValue)
                                continue;
                            // If no user matches the creator ID, CREATE_NAME is set to null.
                            item.CREATE_NAME = users.FirstOrDefault(e => e.ID == item.CREATER_ID.Value)?.NAME;
                        }
                    }
                }
                result.Data = pageResult.Data;
                result.TotalCount = pageResult.TotalCount;
            });
        }


        /// <summary>
        /// 分页获取数据
        /// </summary>
        /// <param name="pageFilter">分页参数</param>
        /// <returns>分页结果实体</returns>
        [HttpPost]
        [Route("ContentOrderPaged")]
        public PagedActionResult<MS.Domain.Entities.BS.T_BS_RISK_SUBMIT_CONTENT> ContentOrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            //分页参数对象
            return SafeGetPagedData<MS.Domain.Entities.BS.T_BS_RISK_SUBMIT_CONTENT>(result =>
            {
                // An always-true predicate adds no condition of its own, so the result depends
                // only on pageFilter; the ITEM member name is passed as the extra argument.
                var where = PredicateExtensionses.True<T_BS_RISK_SUBMIT_CONTENT>();
                //执行分页扩展方法
                var pageResult = GetOrderPageEntities(where, pageFilter, nameof(T_BS_RISK_SUBMIT_CONTENT.ITEM));
                result.Data = pageResult.Data;
                result.TotalCount = pageResult.TotalCount;
            });
        }

        /// <summary>
        /// 分页获取隐患处理明细
        /// </summary>
        /// <param name="pageFilter">分页参数</param>
        /// <returns>分页结果实体</returns>
        [HttpPost]
        [Route("ContentDetailOrderPaged")]
        public PagedActionResult<MS.Domain.Entities.BS.T_BS_RISK_SUBMIT_CONTENT_DEAL> ContentDetailOrderPaged([FromBody] KeywordPageFilter pageFilter)
        {
            //分页参数对象
            return SafeGetPagedData<MS.Domain.Entities.BS.T_BS_RISK_SUBMIT_CONTENT_DEAL>(result =>
            {
                // Same as the content query but without the extra member argument.
                var where = PredicateExtensionses.True<T_BS_RISK_SUBMIT_CONTENT_DEAL>();
                //执行分页扩展方法
                var pageResult = GetOrderPageEntities(where, pageFilter);
                result.Data = pageResult.Data;
                result.TotalCount = pageResult.TotalCount;
            });
        }

        /// <summary>
        /// 更新或者插入数据
        /// </summary>
        /// <param name="entity">实体类对象</param>
        /// <returns></returns>
        [HttpPost]
        [Route("FullUpdateUser")]
        public JsonActionResult<bool> FullUpdateUser([FromBody] MS.Domain.Entities.BS.T_BS_RISK_SUBMIT entity)
        {
            return SafeExecute(() =>
            {
                //提交记录自动拼接
                if (string.IsNullOrEmpty(entity.CODE))
                {
                    // A blank CODE becomes "SDSB" followed by the twelve-digit yyyyMMddHHmm
                    // timestamp of the current minute.
                    entity.CODE = "SDSB"+DateTime.Now.ToString("yyyyMMddHHmm");
                }
                //附件
                var files = entity.Nav_Files;
                // Attachments are detached from the header and saved separately inside the unified
                // commit below.
                entity.Nav_Files = null;

                List<T_BS_RISK_SUBMIT_CONTENT_FILE> listFile = null;
                //明细
                var listRiskSubminContentl = entity.Nav_ListRiskSubmitContent;
                // Content lines are detached the same way and saved as their own batch.
                entity.Nav_ListRiskSubmitContent = null;

                //验证
                if (listRiskSubminContentl == null || listRiskSubminContentl.Count < 1)
                {
                    // A submission must carry at least one content line.
                    throw new Exception("隐患上报明细不能为空！");
                }
                if(listRiskSubminContentl.Count > 1)
                {
                    // Together with the check above, this leaves exactly one content line, which
                    // is why index 0 is used later for file links.
                    throw new Exception("手动隐患上报每次只能上报一个隐患！");
                }
                // Completeness checks, file linking and task creation apply only when the status
                // is 完善; other statuses are saved without them.
                if (entity.SUBMIT_STATUS == (int)MS.Domain.Enums.BS_RISK_SubmitStatus.完善)
                {
                    if(entity.CHECK_TYPE_ID == null)
                    {
                        throw new Exception("请选择检查类型！");
                    }
                    if (entity.CHECK_TYPE_LEVEL_ID == null)
                    {
                        throw new Exception("请选择检查层级！");
                    }
                    // Only a null list is rejected; an empty attachment list passes here but
                    // produces no file links below.
                    if (files == null)
                    {
                        throw new Exception("请上传附件，手动上报必须上传附件！");
                    }
                    for (int i = 0; i < listRiskSubminContentl.Count; i++)
                    {
                        if (listRiskSubminContentl[i].RISK_AREA_ID == null)
                        {
                            // Row numbers in the messages are 1-based, so the first line is
                            // reported as row 1.
                            throw new Exception($"行【{i + 1}】检查区域不能为空！");
                        }
                        if (string.IsNullOrEmpty(listRiskSubminContentl[i].ADDRESS))
                        {
                            throw new Exception($"行【{i + 1}】隐患地点不能为空！");
                        }
                        if (string.IsNullOrEmpty(listRiskSubminContentl[i].CHECKCONTENT))
                        {
                            throw new Exception($"行【{i + 1}】检查内容不能为空！");
                        }
                        if (string.IsNullOrEmpty(listRiskSubminContentl[i].DESCREPTION))
                        {
                            throw new Exception($"行【{i + 1}】检查问题不能为空！");
                        }
                    }
                    // After the checks above the count is always 1, so this condition depends on
                    // the attachment list being non-empty.
                    if(listRiskSubminContentl.Count == 1 && files != null && files.Any())
                    {
                        //附件关联隐患
                        listFile = new List<T_BS_RISK_SUBMIT_CONTENT_FILE>();
                        foreach (var item in files)
                        {
                            // Each header attachment is copied into a content-level file record
                            // with a new ID, pointing at the single content line and keeping the
                            // source's organisation, flow and audit fields.
                            listFile.Add(new T_BS_RISK_SUBMIT_CONTENT_FILE
                            {
                                ID = Guid.NewGuid(),
                                RISK_SUBMIT_ID=item.RISK_SUBMIT_ID,
                                RISK_SUBMIT_CONTENT_ID=listRiskSubminContentl[0].ID,
                                IMG_FILE_ID=item.IMG_FILE_ID,
                                IS_DELETED=false,
                                ORG_ID=item.ORG_ID,
                                ENTITY_ORG_TPYE=item.ENTITY_ORG_TPYE,
                                FORM_ID=item.FORM_ID,
                                FLOW_STATUS=item.FLOW_STATUS,
                                FLOW_SEND_STATUS=item.FLOW_SEND_STATUS,
                                FLOW_ID=item.FLOW_ID,
                                CREATE_TIME=item.CREATE_TIME,
                                MODIFY_TIME=item.MODIFY_TIME,
                                CREATER_ID=item.CREATER_ID,
                                MODIFIER_ID=item.MODIFIER_ID
                            });
                        }
                    }
                }
                //其它参数赋值
                entity.SUBMIT_TYPE = (int)MS.Domain.Enums.SUBMIT_TYPE.手动上报;
                // An unset check time defaults to the current time.
                if (entity.CHECKTIME == null)
                    entity.CHECKTIME = DateTime.Now;
                // The submitter is always the current session user, whatever the client sent.
                entity.USER_ID = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID;
                if (entity.DEPARTMENT_ID == null)
                {
                    //手机端查看区域会用到部门字段，这里为空时，取当前人默认部门
                    entity.DEPARTMENT_ID = GetEntity<T_FM_USER>(entity.USER_ID.Value).DEPARTMENT_ID;
                }


                // Stays null unless the status is 完善, and the commit below then saves no task.
                T_FM_NOTIFICATION_TASK taskMaster = null;
                //待办
                if (entity.SUBMIT_STATUS == (int)MS.Domain.Enums.BS_RISK_SubmitStatus.完善)
                {
                    //整改责任人加入待办

                    Guid dealUserId = Guid.Empty;
                    string dealUserName = string.Empty;
                    //检查人
                    var user = GetEntity<T_FM_USER>((Guid)entity.USER_ID, new string[] { "Nav_Department" });
                    // If the submitter is recorded as the department's head (its USER_ID), the
                    // submitter handles the task.
                    if (user.Nav_Department.USER_ID.HasValue && user.Nav_Department.USER_ID.Value == entity.USER_ID.Value)
                    {
                        dealUserId = entity.USER_ID.Value;
                        dealUserName = user.NAME;
                    }
                    else
                    {
                        // In a team-type department the team head handles it; without one, a user
                        // in the same department whose approval role name contains 负责人 is used.
                        if (user.Nav_Department.DEPARTMENT_TYPE == (int)MS.Domain.Enums.FMDepartmentTypeEnum.Team)
                        {
                            if (user.Nav_Department.USER_ID != null)
                            {
                                dealUserId = user.Nav_Department.USER_ID.Value;
                                dealUserName = GetEntity<T_FM_USER>(dealUserId)?.NAME;
                            }
                            else
                            {
                                //无班组长
                                var usertemp = GetEntity<T_FM_USER>(e => !e.IS_DELETED && e.DEPARTMENT_ID == user.DEPARTMENT_ID && e.Nav_ApproveRole.NAME.Contains("负责人"));
                                if (usertemp != null)
                                {
                                    dealUserId = usertemp.ID;
                                    dealUserName = usertemp.NAME;
                                }
                            }
                        }
                        else
                        {
                            // In other department types a user whose approval role name contains
                            // 安全员 is preferred, then one containing 负责人.
                            var usertemp = GetEntity<T_FM_USER>(e => !e.IS_DELETED && e.DEPARTMENT_ID == user.DEPARTMENT_ID && e.Nav_ApproveRole.NAME.Contains("安全员"));
                            if (usertemp != null)
                            {
                                dealUserId = usertemp.ID;
                                dealUserName = usertemp.NAME;
                            }
                            else 
                            {
                                //无安全员
                                var usertemp2 = GetEntity<T_FM_USER>(e => !e.IS_DELETED && e.DEPARTMENT_ID == user.DEPARTMENT_ID && e.Nav_ApproveRole.NAME.Contains("负责人"));
                                if (usertemp2 != null)
                                {
                                    dealUserId = usertemp2.ID;
                                    dealUserName = usertemp2.NAME;
                                }
                            }
                        }
                    }
                    // If no handler was found by role, the task falls back to the submitter.
                    if (dealUserId == Guid.Empty)
                    {
                        dealUserId = entity.USER_ID.Value;
                        dealUserName = user.NAME;
                    }
                    // The deadline is derived from the BSActiveRectification task type and the
                    // submission's organisation, counted from now.
                    var endTime = NotificationTaskService.GetTaskEndTime(FMTASKTYPE.BSActiveRectification, (Guid)entity.ORG_ID, DateTime.Now);

                    // The task carries code BS061 and uses the submission ID as its master, so it
                    // can be traced back to this record.
                    taskMaster = NotificationTaskService.InsertUserNoticeTaskModel("手动隐患上报-信息完善", entity.ID, entity.ORG_ID, dealUserId, dealUserName, DateTime.Now, endTime, 0, "BS061");
                }
                
                //批量提交
                UnifiedCommit(() =>
                {
                    // The header is saved first, then attachments, content lines, file links and
                    // task, all in one commit so they succeed or fail together.
                    if (entity != null)
                        UpdateEntityNoCommit(entity);
                    //附件
                    if (files != null && files.Any())
                        BantchSaveEntityNoCommit(files);
                    //明细
                    if (listRiskSubminContentl != null && listRiskSubminContentl.Any())
                        BantchSaveEntityNoCommit(listRiskSubminContentl);
                    //附件
                    if(listFile!=null&&listFile.Any())
                        BantchSaveEntityNoCommit(listFile);

                    // The task is saved with UpdateEntityNoCommit, the same call used for the
                    // header.
                    if(taskMaster!=null)
                        UpdateEntityNoCommit(taskMaster);
                });
                // Validation failures throw before this point, and SafeExecute reports them
                // instead of returning true.
                return true;
            });
        }
        #endregion
        #region 通知书回调
        /// <summary>
        ///09事故隐患整改通知书 
        /// </summary>
        /// <param name="entity">T_PF_APPROVE实体类对象</param>
        /// <returns></returns>
        [HttpPost]
        [Route("NoticeNew")]
        public JsonActionResult<bool> NoticeNew([FromBody] NORNEZA.BaseData.Domain.Entities.T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // STATUS 0 is sent to SubNoticeRejected; any other status goes to CallBackNew with
                // this action's route string.
                return entity.STATUS == 0 ? SubNoticeRejected(entity) : ApproveCallBackService.CallBackNew("BS/BSRiskSubmit/NoticeNew", entity, true);
            });
        }


        /// <summary>
        ///09事故隐患整改通知书 回调
        /// </summary>
        /// <param name="entity">T_PF_APPROVE实体类对象</param>
        /// <returns></returns>
        [HttpPost]
        [Route("DealEndNew")]
        public JsonActionResult<bool> DealEndNew([FromBody] NORNEZA.BaseData.Domain.Entities.T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // Same split as NoticeNew, with STATUS 0 sent to RiskDealAppBackModify.
                return entity.STATUS == 0 ? RiskDealAppBackModify(entity) : ApproveCallBackService.CallBackNew("BS/BSRiskSubmit/DealEndNew", entity, true);
            });
        }

        /// <summary>
        ///09事故隐患整改通知书 回调，抄送
        /// </summary>
        /// <param name="entity">T_PF_APPROVE实体类对象</param>
        /// <returns></returns>
        [HttpPost]
        [Route("NoticeBack")]
        public JsonActionResult<bool> NoticeBack([FromBody] NORNEZA.BaseData.Domain.Entities.T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // CallBackNew runs the extra lambda with the base model and flow object, which is
                // used here to tidy up carbon-copy tasks.
                return ApproveCallBackService.CallBackNew("BS/BSRiskSubmit/NoticeBack", entity, true, (baseModel, flowObject) =>
                {
                    //删除历史数据
                    if (baseModel.FORM_ID != null)
                    {
                        // The CC users kept are those not flagged as to-do tasks; when flowObject
                        // is null the list is empty, so every matching BS062 task for the form is
                        // removed.
                        var listCcUserID = flowObject != null ? ((ShowObjectFlow)flowObject).CCMans.Where(ee => !ee.IsToDoTask).Select(ee => ee.UserId).ToList() : new List<Guid>();
                        // Selects live BS062 tasks for this form whose user is not in the kept CC
                        // list.
                        var deleteList = GetEntities<T_FM_NOTIFICATION_TASK>(e => !e.IS_DELETED && e.MASTER_ID == baseModel.FORM_ID && !listCcUserID.Contains(e.USER_ID) && e.CODE == "BS062");
                        if (deleteList != null && deleteList.Any())
                        {
                            foreach (var item in deleteList)
                            {
                                // Tasks are soft-deleted by flag rather than removed, then saved
                                // as one batch.
                                item.IS_DELETED = true;
                            }
                            BantchSaveEntity(deleteList);
                        }
                    }
                }); 
            });
        }

        /// <summary>
        ///09现场隐患治理和应急处置结果报告表 回调
        /// </summary>
        /// <param name="entity">T_PF_APPROVE实体类对象</param>
        /// <returns></returns>
        [HttpPost]
        [Route("DealBack")]
        public JsonActionResult<bool> DealBack([FromBody] NORNEZA.BaseData.Domain.Entities.T_PF_APPROVE entity)
        {
            return SafeExecute(() =>
            {
                // No status branching or extra handling; the whole callback is left to CallBackNew
                // with this route string.
                return ApproveCallBackService.CallBackNew("BS/BSRiskSubmit/DealBack", entity, true);
            });
        }
        #endregion
    }
}

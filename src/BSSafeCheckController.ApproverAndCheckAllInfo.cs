/*
 * Assigns a concrete approver to each step of an approval template by role and department, and
 * assembles one safety check record for display. GetAPPROVE_USER_ID writes user IDs into the
 * passed detail list in place. It first fills steps whose role has DEPARTMENT_TYPE 3 from any
 * department, then searches the given department, recursing up through parent departments until
 * every step has a user or the top department is reached. GetCheckAllInfo loads a T_BS_SAFE_CHECK
 * with its navigation collections, fills enum description fields and sorts the child lists before
 * returning it.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        #region
        /// <summary>
        /// 获取审批流信息-
        /// </summary>
        /// <param name="listApproveDetail"></param>
        /// <returns></returns>
        [NonAction]
        public bool GetAPPROVE_USER_ID(List<T_PF_APPROVE_TEMP_DETAIL> listApproveDetail,Guid? DepartmentID, ref string Msg,bool isSpecial=true)
        {
            // A null or empty list fails at once with a message, and nothing is assigned.
            if(listApproveDetail==null|| listApproveDetail.Count < 1)
            {
                Msg = "审批流信息为空";
                return false;
            }

            #region 特殊处理隐患审批特殊人员角色
            //直线经理需要直接找到当前人部门的上一级部门对应岗位的人员，则独立将这个岗位的人员提出来进行查询
            if (isSpecial)
            {
                // Cleared so that the recursive calls for parent departments skip this
                // cross-department lookup; it runs at most once per top-level call.
                isSpecial = false;
                List<Guid> listRoleID = new List<Guid>();
                foreach (var item in listApproveDetail)
                {
                    // Nav_ApproveRole is dereferenced for every step that has a role, so it must
                    // be loaded; steps that already have a default user are left untouched.
                    if (item.APPROVE_ROLE_ID != null && item.Nav_ApproveRole.DEPARTMENT_TYPE == 3 && item.DEFAULT_APPROVE_USER_ID == null)
                    {
                        listRoleID.Add((Guid)item.APPROVE_ROLE_ID);
                    }
                }
                if (listRoleID.Count > 0)
                {

                    T_FM_USER userM = null;
                    // One query covers all collected roles regardless of department; for each step
                    // the first user returned with the matching role is taken.
                    var allUserList = GetEntities<T_FM_USER>(e => e.APPROVE_ROLE_ID != null && listRoleID.Contains((Guid)e.APPROVE_ROLE_ID)); //拿到所有用户
                    if (allUserList.Any())
                    {
                        foreach (var item in listApproveDetail)
                        {
                            if (item.APPROVE_ROLE_ID != null && item.Nav_ApproveRole.DEPARTMENT_TYPE == 3 && item.DEFAULT_APPROVE_USER_ID == null)
                            {
                                userM = allUserList.FirstOrDefault(e => e.APPROVE_ROLE_ID == item.APPROVE_ROLE_ID);
                                if (userM != null)
                                {
                                    item.DEFAULT_APPROVE_USER_ID = userM.ID;
                                }
                            }
                        }
                    }

                }

            }

            #endregion

            // Only enabled steps (ENABLE_STATUS 0) that still lack a user contribute roles to this
            // department-scoped query.
            var listAPPROVE_ROLE_ID = listApproveDetail.Where(e => !e.DEFAULT_APPROVE_USER_ID.HasValue && e.ENABLE_STATUS == 0).Select(e => e.APPROVE_ROLE_ID).ToList();
            ////获取部门上级岗位信息
            var allUsers = GetEntities<T_FM_USER>(e => e.DEPARTMENT_ID == DepartmentID && e.APPROVE_ROLE_ID != null && listAPPROVE_ROLE_ID.Contains(e.APPROVE_ROLE_ID.Value));
            if (allUsers.Any() && allUsers.Count() > 0 )
            {
                T_FM_USER user = null;
                for (int i = 0; i < listApproveDetail.Count; i++)
                {
                    if (listApproveDetail[i].DEFAULT_APPROVE_USER_ID == null)
                    {
                        // Unlike the DEPARTMENT_TYPE 3 pass, this step never picks the current
                        // session user. If that user is the only holder of the role here, the step
                        // stays open and the search moves to the parent department.
                        user = allUsers.FirstOrDefault(e => e.APPROVE_ROLE_ID == listApproveDetail[i].APPROVE_ROLE_ID&& e.ID != Infrastructure.Api.AppContext.CurrentSession.UserID);
                        if (user != null)
                        {
                            listApproveDetail[i].DEFAULT_APPROVE_USER_ID = user.ID;
                        }
                    }
                }
            }
            
            // This check covers every step, whatever its ENABLE_STATUS, so any unfilled step
            // triggers the climb.
            if(listApproveDetail.FirstOrDefault(e=>e.DEFAULT_APPROVE_USER_ID == null) != null)
            {
                var DepEntity = GetEntity<T_FM_DEPARTMENT>(e => e.ID == DepartmentID);
                //如果没有找到用户，则继续去上级部门找 部门上一级不存在就不再找（省级公司的都没有了）弹出提示
                if (DepEntity.PARENT_ID != null)
                {
                    // The same list is passed on, so assignments accumulate across levels.
                    // Example: a step's role has no holder in department D, so the call recurses
                    // with D's parent P, where a holder is found and the call returns true.
                    return GetAPPROVE_USER_ID(listApproveDetail, DepEntity.PARENT_ID,ref Msg,isSpecial);
                }
                else
                {
                    // Reached at the top department. For unfilled steps NUM 2 "A" and NUM 3 "B",
                    // the message becomes "审批流【2A】为获取到审批人员,【3B】为获取到审批人员".
                    Msg = "";
                    for (int i = 0; i < listApproveDetail.Count; i++)
                    {
                        if (listApproveDetail[i].DEFAULT_APPROVE_USER_ID == null)
                            Msg += (Msg == "" ? "审批流" : ",") + "【" + listApproveDetail[i].NUM + listApproveDetail[i].NAME + "】为获取到审批人员";
                    }
                    return false;
                }
            }
            else
            {
                //返回审批人
                return true;
            }
            return false;

        }
        #endregion

        #region 根据id和审核项目获取安全检查内容
        [HttpPost]
        [Route("GetCheckAllInfo")]
        public JsonActionResult<T_BS_SAFE_CHECK> GetCheckAllInfo([FromBody] KeywordFilter filter)
        {
            return SafeExecute(()=> {

                // The filter decides which record is loaded and which navigation collections come
                // with it; the code below assumes a record is found.
                var model = GetEntity<T_BS_SAFE_CHECK>(null,filter);


                // CHECKOBJECT is read as a BSMineTypeEnum value to produce its display text.
                model.CHECKOBJECT_DESCRIPTION = ((BSMineTypeEnum)model.CHECKOBJECT).GetDescription();

                if (model.Nav_ListSafeCheckDetail != null && model.Nav_ListSafeCheckDetail.Any())
                {
                    model.Nav_ListSafeCheckDetail = model.Nav_ListSafeCheckDetail.OrderBy(e => e.ROW_NO).ToList();
                }
            
                if (model.Nav_ListSafeCheckDetail != null)
                foreach (var sItem in model.Nav_ListSafeCheckDetail)
                {
                    // Descriptions are only set for details with a result above 0; a null or 0
                    // QUESTION_LEVEL yields an empty string.
                    if (sItem.CHECKRESULT != null && sItem.CHECKRESULT > 0)
                    {
                        sItem.CHECKRESULT_DESCRIPTION = ((CHECKRESULTEnum)sItem.CHECKRESULT).GetDescription();
                        sItem.QUESTION_LEVEL_DESCRIPTION = sItem.QUESTION_LEVEL == null || sItem.QUESTION_LEVEL == 0 ? "" : ((BSQuestionLevelEnum)sItem.QUESTION_LEVEL).GetDescription();
                    }
                }
                if (model.Nav_ListSafeCheckDetail != null && model.Nav_ListSafeCheckDetail.Count > 0)
                {
                    foreach (var item in model.Nav_ListSafeCheckDetail)
                    {
                        if (item.Nav_ListCheckDetailUser==null)
                        {
                            continue;
                        }
                        // Each detail's checker list is ordered descending by ISMAINCHECK.
                        item.Nav_ListCheckDetailUser = item.Nav_ListCheckDetailUser.OrderByDescending(e=>e.ISMAINCHECK).ToList();
                    }
                }
                if (model.Nav_ListCheckUserSign != null && model.Nav_ListCheckUserSign.Count() > 0)
                {
                    // Signatures are returned in creation order.
                    model.Nav_ListCheckUserSign = model.Nav_ListCheckUserSign.OrderBy(e => e.CREATE_TIME).ToList();
                }
                if (model.Nav_Approve != null && model.Nav_Approve.Nav_ApproveDetails.Count > 0)
                {
                    // Both approval flows list their steps by NUM, so the client sees them in step
                    // order.
                    model.Nav_Approve.Nav_ApproveDetails = model.Nav_Approve.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();

                }
                if (model.Nav_ApproveCheckAudit != null && model.Nav_ApproveCheckAudit.Nav_ApproveDetails.Count > 0)
                {
                    model.Nav_ApproveCheckAudit.Nav_ApproveDetails = model.Nav_ApproveCheckAudit.Nav_ApproveDetails.OrderBy(e => e.NUM).ToList();

                }

                // SafeExecute wraps the returned model in the JSON result.
                return model;


            });
        }
        #endregion
    }
}

/*
 * Returns one page of enabled, non-deleted safety check records that have moved past draft. The
 * method builds one filter expression step by step, narrows it to the caller's department set
 * unless scoping is switched off, adds an ascending sort on USERID_DOPLAN, and hands the filter
 * and page settings to GetOrderPageEntities.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        #region 查询列表

        /// <summary>
        /// 检查查询记录
        /// </summary>
        [HttpPost, Route("GetPageEntities")]
        public override ActionResult<PagedActionResult<T_BS_SAFE_CHECK>> GetPageEntities([FromBody] KeywordPageFilter pageFilter)
        {
            // The delegate fills the result object that SafeGetPagedData passes in, rather than
            // returning a value.
            return SafeGetPagedData(delegate (PagedActionResult<T_BS_SAFE_CHECK> result)
            {
                // Every later condition is joined onto this base with And, so records that are
                // deleted or not enabled are always left out.
                Expression<Func<T_BS_SAFE_CHECK, bool>> expression = e => !e.IS_DELETED && e.ENABLE_STATUS == (int)BSEnableStatusEnum.Enable;
                // Scoping is on by default. It is turned off below for the admin user name or for
                // a department whose status is 2.
                var isDepartmentFiltered = true;
                //平台过来的账号理论上是不用做校验的，有些取不到账号也会报错
                if (AppContext.CurrentSession.UserName == "admin")
                {
                    isDepartmentFiltered = false;
                }
                //账号的部门
                if (isDepartmentFiltered && AppContext.CurrentSession.DepartmentID != null)
                {
                    // The cast cannot fail here because DepartmentID was checked for null in the
                    // same condition.
                    var currentDeparent = GetEntity<T_FM_DEPARTMENT>((Guid)AppContext.CurrentSession.DepartmentID);
                    if (currentDeparent != null && currentDeparent.DEPARTMENT_STATUS == 2)
                    {
                        isDepartmentFiltered = false;
                    }
                }

                // A session with no DepartmentID has no department to scope by, so it is not
                // filtered, like the platform accounts above.
                if (isDepartmentFiltered && AppContext.CurrentSession.DepartmentID != null)
                {
                    // The session's own department is put into the list first so it stays in
                    // scope. GetDepartmentIds gets the list by ref and may add to it or replace
                    // it.
                    var departmentIds = new List<Guid>() { (Guid)AppContext.CurrentSession.DepartmentID };
                    // Assumes OrgId is set when the filter applies; a null throws on the cast.
                    DepartmentService.GetDepartmentIds((Guid)pageFilter.OrgId,
                        new List<Guid>{ (Guid)AppContext.CurrentSession.DepartmentID },
                        ref departmentIds);

                    // When scoping applies, records with a null DEPARTMENTID never match.
                    expression = expression.And(e => e.DEPARTMENTID != null && departmentIds.Contains((Guid)e.DEPARTMENTID));
                }

                //发出但是未执行、执行中、验收中、退回的三种情况
                expression = expression.And(e => e.STATECHECK > STATECHECK.DRAFT);

                var userID = (Guid)AppContext.CurrentSession.UserID;


                //手动没有计划时，应该是排在最前
                pageFilter.Orders.Add(new DataOrder()
                {
                    Field = "USERID_DOPLAN",
                    Order = DbOrder.Asc
                });

                var queryResult = GetOrderPageEntities(expression, pageFilter, null);
                // The page data, total count and success flag are copied across from the query
                // result.
                result.TotalCount = queryResult.TotalCount;
                result.Data = queryResult.Data;
                result.IsSuccessful = queryResult.IsSuccessful;
            });
        }

        #endregion
    }
}

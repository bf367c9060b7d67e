/*
 * Builds one page of a combined list of safety-check records and risk-submission records, filtered
 * by the request. The same filter values are read once and then used to build two predicates, one
 * for checks and one for submissions, with the same department scoping applied to both.
 * Submissions that carry a CHECK_ID are left-joined onto their checks, and those without one
 * become rows of their own. The two row sets are merged, sorted and paged in memory. Any exception
 * is logged and returned as a failed result rather than thrown.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.ApiModel.BS;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查业务表控制器
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 获取检查汇总分页数据
        /// </summary>
        /// <param name="pageFilter">分页过滤器</param>
        /// <returns>分页结果</returns>
        [HttpGet, Route("GetSumPagedList")]
        public PagedActionResult<T_BS_SAFE_CHECK_SUM> GetSumPagedList([FromBody]JsonBody<BSSafeCheckFilter> pageFilter)
        {
            // The result starts empty, so on any exception below the caller gets an empty page
            // with TotalCount 0, marked as failed with the error message.
            PagedActionResult<T_BS_SAFE_CHECK_SUM> result = new PagedActionResult<T_BS_SAFE_CHECK_SUM>();
            try
            {
                // 安监组牨览自己的计划，组长查看部门下所有,admin查看所有
                bool isJC = true;
                // Only the account named exactly "admin" skips department scoping.
                if (AppContext.CurrentSession.UserName == "admin")
                {
                    // isJC stays true for everyone else unless the department check below clears
                    // it.
                    isJC = false;
                }
                // A department entity with DEPARTMENT_STATUS 2 also turns scoping off. If
                // GetEntity finds no department, scoping stays on.
                if (isJC && AppContext.CurrentSession.DepartmentID != null)
                {
                    T_FM_DEPARTMENT departh = GetEntity<T_FM_DEPARTMENT>(AppContext.CurrentSession.DepartmentID.Value);
                    if (departh != null && departh.DEPARTMENT_STATUS == 2)
                    {
                        isJC = false;
                    }
                }
                // departmentIds stays null whenever scoping is off, and the later department
                // filters test it as well as isJC.
                List<Guid> departmentIds = null;
                // A session with no DepartmentID has no department to scope by and is not scoped.
                if (isJC && AppContext.CurrentSession.DepartmentID != null)
                {
                    // The user's own department is seeded first and GetDepartmentIds adds the ones
                    // under it. This needs pageFilter.OrgId; if it is null while scoping is on,
                    // .Value throws and the catch returns a failed empty page.
                    departmentIds = new List<Guid> { AppContext.CurrentSession.DepartmentID.Value};
                    DepartmentService.GetDepartmentIds(pageFilter.OrgId.Value, new List<Guid>() { AppContext.CurrentSession.DepartmentID.Value }, ref departmentIds);
                }
                // An empty string or null here means the filter was not given. A rule whose value
                // is empty therefore filters nothing.
                string CODE = string.Empty;
                string CHECK_TYPE_NAME = string.Empty;
                string CHECK_TYPE_LEVEL = string.Empty;
                string CHECK_USER = string.Empty;
                DateTime? CHECK_ST = null;
                DateTime? CHECK_ET = null;
                int? stateMake = null;
                int? stateCheck = null;
                int? stateSubmit = null ;
                 
                // Top-level rules are matched by exact field name, and unknown fields are ignored.
                // If a field appears twice, the later rule overwrites the earlier value.
                if (pageFilter.FilterGroup != null)
                {
                    if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Count() > 0)
                    {
                        foreach (var rule in pageFilter.FilterGroup.Rules)
                        {
                            if (rule.Field == "CHECK_TYPE_NAME")
                            {
                                // These three assignments are not wrapped in a try, so a rule with
                                // a null Value throws here and the whole request fails through the
                                // outer catch.
                                CHECK_TYPE_NAME = rule.Value.ToString();
                            }
                            else if (rule.Field == "CHECK_TYPE_LEVEL")
                            {
                                CHECK_TYPE_LEVEL = rule.Value.ToString();
                            }
                            else if (rule.Field == "CHECK_USER")
                            {
                                CHECK_USER = rule.Value.ToString();
                            }
                            else if (rule.Field == "CHECK_ST")
                            {
                                try
                                {
                                    // A date that cannot be parsed is swallowed, so CHECK_ST keeps
                                    // whatever an earlier rule set, or stays null.
                                    CHECK_ST = Convert.ToDateTime(rule.Value.ToString());
                                }
                                catch { }
                            }
                            else if (rule.Field == "CHECK_ET")
                            {
                                try
                                {
                                    CHECK_ET = Convert.ToDateTime(rule.Value.ToString());
                                }
                                catch { }
                            }
                            else if (rule.Field == "CODE")
                            {
                                try
                                {
                                    // Unlike the name fields above, a null Value here is swallowed
                                    // by the try, so CODE stays empty and no code filter applies.
                                    CODE = rule.Value.ToString();
                                }
                                catch { }
                            }
                            else if (rule.Field == "stateMake")
                            {
                                try
                                {
                                    // A non-integer value resets stateMake to null even if an
                                    // earlier rule had set it, which drops that filter entirely.
                                    stateMake = int.Parse(rule.Value.ToString());
                                }
                                catch { stateMake = null; }
                            }
                            else if (rule.Field == "stateCheck")
                            {
                                try
                                {
                                    stateCheck = int.Parse(rule.Value.ToString());
                                }
                                catch { stateCheck = null; }
                            }
                            else if (rule.Field == "stateSubmit")
                            {
                                try
                                {
                                    stateSubmit = int.Parse(rule.Value.ToString());
                                }
                                catch { stateSubmit = null; }
                            }
                        }
                    }
                    // Nested groups are read only one level deep, and only CHECKTIME rules with >=
                    // or <= are used. They run after the top-level rules, so they override
                    // CHECK_ST and CHECK_ET. There is no try here, so a bad date fails the
                    // request.
                    if (pageFilter.FilterGroup.Groups != null && pageFilter.FilterGroup.Groups.Count() > 0)
                    {
                        foreach (var group in pageFilter.FilterGroup.Groups)
                        {
                          if(group.Rules != null && group.Rules.Count>0)
                            {

                                foreach (var rule in group.Rules)
                                {
                                    if (rule.Field == "CHECKTIME")
                                    {
                                        if (rule.Operate == FilterOperate.GreaterThanOrEqual)
                                        {
                                            CHECK_ST = Convert.ToDateTime(rule.Value.ToString());
                                        }
                                        else if (rule.Operate == FilterOperate.LessThanOrEqual)
                                        {
                                            CHECK_ET = Convert.ToDateTime(rule.Value.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                } 



                // The base check filter keeps rows that are not deleted, are enabled, and have
                // STATUSPLAN past 待完成. Every later condition is ANDed onto it.
                Expression<Func<T_BS_SAFE_CHECK, bool>> pmCheck =
                    e => e.IS_DELETED == false &&
                         e.STATUSPLAN > (int)BSStatusPlanEnum.待完成 && e.ENABLE_STATUS == (int)BSEnableStatusEnum.Enable;
                if (CODE != string.Empty)
                {
                    pmCheck = pmCheck.And(e => e.CODE.Contains(CODE));
                }
                if (CHECK_TYPE_NAME != string.Empty)
                {
                    // The CHECK_TYPE_ID null test guards the navigation, so checks with no type
                    // are excluded once a type-name filter is given.
                    pmCheck = pmCheck.And(e => e.CHECK_TYPE_ID!=null && e.Nav_CheckType.NAME.Contains(CHECK_TYPE_NAME));
                }
                if (CHECK_TYPE_LEVEL != string.Empty)
                {
                    pmCheck = pmCheck.And(e => e.CHECK_TYPE_LEVEL_ID != null && e.Nav_CheckTypeLevel.Nav_Enums.NAME.Contains(CHECK_TYPE_LEVEL));
                }
                if (CHECK_USER != string.Empty)
                {
                    // CheckUsers is matched as a substring of one text field on the check. The
                    // submission side instead matches the reporting user's NAME.
                    pmCheck = pmCheck.And(e => e.CheckUsers.Contains(CHECK_USER));
                }
                if (CHECK_ST != null)
                {
                    // On checks the date range applies to CREATE_TIME, but on submissions it
                    // applies to CHECKTIME. Both bounds are inclusive, and rows with no time are
                    // dropped once either bound is set.
                    pmCheck = pmCheck.And(e => e.CREATE_TIME != null && e.CREATE_TIME.Value >= CHECK_ST);
                }
                if (CHECK_ET != null)
                {
                    pmCheck = pmCheck.And(e => e.CREATE_TIME != null && e.CREATE_TIME.Value <= CHECK_ET);
                }
                if (isJC && departmentIds != null)
                {
                    pmCheck = pmCheck.And(e => e.DEPARTMENTID != null && departmentIds.Contains(e.DEPARTMENTID.Value));
                }
                // These stateMake codes line up with the stateMake labels built in the projection
                // further down. 10 keeps checks that would be labelled 处理中, meaning not archived
                // and with STATECHECK outside the four finished states. 20 keeps those labelled
                // 已归档. 30 keeps no checks.
                if (stateMake != null)
                {
                    if(stateMake == 0)
                    {
                        pmCheck = pmCheck.And(e => e.STATUSPLAN==stateMake);
                    }
                    else if (stateMake == 10)
                    {
                        pmCheck = pmCheck.And(e => e.STATUSPLAN > (int)BSStatusPlanEnum.待完成 && e.STATUSPLAN !=(int)BSStatusPlanEnum.已归档
                     && e.STATECHECK != STATECHECK.Checking && e.STATECHECK != STATECHECK.Checkaudit && e.STATECHECK != STATECHECK.不符合 && e.STATECHECK != STATECHECK.符合);
                    }
                    else if (stateMake == 20)
                    {
                        pmCheck = pmCheck.And(e => e.STATUSPLAN == stateMake
                     || e.STATECHECK == STATECHECK.Checking || e.STATECHECK == STATECHECK.Checkaudit || e.STATECHECK == STATECHECK.不符合 || e.STATECHECK == STATECHECK.符合);
                    }
                    else if (stateMake == 30)
                    {
                        // A constant false leaves only submissions for this request, and those are
                        // narrowed to manual reports further down.
                        pmCheck = pmCheck.And(e => false);
                    }
                    else
                    {
                        // Any other stateMake value keeps only checks past 待完成 that are not
                        // archived.
                        pmCheck = pmCheck.And(e =>  e.STATUSPLAN>(int)BSStatusPlanEnum.待完成 && e.STATUSPLAN != (int)BSStatusPlanEnum.已归档);
                    } 
                }
                if (stateCheck!=null)
                {
                    // 50 is the stateCheck code for manual reports only, so checks are emptied
                    // here and the submission side is narrowed to 手动上报.
                    if (stateCheck.Value == 50) {
                        pmCheck = pmCheck.And(e => false);
                    }else
                    {
                        try
                        {
                            // Casting an int to an enum does not throw, so any number is accepted.
                            // A value that is not defined in STATECHECK simply matches no check.
                            STATECHECK stateCheckv = (STATECHECK)stateCheck.Value;
                            pmCheck = pmCheck.And(e => (int)e.STATECHECK == (int)stateCheckv);
                        }
                        catch
                        { }
                    }
                }

                // The base submission filter keeps undeleted rows that have a SUBMIT_STATUS and
                // are either hazard-rectification submissions or manual reports already past
                // UnSubmit.
                Expression<Func<T_BS_RISK_SUBMIT, bool>> pmSubmit =
                   e => e.IS_DELETED == false &&
                   e.SUBMIT_STATUS!=null &&
                   (e.SUBMIT_TYPE == (int)SUBMIT_TYPE.隐患整改 ||
                   (e.SUBMIT_TYPE == (int)SUBMIT_TYPE.手动上报 && e.SUBMIT_STATUS.Value > (int)BS_RISK_SubmitStatus.UnSubmit));

                if (CODE != string.Empty)
                {
                    pmSubmit = pmSubmit.And(e => e.CODE.Contains(CODE));
                }
                if (CHECK_TYPE_NAME != string.Empty)
                {
                    pmSubmit = pmSubmit.And(e => e.CHECK_TYPE_ID != null && e.Nav_CheckType.NAME.Contains(CHECK_TYPE_NAME));
                }
                if (CHECK_TYPE_LEVEL != string.Empty)
                {
                    pmSubmit = pmSubmit.And(e => e.CHECK_TYPE_LEVEL_ID != null && e.Nav_CheckTypeLevel.Nav_Enums.NAME.Contains(CHECK_TYPE_LEVEL));
                }
                if (CHECK_USER != string.Empty)
                {
                    pmSubmit = pmSubmit.And(e => e.Nav_User.NAME.Contains(CHECK_USER));
                }
                if (CHECK_ST != null)
                {
                    pmSubmit = pmSubmit.And(e => e.CHECKTIME != null && e.CHECKTIME.Value >= CHECK_ST);
                }
                if (CHECK_ET != null)
                {
                    pmSubmit = pmSubmit.And(e => e.CHECKTIME != null && e.CHECKTIME.Value <= CHECK_ET);
                }
                if (isJC && departmentIds != null)
                {
                    pmSubmit = pmSubmit.And(e => e.DEPARTMENT_ID != null && departmentIds.Contains(e.DEPARTMENT_ID.Value));
                }


                // When a stateMake filter is given, submissions are limited to manual reports for
                // code 30, and to hazard-rectification submissions for every other code.
                if (stateMake != null)
                {
                    if (stateMake == 30)
                    {
                        pmSubmit = pmSubmit.And(e => e.SUBMIT_TYPE == (int)SUBMIT_TYPE.手动上报);
                    }else
                    {
                        pmSubmit = pmSubmit.And(e => e.SUBMIT_TYPE == (int)SUBMIT_TYPE.隐患整改);
                    }
                }
                // These conditions mirror the stateCheck rules for checks. Code 50 keeps only
                // manual reports, and any other code keeps only hazard-rectification submissions.
                if (stateCheck != null)
                {
                    if (stateCheck.Value == 50)
                    {
                        pmSubmit = pmSubmit.And(e => e.SUBMIT_TYPE == (int)SUBMIT_TYPE.手动上报);
                    }
                    else
                    {
                        try
                        {
                             
                            pmSubmit = pmSubmit.And(e => e.SUBMIT_TYPE == (int)SUBMIT_TYPE.隐患整改);
                        }
                        catch
                        { }
                    }
                }
                // pmTest is an in-memory filter on the joined check rows only. It is never applied
                // to the standalone submission rows built later.
                Func<T_BS_SAFE_CHECK_SUM, bool> pmTest = null;


                if (stateSubmit != null)   
                {
                    switch (stateSubmit)
                    {
                        // 待上报 keeps only joined rows that have no submission. Standalone rows
                        // still pass, restricted to hazard-rectification type by pmSubmit.
                        case (int)BS_STATUS_CHECK_SUBMIT.待上报:
                            pmSubmit = pmSubmit.And(e => e.SUBMIT_TYPE == (int)SUBMIT_TYPE.隐患整改);
                            pmTest = e => e.SUBMITID==null;
                            break;
                        // The three remaining states all require a check whose STATECHECK is 不符合
                        // with a linked submission. They differ only in the SUBMIT_STATUS range
                        // the submission must fall in.
                        case (int)BS_STATUS_CHECK_SUBMIT.待整改录入:
                            pmCheck = pmCheck.And(e => e.STATECHECK == STATECHECK.不符合);
                            pmSubmit = pmSubmit.And(e => e.SUBMIT_STATUS==null || e.SUBMIT_STATUS<(int)BS_RISK_SubmitStatus.处理中);
                            pmTest = e => e.SUBMITID != null;
                            break;
                        case (int)BS_STATUS_CHECK_SUBMIT.待确认:
                            pmCheck = pmCheck.And(e => e.STATECHECK == STATECHECK.不符合);
                            // 待确认 accepts a SUBMIT_STATUS at or above 处理中, or exactly 50, as long
                            // as it is not END.
                            pmSubmit = pmSubmit.And(e => e.SUBMIT_STATUS != null && (e.SUBMIT_STATUS.Value >= (int)BS_RISK_SubmitStatus.处理中 || e.SUBMIT_STATUS.Value == 50) && e.SUBMIT_STATUS.Value != (int)BS_RISK_SubmitStatus.END);
                            pmTest = e => e.SUBMITID != null;
                            break;
                        case (int)BS_STATUS_CHECK_SUBMIT.已归档:
                            pmCheck = pmCheck.And(e => e.STATECHECK == STATECHECK.不符合);
                            // For 已归档, the rows kept by SUBMIT_STATUS END are filtered again by
                            // their computed label further down.
                            pmSubmit = pmSubmit.And(e => e.SUBMIT_STATUS != null && e.SUBMIT_STATUS.Value == (int)BS_RISK_SubmitStatus.END);
                            pmTest = e => e.SUBMITID != null;
                            break;
                    }
                }
                
                // The include paths load the navigations that the projection reads for department,
                // type and level names.
                var listCheck = GetEntities(pmCheck,null,"Nav_Department", "Nav_CheckType",
                    "Nav_CheckTypeLevel.Nav_Enums");


                // ToList loads the submissions once, so both Where splits below read the same
                // list.
                var listSubmit = GetEntities(pmSubmit, null,      "Nav_Department",  "Nav_CheckType",  "Nav_CheckTypeLevel.Nav_Enums","Nav_User").ToList();
              
                var listSubmitLinked =listSubmit.Where(e => e.CHECK_ID != null );
                var listSubmitAlone = listSubmit.Where(e => e.CHECK_ID == null);

#pragma warning disable CS8073 // 表达式的结果从不等于 "null"
           

                // GroupJoin followed by SelectMany with DefaultIfEmpty is a left outer join. Each
                // check yields one row per linked submission, or one row with sub null if it has
                // none. For example, check A with submissions S1 and S2 gives the IDs "A_S1" and
                // "A_S2", and check B with no submission gives "B_".
                var listCheckSum = listCheck.GroupJoin(listSubmitLinked, check => (Guid?)check.ID, sub => sub.CHECK_ID, (check, temp) => new { check, temp })
                    .SelectMany(c => c.temp.DefaultIfEmpty(), (c, sub) => new T_BS_SAFE_CHECK_SUM
                    {
                        ID = string.Concat(c.check == null ? "" : c.check.ID.ToString(), "_", sub == null ? "" : sub.ID.ToString()),
                        CODE = c.check != null ? c.check.CODE : sub.CODE,
                        CHECKID = (c.check != null ? (Guid?)c.check.ID : null),
                        SUBMITID = (sub != null ? (Guid?)sub.ID : null),
                        CHECKOBJECT = (c.check != null && c.check.CHECKOBJECT != null ?(BSMineTypeEnum?) c.check.CHECKOBJECT.Value : null),
                        DEPARTMENT_NAME = (c.check != null ? c.check.Nav_Department?.NAME : sub != null ? sub.Nav_Department.NAME : ""),
                        CHECK_TYPE_NAME = (c.check != null ? c.check.Nav_CheckType?.NAME : sub != null ? sub.Nav_CheckType.NAME : ""),
                        CHECK_TYPE_LEVEL_NAME = (c.check != null ? c.check.Nav_CheckTypeLevel?.Nav_Enums?.NAME  : sub != null ? sub.Nav_CheckTypeLevel?.Nav_Enums?.NAME : ""),
                        CHECKTIME = (c.check == null ? sub==null? null:sub.CREATE_TIME: c.check.CHECKTIME),
                        CheckUsers = (c.check != null ? c.check.CheckUsers : sub != null ? sub.Nav_User?.NAME : null),

                        stateMake = (c.check != null ? (c.check.STATUSPLAN == (int)BSStatusPlanEnum.待完成 ?
                        "草稿" : (c.check.STATUSPLAN == (int)BSStatusPlanEnum.已归档 || c.check.STATECHECK == STATECHECK.Checking
                        || c.check.STATECHECK == STATECHECK.Checkaudit
                        || c.check.STATECHECK == STATECHECK.不符合
                        || c.check.STATECHECK == STATECHECK.符合) ? "已归档" : "处理中") : "手动上报"),
                        stateCheck = (c.check != null ? c.check.STATECHECK.GetDescription() : "手动上报"), 
                        stateSubmit = sub==null? c.check.STATECHECK==STATECHECK.符合?"无需整改":"": !sub.ISORDEREND ? ((!sub.SUBMIT_STATUS.HasValue ||sub.SUBMIT_STATUS.Value >= (int)BS_RISK_SubmitStatus.处理中) ? "处理中" : "草稿") : "已归档",
                        SUBMIT_TYPE = c.check != null ? SUBMIT_TYPE.隐患整改: SUBMIT_TYPE.手动上报,
                        CREATE_TIME=c.check==null? sub==null?null:sub.CREATE_TIME:c.check.CREATE_TIME,
                        Nav_Submit = sub
                    });

#pragma warning restore CS8073 // 表达式的结果从不等于 "null"


                // Func-based Where runs in memory over the joined rows.
                if (pmTest != null)
                {
                    listCheckSum = listCheckSum.Where(pmTest);  
                }

                // Each submission without a CHECK_ID becomes its own row, with ID "_" plus the
                // submission ID. Every such row is labelled 手动上报 for stateMake, stateCheck and
                // SUBMIT_TYPE, whatever the submission's own SUBMIT_TYPE is. Its stateSubmit label
                // follows the same rules as on joined rows: ISORDEREND gives 已归档, a missing status
                // or one at or above 处理中 gives 处理中, and anything else gives 草稿.
                var listSubmitAloneSum = listSubmitAlone.Select(subn => new T_BS_SAFE_CHECK_SUM
                {
                    ID = string.Concat("_", subn.ID.ToString()),
                    CODE = subn.CODE,
                    CHECKID  = null,
                    SUBMITID = subn.ID,
                    CHECKOBJECT =null,
                    DEPARTMENT_NAME = subn.Nav_Department?.NAME,
                    CHECK_TYPE_NAME = subn.Nav_CheckType?.NAME,
                    CHECK_TYPE_LEVEL_NAME = subn.Nav_CheckTypeLevel?.Nav_Enums?.NAME,
                    CHECKTIME = subn.CREATE_TIME,
                    CheckUsers =  subn.Nav_User?.NAME,
                    stateMake = "手动上报" ,
                    stateCheck = "手动上报" ,
                    stateSubmit =  !subn.ISORDEREND ? ((!subn.SUBMIT_STATUS.HasValue || subn.SUBMIT_STATUS.Value >= (int)BS_RISK_SubmitStatus.处理中) ? "处理中" : "草稿") : "已归档",
                     SUBMIT_TYPE = SUBMIT_TYPE.手动上报,
                    CREATE_TIME = subn.CREATE_TIME,
                    Nav_Submit =subn
                });
                // Joined IDs start with a check ID and standalone IDs start with "_", so the two
                // sets cannot share an ID. Whether Union removes any rows depends on how
                // T_BS_SAFE_CHECK_SUM defines equality.
                var listAllSum = listCheckSum.Union(listSubmitAloneSum);

                if (stateSubmit != null)
                {
                    if (stateSubmit == (int)BS_STATUS_CHECK_SUBMIT.已归档)
                    {
                        // This label comes from ISORDEREND rather than SUBMIT_STATUS, so an END
                        // submission that is not order-ended is removed here. The filter applies
                        // to standalone rows too.
                        listAllSum = listAllSum.Where(e => e.stateSubmit == "已归档");
                    }
                    
                }



                // Rows are sorted newest CREATE_TIME first, and rows with no CREATE_TIME sort last
                // because null compares lowest. Ties are broken by CHECKOBJECT and then by the
                // stateMake label.
                var listSorted = listAllSum.OrderByDescending(e => e.CREATE_TIME)
                    .ThenBy(e => e.CHECKOBJECT)
                    .ThenBy(e => e.stateMake).ToList();

                // PageIndex is 1-based. For example, PageIndex 3 with Limit 20 skips 40 rows and
                // takes 20. PageIndex 0 gives a negative skip, which Skip treats as 0, and Limit 0
                // gives an empty page.
                result.Data = listSorted.Skip((pageFilter.PageIndex - 1) * pageFilter.Limit)
                 .Take(pageFilter.Limit).ToList();
                // TotalCount counts all the sorted rows before paging, so the client can compute
                // the number of pages.
                result.TotalCount = listSorted.Count();

                 
      

            }
            catch (Exception ex)
            {
                // Only the exception message is logged and returned, not the stack trace.
                Logger.Error("安监", "获取分页数据出现异常：" + ex.Message);
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
            }
            // The result is returned on both paths. On failure, IsSuccessful is false and
            // ErrorMessage is set.
            return result;
        }

    }
}

/*
 * Two endpoints of the safe-check API controller: one hands a check record's inspector duties from
 * one user to another, the other returns a page of check summaries with totals. UpdateChecker
 * validates the request, the record's state and the caller. It then rewrites the old user's ID on
 * detail-user rows, confirmation records, "BS" reminder tasks and signature rows, swaps the name
 * in the record's display list, and saves all of it with a log entry inside one UnifiedCommit.
 * OrderPagedSum first screens the BSZY and USERID filters and returns an empty, successful page
 * when either is found to hold several values. Otherwise it loads the page, fetches check and
 * finished counts through GetCount_COUNTCHECK, and rebuilds Sum from the loaded totals.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.ApiModel.BS;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.Utility.Result;
using Autofac;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mime;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 更改检查人
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        [HttpPost, Route("UpdateChecker")]
        public JsonActionResult<bool> UpdateChecker([FromBody] T_BS_SAFE_CHECK_DETAIL_USER_CHANGE entity)
        {
            // All validation below throws before any entity is modified, so a rejected request
            // leaves the record, its users, tasks and signatures untouched.
            return SafeExecute(() =>
            {
                if (entity.USERID_OLD == Guid.Empty)
                {
                    throw new Exception("请选择检查人员！");
                }

                if (entity.USERID == Guid.Empty)
                {
                    throw new Exception("请选择新检查人员！");
                }

                if (entity.USERID_OLD == entity.USERID)
                {
                    throw new Exception("检查人员和新检查人员不能同一个人！");
                }

                // The caller's ID serves both for the permission check against USERID_DOPLAN and
                // as USER_ID of the log entry.
                var userID = AppContext.CurrentSession.UserID;

                var check = GetEntity<T_BS_SAFE_CHECK>(entity.ID);
                if (check == null)
                {
                    throw new Exception("获取检查记录信息失败！");
                }

                // Only records still being checked or awaiting check audit may change inspectors;
                // any other STATECHECK value is refused.
                if (check.STATECHECK != STATECHECK.Checking && check.STATECHECK != STATECHECK.Checkaudit)
                {
                    throw new Exception("该检查记录不能修改检查人员！");
                }

                // The caller passes if their user name is exactly "admin" or their ID equals the
                // record's USERID_DOPLAN; anyone else is refused.
                if (AppContext.CurrentSession.UserName != "admin" && userID != check.USERID_DOPLAN)
                {
                    throw new Exception("只有制表人和超管才能修改检查人！");
                }

                //当前检查记录的所有检查人员
                var listDetailUser = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == entity.ID && !e.IS_DELETED);

                var listUserOld = listDetailUser.Where(e => e.USER_ID == entity.USERID_OLD);
                if (listUserOld == null || listUserOld.Any() == false)
                {
                    throw new Exception("未找到该检查记录的检查人员！");
                }

                // The old user must already be one of the record's non-deleted inspectors and the
                // new one must not be, so the swap cannot list the same user twice.
                var listUserNew = listDetailUser.Where(e => e.USER_ID == entity.USERID);
                if (listUserNew != null && listUserNew.Any())
                {
                    throw new Exception("新检查人不能是本次的检查人员！");
                }

                //当前检查记录的原检查人是否做过检查确认
                var listClosed = listUserOld.Where(e => e.SAFECHECKSTATE == (int)SafeCheckDetailUserState.检查结束);
                // One finished row for the old user blocks the whole change, even if other rows of
                // theirs are still open.
                if (listClosed != null && listClosed.Any())
                {
                    throw new Exception("操作失败，该检查人员已经做过检查确认！");
                }

                // Materializing fixes the set of rows: the deferred Where filters on USER_ID ==
                // USERID_OLD, so once these rows get the new USER_ID it would no longer match them
                // and the commit below would find nothing to save.
                listUserOld = listUserOld.ToList();

                //批量替换原检查人员为新检查人员
                listUserOld.ForEach(e => {
                    e.USER_ID = entity.USERID;
                });

                //当前检查记录的所有检查确认记录
                var listRecords = GetEntities<T_BS_SAFE_CHECK_RECORD>(e => e.SAFE_CHECK_ID == entity.ID && e.USER_ID.HasValue && e.USER_ID == entity.USERID_OLD);

                //已经生成的催办提示
                List<T_FM_NOTIFICATION_TASK> listTaskRecordUserOld = null;

                if (listRecords != null && listRecords.Any())
                {
                    //批量替换原检查人员为新检查人员
                    listRecords.ForEach(e => {
                        e.USER_ID = entity.USERID;
                    });

                    // The record IDs serve as SOURCE_DATA_ID to find the old user's reminder tasks
                    // raised for these confirmation records.
                    var listRecordID = listRecords.Select(e => e.ID).ToList();

                    //检查记录的催办提示
                    listTaskRecordUserOld = GetEntities<T_FM_NOTIFICATION_TASK>(e => e.USER_ID == entity.USERID_OLD && e.SOURCE_FORMCODE.StartsWith("BS") && e.SOURCE_DATA_ID.HasValue && listRecordID.Contains(e.SOURCE_DATA_ID.Value)).ToList();
                }

                //检查记录的催办提示
                var listTask = GetEntities<T_FM_NOTIFICATION_TASK>(e => e.USER_ID == entity.USERID_OLD && e.SOURCE_FORMCODE.StartsWith("BS") && e.SOURCE_DATA_ID.HasValue && check.ID == e.SOURCE_DATA_ID.Value).ToList();

                //检查记录的催办提示
                if (listTaskRecordUserOld != null && listTaskRecordUserOld.Any())
                {
                    // Record-level tasks are merged into the check-level list, so the single loop
                    // below reassigns both; both queries match USERID_OLD and a SOURCE_FORMCODE
                    // starting with "BS".
                    listTask.AddRange(listTaskRecordUserOld);
                }

                // The two names feed the tasks' USER_NAME, the log text and the CheckUsers display
                // list.
                var UserNameOld = GetEntity<T_FM_USER>(entity.USERID_OLD).NAME;
                var UserName = GetEntity<T_FM_USER>(entity.USERID).NAME;

                //批量替换原检查人员为新检查人员
                listTask.ForEach(e => {
                    // Tasks store the user's name as well as the ID, so both are rewritten and
                    // MODIFY_TIME is stamped.
                    e.USER_ID = entity.USERID;
                    e.USER_NAME = UserName;
                    e.MODIFY_TIME = DateTime.Now;
                });

                // LOG_DATA records the check ID and both users as name plus ID, so the change can
                // be traced without the replaced rows.
                var log = new T_PF_SYS_LOG()
                {
                    ID = Guid.NewGuid(),
                    ORG_ID = check.ORG_ID,
                    LOG_TYPE = (int)SpecialLogType.检查人员变更,
                    USER_ID = userID.Value,
                    LOG_TIME = DateTime.Now,
                    LOG_TITLE = "检查记录人员替换",
                    LOG_DATA = $"T_BS_SAFE_CHECK_ID:[{check.ID.ToString()}]," +
                    $"UserOld:[{UserNameOld} {entity.USERID_OLD.ToString()}], User:[{UserName} {entity.USERID.ToString()}]"
                };

                // Only whole names in the comma-separated display list are replaced, so a name
                // that merely contains the old one stays as it is.
                if (check.CheckUsers.Contains(UserNameOld))
                {
                    // Example: CheckUsers "Zhang,Li,Zhao" with old name "Li" and new name "Wang"
                    // becomes "Zhang,Wang,Zhao"; entries are compared exactly as split, so " Li"
                    // with a space would not match.
                    check.CheckUsers = string.Join(",", check.CheckUsers.Split(',').Select(e => e == UserNameOld ? UserName : e));
                }

                // Signature rows link the user through SUSER_ID, not USER_ID, and only the old
                // user's rows on this check are moved.
                var listSign = GetEntities<T_BS_SAFE_CHECK_USERSIGN>(e => e.SAFE_CHECK_ID == check.ID && e.SUSER_ID == entity.USERID_OLD);
                if (listSign != null && listSign.Any())
                {
                    //批量替换原检查人员为新检查人员
                    listSign.ForEach(e =>
                    {
                        e.SUSER_ID = entity.USERID;
                    });
                }

                // The NoCommit updates are collected inside one UnifiedCommit call, so the user,
                // task, record, signature and log changes are saved together with the check
                // record.
                UnifiedCommit(() =>
                {
                    if (listUserOld != null && listUserOld.Any())
                        BantchUpdateEntityNoCommit(listUserOld);

                    //检查记录的催办提示
                    if (listTask != null && listTask.Any())
                        BantchUpdateEntityNoCommit(listTask);

                    if (listRecords != null && listRecords.Any())
                        BantchUpdateEntityNoCommit(listRecords);

                    if (log != null)
                        UpdateEntityNoCommit(log);

                    if (listSign != null && listSign.Any())
                        BantchUpdateEntityNoCommit(listSign);

                    // The check record is saved even when CheckUsers did not change.
                    UpdateEntityNoCommit(check);
                });

                return true;
            });
        }

        /// <summary>
        /// 安全检查动态查询(带专业汇总查询)
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>

        [HttpPost, Route("OrderPagedSum")]
        public PagedActionResult<T_BS_SAFE_CHECK_SUM> OrderPagedSum([FromBody] KeywordPageFilter pageFilter)
        {
            // The filter screen decides before any query whether the page is returned empty.
            return SafeGetPagedData<T_BS_SAFE_CHECK_SUM>(result =>
            {
                var filter = pageFilter.QueryFilter;
                var isEmptyResult = false;
                if (filter.Any())
                {
                    foreach (var item in filter)
                    {
                        // For BSZY, several values in one filter lead to an empty result instead
                        // of a query; the loop stops at the first such filter.
                        if (item.Name == "BSZY")
                        {
                            if (item.Value != null)
                            {
                                if (item.Operator == BaseFilter.LogicOperator.IN)
                                {
                                    // Example: IN with "1,2" splits into 2 parts and empties the
                                    // result; IN with "1" gives 1 and passes on.
                                    var number = item.Value.ToString().Split(',').Count();
                                    if (number != 1)
                                    {
                                        isEmptyResult = true;
                                        break;
                                    }
                                }

                                if (item.Operator == BaseFilter.LogicOperator.EQ)
                                {
                                    // Example: EQ with "[3]" parses to one item and stays EQ;
                                    // "[3,4]" parses to two, the filter is rewritten to IN with
                                    // the list, yet the result is still set empty.
                                    var listValue = JsonHelper.FromJson<List<int>>(item.Value.ToString());
                                    if (listValue != null && listValue.Count() > 1)
                                    {
                                        item.Operator = BaseFilter.LogicOperator.IN;
                                        item.Value = listValue;
                                        isEmptyResult = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // USERID follows the same rules as BSZY, with values parsed as strings
                        // instead of ints.
                        if (item.Name == "USERID")
                        {
                            if (item.Value != null)
                            {
                                if (item.Operator == BaseFilter.LogicOperator.IN)
                                {
                                    var number = item.Value.ToString().Split(',').Count();
                                    if (number != 1)
                                    {
                                        isEmptyResult = true;
                                        break;
                                    }
                                }

                                if (item.Operator == BaseFilter.LogicOperator.EQ)
                                {
                                    var listValue = JsonHelper.FromJson<List<string>>(item.Value.ToString());
                                    if (listValue != null && listValue.Count() > 1)
                                    {
                                        item.Operator = BaseFilter.LogicOperator.IN;
                                        item.Value = listValue;
                                        isEmptyResult = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The empty page has null Data, zero Total, COUNTCHECK and FINISHCONUT, a new
                // summary object as Sum, and IsSuccess true.
                if (isEmptyResult)
                {
                    T_BS_SAFE_CHECK_SUM T_BS_SAFE_CHECK_SUM = new T_BS_SAFE_CHECK_SUM();
                    result.Data = null;
                    result.Total = 0;
                    result.COUNTCHECK = 0;
                    result.FINISHCONUT = 0;
                    result.Sum = T_BS_SAFE_CHECK_SUM;
                    result.IsSuccess = true;
                }
                else
                {
                    T_BS_SAFE_CHECK_SUM T_BS_SAFE_CHECK_SUM = new T_BS_SAFE_CHECK_SUM();
                    // 解析JSON并应用分页设置
                    var queryFilters = new LogicFilter(filter);

                    // 使用EFContext中的方法获取数据
                    GetEntitiesWithReference<T_BS_SAFE_CHECK_SUM>(result, pageFilter.PageIndex, pageFilter.Limit,
                        queryFilters, true,
                        pageFilter.Orders);


                    // This is the same QueryFilter as above; no rewrite reaches this branch, since
                    // every rewrite also sets isEmptyResult.
                    var filters = pageFilter.QueryFilter;

                    if (filters.Any())
                    {
                        var countFilter = new LogicFilter(filters);

                        // With no matching rows the counts are zeroed, Sum becomes a new summary
                        // object, and the return leaves the lambda before the GetCount_COUNTCHECK
                        // call.
                        var total = GetEntityCount<T_BS_SAFE_CHECK_SUM>(countFilter);
                        if (total == 0)
                        {
                            result.COUNTCHECK = 0;
                            result.FINISHCONUT = 0;
                            result.Sum = T_BS_SAFE_CHECK_SUM;
                            return;
                        }

                        // The counts come from the raw filter list, not from the LogicFilter built
                        // for the page query.
                        var counCheckResult = GetCallFunction<CallFunctionResult<string>>("GetCount_COUNTCHECK", filters);

                        if (counCheckResult != null && counCheckResult.Success == true
                        && !string.IsNullOrEmpty(counCheckResult.Result))
                        {
                            // The result text holds two comma-separated numbers: "12,5" gives
                            // COUNTCHECK 12 and FINISHCONUT 5. Without filters neither count is
                            // set here.
                            result.COUNTCHECK = ConvertHelper.ChangeType<int>(counCheckResult.Result.Split(',')[0]);
                            result.FINISHCONUT = ConvertHelper.ChangeType<int>(counCheckResult.Result.Split(',')[1]);
                        }
                    }

                    // Sum is rebuilt from the totals loaded with the page; only the members copied
                    // below carry over, and any other member keeps what a new T_BS_SAFE_CHECK_SUM
                    // holds.
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS = result.Sum.COUNT_NUCLEUS; //总检查点数
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL = result.Sum.COUNT_NUCLEUS_NORMAL; //有效检查点数
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_TODO = result.Sum.COUNT_NUCLEUS_NORMAL_TODO; //已检查查点数
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_UNTODO = result.Sum.COUNT_NUCLEUS_NORMAL_UNTODO; //跳过检查数
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_UNTODO_BECAUSE =
                        result.Sum.COUNT_NUCLEUS_NORMAL_UNTODO_BECAUSE; //检查结果为不涉及数
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_FINE = result.Sum.COUNT_NUCLEUS_NORMAL_FINE; //检查结果为符合数
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_DANGER = result.Sum.COUNT_NUCLEUS_NORMAL_DANGER; //检查结果为隐患数
                    T_BS_SAFE_CHECK_SUM.COUNT_SMALL_RANDOM_NUCLEUS =
                        result.Sum.COUNT_SMALL_RANDOM_NUCLEUS; //不良行为检查数
                    T_BS_SAFE_CHECK_SUM.COUNT_SMALL_NORMAL_RANDOM_NUCLEUS =
                        result.Sum.COUNT_SMALL_NORMAL_RANDOM_NUCLEUS; //不良行为有效检查数
                    T_BS_SAFE_CHECK_SUM.COUNT_SMALL_RANDOM_NUCLEUS_UNTODO =
                        result.Sum.COUNT_SMALL_RANDOM_NUCLEUS_UNTODO; //不良行为-跳过
                    T_BS_SAFE_CHECK_SUM.COUNT_SMALL_RANDOM_NUCLEUS_ANGLING =
                        result.Sum.COUNT_SMALL_RANDOM_NUCLEUS_ANGLING; //不良行为-偷钓
                    T_BS_SAFE_CHECK_SUM.COUNT_SMALL_RANDOM_NUCLEUS_TODO =
                        result.Sum.COUNT_SMALL_RANDOM_NUCLEUS_TODO; //不良行为-已检查
                    T_BS_SAFE_CHECK_SUM.COUNT_SMALL_RANDOM_NUCLEUS_FINE =
                        result.Sum.COUNT_SMALL_RANDOM_NUCLEUS_FINE; //不良行为_无违规行为
                    T_BS_SAFE_CHECK_SUM.COUNT_SMALL_RANDOM_NUCLEUS_ILLEGAL =
                        result.Sum.COUNT_SMALL_RANDOM_NUCLEUS_ILLEGAL; //不良行为_有违规行为
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_PHOTO =
                        result.Sum.COUNT_NUCLEUS_NORMAL_PHOTO; //含图片数（仅正常检查点计算）
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_NOPHOTO =
                        result.Sum.COUNT_NUCLEUS_NORMAL_NOPHOTO; //无图片检查个数(不含不涉及)（仅正常检查点计算）
                    T_BS_SAFE_CHECK_SUM.COUNT_NUCLEUS_NORMAL_TODO2 =
                        result.Sum.COUNT_NUCLEUS_NORMAL_TODO2; //排名临时求和

                    // Replacing Sum makes the response carry the copied totals in place of the
                    // object the page query filled.
                    result.Sum = T_BS_SAFE_CHECK_SUM;
                }
            });
        }
    }
}

/*
 * Builds an operation-log timeline for a safety check and its linked risk submission, returned as
 * a list of log groups. OrderEntities takes an ID of a check, a submit or a submit-content record
 * and follows the links between them. It loads the stored logs and sorts them into groups at fixed
 * positions: check main steps, check delay steps, submit steps, one group per content item, and a
 * trailing wrong-content group. Each unfinished group is then padded by GetListLog with
 * placeholder entries that carry only an operate point, so the remaining steps are listed as well.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 日志接口类
    /// </summary>
    [Route("api/BS/BSOperateLog")]
    public class BSOperateLogController : AuthorizeApiController<T_BS_OPERATE_LOG>
    {
        /// <summary>
        /// 查询排序记录
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns>T_BS_OPERATE_LOG列表</returns>
        [HttpPost]
        [Route("OrderEntities")]
        public JsonActionResult<IEnumerable<List<T_BS_OPERATE_LOG>>> OrderEntities([FromBody] KeywordFilter filter)
        {
            // Returns a list of groups, not a flat list. Callers rely on positions: index 0 is the
            // check main group and index 1 is the check delay group. When a submit is resolved,
            // index 2 is the submit group, indexes from 3 hold the content groups, and the last
            // group holds wrong-content entries.
            return SafeExecute<IEnumerable<List<T_BS_OPERATE_LOG>>>(() =>
            {

                // An empty keyword gives an empty outer list and no database lookups.
                if (string.IsNullOrEmpty(filter.Keyword))
                {
                    return new List<List<T_BS_OPERATE_LOG>>();
                }
                // The keyword must be a GUID. It is tried first as a safety check, then as a risk
                // submit, then as a submit content item.
                Guid keywordID = new Guid(filter.Keyword);

                Guid? CheckID = null;
                Guid? SubmitID = null;
                Guid? SubmitContentID = null;
                T_BS_SAFE_CHECK check = GetEntity<T_BS_SAFE_CHECK>(keywordID);
                T_BS_RISK_SUBMIT_CONTENT content = null;
                T_BS_RISK_SUBMIT submit = null;

                if (check != null)
                {
                    CheckID = check.ID;
                    // A check is linked to its submit through the submit's CHECK_ID, so the submit
                    // is found by that field.
                    submit = GetEntity<T_BS_RISK_SUBMIT>(e => e.CHECK_ID.HasValue && e.CHECK_ID.Value == CheckID);
                    if (submit != null)
                    {
                        SubmitID = submit.ID;
                    }
                }
                else
                {
                    submit = GetEntity<T_BS_RISK_SUBMIT>(keywordID);
                    if (submit != null)
                    {
                        SubmitID = submit.ID;
                        if (submit.CHECK_ID.HasValue)
                        {
                            CheckID = submit.CHECK_ID.Value;
                        }
                    }
                    else
                    {
                        // Only reached when the ID is neither a check nor a submit. The content
                        // row gives the submit, and the submit gives the check.
                        content = GetEntity<T_BS_RISK_SUBMIT_CONTENT>(keywordID);
                        if (content != null)
                        {
                            SubmitContentID = content.ID;
                            SubmitID = content.RISK_SUBMIT_ID;
                            submit = GetEntity<T_BS_RISK_SUBMIT>(SubmitID.Value);
                            if (submit != null && submit.CHECK_ID.HasValue)
                            {
                                CheckID = submit.CHECK_ID.Value;
                            }
                        }
                    }
                }

                List<List<T_BS_OPERATE_LOG>> rets = new List<List<T_BS_OPERATE_LOG>>();
                // If the ID matched no record of any of the three types, an empty list is returned
                // and no groups are built.
                if (!CheckID.HasValue && !SubmitID.HasValue && !SubmitContentID.HasValue)
                {
                    return rets;
                }

                List<T_BS_OPERATE_LOG> checkMainLogs = new List<T_BS_OPERATE_LOG>();
                List<T_BS_OPERATE_LOG> checkDelayLogs = new List<T_BS_OPERATE_LOG>();
                List<T_BS_OPERATE_LOG> submitLogs = new List<T_BS_OPERATE_LOG>();
                List<T_BS_OPERATE_LOG> firstContentLogs = new List<T_BS_OPERATE_LOG>();
                List<T_BS_OPERATE_LOG> wrongLogs = new List<T_BS_OPERATE_LOG>();
                if (CheckID.HasValue)
                {
                    // All logs stored against the check are loaded once and split in memory below.
                    // Ordering by OPERATEPOINT sorts by the enum's numeric value.
                    var checkLogs = GetEntities<T_BS_OPERATE_LOG>(e => e.DATA_ID == CheckID.Value).OrderBy(e => e.OPERATEPOINT).ToList();
                    checkMainLogs = checkLogs.Where(e => e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_BEGIN ||
                       e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_SCORE_BEGIN ||
                       e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_SCORE_END ||
                       e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_END
                    ).OrderBy(e => e.OPERATEPOINT).ToList();

                    checkDelayLogs = checkLogs.Where(e => e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_APPLY_DELEY_BEGIN ||
                      e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_APPLY_DELEY_END ||
                      e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_CHECK_DELEY_BEGIN ||
                      e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_CHECK_DELEY_END ||
                      e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_CHANGE_CHECKER
                    ).OrderBy(e => e.OPERATEPOINT).ToList();
                }
                // Both check groups are always added, even when empty or when no check exists, so
                // indexes 0 and 1 stay fixed for the submit groups that follow.
                rets.Add(checkMainLogs);
                rets.Add(checkDelayLogs);
                // Counts the content groups added from index 3. The padding loop below uses it to
                // address rets[3 + k].
                int nSubmit = 0;
                if (SubmitID.HasValue)
                {
                    Expression<Func<T_BS_OPERATE_LOG, bool>> predict = e => e.DATA_ID == SubmitID.Value;
                    if (SubmitContentID.HasValue)
                    {
                        // With a content ID, logs for other content items are dropped.
                        // Submit-level logs, which have no DATA_ID_SUB, are still kept.
                        predict = e => e.DATA_ID == SubmitID.Value && (!e.DATA_ID_SUB.HasValue || e.DATA_ID_SUB.Value == SubmitContentID);
                    }
                    var listLog = GetEntities<T_BS_OPERATE_LOG>(predict).OrderBy(e => e.DATA_ID_SUB).ThenBy(e => e.OPERATEPOINT).ToList();
                    // The submit group takes all submit-level logs except wrong-content entries.
                    // It also takes the begin, input-end and end points even when they carry a
                    // content sub ID.
                    submitLogs = listLog.Where(e => (!e.DATA_ID_SUB.HasValue && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_WRONG) || e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_BEGIN || e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_INPUT_END || e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_END).OrderBy(e=>e.OPERATEPOINT).ToList();
                    rets.Add(submitLogs);
                    // Each distinct content sub ID yields one group. Input-end and end logs do not
                    // create a group on their own.
                    var listContentID = listLog.Where(e => e.DATA_ID_SUB.HasValue && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_INPUT_END &&  e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_END).Select(e => e.DATA_ID_SUB).Distinct().ToList();
                    if (listContentID != null && listContentID.Count > 0)
                    {
                        foreach (var item in listContentID)
                        {
                            ++nSubmit;
                            if (nSubmit == 1)
                            {
                                // Content groups leave out the submit-wide points and the content
                                // score-end point. They are ordered by time first, then by operate
                                // point and ORDERNO.
                                firstContentLogs = listLog.Where(e => e.DATA_ID_SUB == item && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_BEGIN && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_INPUT_END && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_END && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_SCORE_END).OrderBy(e=>e.CREATE_TIME).ThenBy(e => e.OPERATEPOINT).ThenBy(e => e.ORDERNO).ToList();
                                rets.Add(firstContentLogs);
                            }
                            else
                            { 
                                rets.Add(listLog.Where(e => e.DATA_ID_SUB == item && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_BEGIN && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_INPUT_END && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_END && e.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_SCORE_END).OrderBy(e=>e.CREATE_TIME).ThenBy(e => e.OPERATEPOINT).ThenBy(e => e.ORDERNO).ToList());
                            }
                        }
                    }
                    else
                    {
                        // With no content logs, an empty group still takes index 3. The padding
                        // step later fills it through rets[3].
                        rets.Add(firstContentLogs);
                    }
                    // Only the first wrong-content log at submit level is kept, as a one-entry
                    // group.
                    var wrongLog = listLog.FirstOrDefault(e => !e.DATA_ID_SUB.HasValue && e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_WRONG);
                    if (wrongLog != null)
                    {
                        wrongLogs.Add(wrongLog);
                        rets.Add(wrongLogs);
                    }
                }

                // The full operate-point catalogue is read once and reused for every padding call
                // below.
                List<EnumsResult>  listOperatePoint = DataHelper.GetEnum("OPERATEPOINT_Enums");

                T_BS_OPERATE_LOG lastLog;
                if (CheckID.HasValue)
                {
                    if (checkMainLogs.Count > 0)
                    {
                        lastLog = checkMainLogs[checkMainLogs.Count - 1];
                        // A main group that has not reached SAFECHECK_END is extended with the
                        // points after its last one. For example, a last point p gives every
                        // catalogue point with a value in (p, 40].
                        if (lastLog.OPERATEPOINT != OPERATEPOINT_Enums.SAFECHECK_END)
                        {
                            checkMainLogs.AddRange(GetListLog((int)lastLog.OPERATEPOINT, 40, listOperatePoint));
                            rets[0] = checkMainLogs;
                        }
                    }
                    else
                    {
                        // With no main logs at all, every point in (10, 40] is listed as a
                        // placeholder.
                        checkMainLogs.AddRange(GetListLog(10, 40, listOperatePoint));
                        rets[0] = checkMainLogs;
                    }
                    if (checkDelayLogs.Count > 0)
                    {
                        lastLog = checkDelayLogs[checkDelayLogs.Count - 1];
                        // The delay group counts as finished only when its highest-ordered point
                        // is SAFECHECK_CHANGE_CHECKER. Otherwise points up to 80 are appended.
                        if (lastLog.OPERATEPOINT != OPERATEPOINT_Enums.SAFECHECK_CHANGE_CHECKER)
                        {
                            checkDelayLogs.AddRange(GetListLog((int)lastLog.OPERATEPOINT, 80, listOperatePoint));
                            rets[1] = checkDelayLogs;
                        }
                    }
                    else
                    {
                        checkDelayLogs.AddRange(GetListLog(48, 80, listOperatePoint));
                        rets[1] = checkDelayLogs;
                    }
                }

                // Starts false and is only set inside the content loop. The submit padding calls
                // therefore always pass false for isAddApplyDely.
                bool isRiskSd = false;
                if (SubmitID.HasValue)
                {
                    if (submitLogs != null && submitLogs.Count > 0)
                    {
                        // A submit group that starts with the content score-end marker is left as
                        // it is.
                        if (submitLogs[0].OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_SCORE_END)
                        {
                            lastLog = submitLogs[submitLogs.Count - 1];
                            if (lastLog.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_END)
                            {
                                // Passing true for isRiskSD keeps the begin, input-end and end
                                // points in the padding and drops the content score-end point.
                                submitLogs.AddRange(GetListLog((int)lastLog.OPERATEPOINT, 110, listOperatePoint, isRiskSd, true));
                                rets[2] = submitLogs;
                            }
                        }
                    }
                    else if (submit != null)
                    {
                        // A submit with no submit-level logs gets a group built only from its
                        // type. The hidden-danger-rectification type gets the placeholder points
                        // in (90, 110].
                        if (submit.SUBMIT_TYPE == (int)SUBMIT_TYPE.隐患整改)
                        {
                            rets[2] = GetListLog(90, 110, listOperatePoint, isRiskSd, true);
                        }
                        else if (submit.SUBMIT_TYPE == (int)SUBMIT_TYPE.手动上报)
                        {
                            // The manual-report type gets a single placeholder holding the content
                            // score-end point. This is the marker that the check above looks for.
                            rets[2] = new List<T_BS_OPERATE_LOG>() { new T_BS_OPERATE_LOG() { OPERATEPOINT = OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_SCORE_END } };
                        }
                    }
                    if (nSubmit == 0)
                    {
                        // rets[3] exists here because the empty firstContentLogs group was added when no
                        // item logs were found.
                        var placeholderLogs = GetListLog(130, 210, listOperatePoint);
                        if (placeholderLogs != null && placeholderLogs.Count > 0)
                            rets[3].AddRange(placeholderLogs);
                    }
                    else
                    {
                        // Each content group that does not end in RISKSUBMIT_CONTENT_END is padded
                        // from its last point up to 210.
                        List<T_BS_OPERATE_LOG> contentLogs = null;
                        for (int k = 0; k < nSubmit; k++)
                        {
                            contentLogs = rets[3 + k];
                            if (contentLogs.Count > 0)
                            {
                                lastLog = contentLogs[contentLogs.Count - 1];
                                if (lastLog.OPERATEPOINT != OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_END)
                                {
                                    T_BS_OPERATE_LOG cancelConfirmLog = contentLogs.FirstOrDefault(e => e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_CANCEL_171_CONFIRM);
                                    // isRiskSd is never reset inside this loop. Once a content
                                    // group holds a cancel-confirm log with a non-empty ID, every
                                    // later group is padded with the flag set too.
                                    if (cancelConfirmLog != null && cancelConfirmLog.ID != Guid.Empty)
                                        isRiskSd = true;

                                    // isRiskSd goes into the isAddApplyDely position. When it is
                                    // true, the cancel-confirm, release-OK and delay points stay
                                    // in the padding.
                                    rets[3 + k].AddRange(GetListLog((int)lastLog.OPERATEPOINT, 210, listOperatePoint, isRiskSd));
                                }
                            }
                            else
                            {
                                // A content group left empty by the filters is replaced outright
                                // by the full placeholder range (130, 210].
                                rets[3 + k] = GetListLog(130, 210, listOperatePoint);
                            }
                        }
                    }

                    // When no real wrong-content log exists, a placeholder wrong-content group is
                    // appended. Whenever a submit was resolved, the last group is therefore the
                    // wrong-content group.
                    if (wrongLogs.Count == 0)
                    {
                        //add wrong
                        wrongLogs.Add(new T_BS_OPERATE_LOG() { OPERATEPOINT = OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_WRONG });
                        rets.Add(wrongLogs);
                    }
                }
                return rets;
            });
        }
        /// <summary>
        /// 获取枚举值 添加空节点
        /// </summary>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <param name="listEnums"></param>
        /// <param name="isAddApplyDely"></param>
        /// <param name="isRiskSD"></param>
        /// <returns></returns>
        [NonAction]
        public List<T_BS_OPERATE_LOG> GetListLog(int Start, int End, List<EnumsResult> listEnums, bool isAddApplyDely = false, bool isRiskSD = false)
        {
            // Builds placeholder logs that have only OPERATEPOINT set, in catalogue order. Start
            // is exclusive and End is inclusive. For example, Start 48 and End 80 admits IDs from
            // 49 to 80.
            List<T_BS_OPERATE_LOG> list = new List<T_BS_OPERATE_LOG>();
            // An empty or inverted range gives an empty list, not an error.
            if (Start >= End)
                return list;

            foreach (EnumsResult re in listEnums)
            {

                // These two points are never produced as placeholders, whatever the range or
                // flags.
                if (re.ID == (int)OPERATEPOINT_Enums.RELEASE_RISK_INSPECT_NO || re.ID == (int)OPERATEPOINT_Enums.CHECK_REJECT)
                {
                    continue;
                }
                if (Start < re.ID && re.ID <= End)
                {
                    // When isAddApplyDely is false, the cancel-confirm, release-OK and delay
                    // points are left out.
                    if (isAddApplyDely == false)
                    {
                        if (re.ID == (int)OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_CANCEL_171_CONFIRM || re.ID == (int)OPERATEPOINT_Enums.RELEASE_RISK_INSPECT_OK || re.ID == (int)OPERATEPOINT_Enums.BSRISKSUMBITDELAY2)
                        {
                            continue;
                        }
                    }

                    // When isRiskSD is true, only the content score-end point is dropped. When it
                    // is false, the submit begin, input-end and end points are dropped instead.
                    if (isRiskSD)
                    {
                        if (re.ID == (int)OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_SCORE_END)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (re.ID == (int)OPERATEPOINT_Enums.RISKSUBMIT_BEGIN || re.ID == (int)OPERATEPOINT_Enums.RISKSUBMIT_INPUT_END || re.ID == (int)OPERATEPOINT_Enums.RISKSUBMIT_END)
                        {
                            continue;
                        }
                    }
                    // Casting the catalogue ID back to the enum assumes each catalogue entry's ID
                    // is an OPERATEPOINT_Enums value.
                    list.Add(new T_BS_OPERATE_LOG() { OPERATEPOINT = (OPERATEPOINT_Enums)re.ID });
                }
            }
            return list;
        }

    }
}

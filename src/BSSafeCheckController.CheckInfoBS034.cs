/*
 * Serves a scan-to-view request for one safety check record. The check ID comes from the first
 * filter rule. The check is loaded, then given its detail rows and a signature list built from the
 * people on those rows. CombinNav runs separate queries for details, detail users and detail
 * questions, reloads the users with their signature files, and joins everything in memory by
 * SAFE_CHECK_DETAIL_ID. GetSign queries the detail users again on its own and makes one signature
 * entry per distinct user. All results are assembled in memory and returned.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Services;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// 安全检查
    /// </summary>
    public partial class BSSafeCheckController : AuthorizeApiController<T_BS_SAFE_CHECK>
    {
        /// <summary>
        /// 扫码查看检查记录
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetCheckInfoBS034")]
        public JsonActionResult<T_BS_SAFE_CHECK> GetCheckInfoBS034([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // Guid.Empty is only a placeholder, because the sole path that reaches the query
                // overwrites it.
                Guid? ID = Guid.Empty;
                // Returns null when there is no rule, when the first rule is the ID field with an
                // empty value, or when it names no check. In every other case the first rule's
                // value is parsed as the Guid, whatever its field name is.
                if (filter.FilterGroup.Rules.Count == 0 || (filter.FilterGroup.Rules.ToList()[0].Field == "ID" && filter.FilterGroup.Rules.ToList()[0].Value.ToString() == ""))
                {
                    return null;
                }
                else
                {
                    // new Guid throws FormatException when the value is not a Guid string, for
                    // example "abc".
                    ID = new Guid(filter.FilterGroup.Rules.ToList()[0].Value.ToString());
                    // Clearing the rules leaves the filter handed to GetEntity with no rules, so
                    // the check is matched by the ID predicate alone.
                    filter.FilterGroup.Rules.Clear();
                }

                var entity = GetEntity<T_BS_SAFE_CHECK>(e => e.ID == ID, BaseFilter: filter);
                // Null here means no check exists with that ID.
                if (entity == null)
                    return null;
                if (entity.Nav_ListSafeCheckDetail == null)
                {
                    entity.Nav_ListSafeCheckDetail = new List<T_BS_SAFE_CHECK_DETAIL>();
                }
                // Replaces whatever detail list came with the entity by the list CombinNav
                // assembles, with users, questions and ordering already applied.
                entity.Nav_ListSafeCheckDetail = CombinNav(ID.Value);

                entity.Nav_ListCheckUserSign = GetSign(ID.Value);

                return entity;
            });
        }

        /// <summary>
        /// 获取签名列表
        /// </summary>
        /// <param name="SAFE_CHECK_ID"></param>
        /// <returns></returns>
        private List<T_BS_SAFE_CHECK_USERSIGN> GetSign(Guid SAFE_CHECK_ID)
        {
            // Builds signature entries from the users attached to any detail row of the check; an
            // empty list results when the check has no detail users.
            List<T_BS_SAFE_CHECK_USERSIGN> listSign = new List<T_BS_SAFE_CHECK_USERSIGN>();
            var listUser = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == SAFE_CHECK_ID);
            if (listUser != null && listUser.Any())
            {
                // Distinct gives one entry per person, so a user on detail rows D1 and D2 appears
                // once.
                var listUserID = listUser.Select(e => e.USER_ID).Distinct();
                // The include chain loads the signature image file so that it can be read below;
                // IDs with no matching user row produce no entry, because the loop runs over this
                // result.
                var listUserSignInfo = GetEntities<T_FM_USER>(e => listUserID.Contains(e.ID), BaseFilter: null, new string[] { "Nav_UserSignFiles.Nav_ImgFile.Nav_File" }).ToList();
                for (int i = 0; i < listUserSignInfo.Count; i++)
                {
                    T_BS_SAFE_CHECK_USERSIGN entity = new T_BS_SAFE_CHECK_USERSIGN();
                    // A new Guid is made on every call, so entry IDs differ between requests for
                    // the same check.
                    entity.ID = Guid.NewGuid();
                    entity.SAFE_CHECK_ID = SAFE_CHECK_ID;
                    entity.SUSER_ID = listUserSignInfo[i].ID;
                    entity.IS_DELETED = false;
                    entity.ORG_ID = listUserSignInfo[i].ORG_ID;
                    // Guid.Empty marks "no signature image" unless the user has a signature file
                    // below.
                    entity.IMG_FILE_ID = Guid.Empty;
                    entity.Nav_User = listUserSignInfo[i];
                    // Only the user's first signature file is used.
                    if (listUserSignInfo[i].Nav_UserSignFiles != null && listUserSignInfo[i].Nav_UserSignFiles.Count > 0)
                    {
                        entity.Nav_ImgFile = listUserSignInfo[i].Nav_UserSignFiles[0].Nav_ImgFile;
                        entity.IMG_FILE_ID = listUserSignInfo[i].Nav_UserSignFiles[0].Nav_ImgFile.ID;
                    }
                    listSign.Add(entity);
                }
            }
            return listSign;
        }

        /// <summary>
        /// 合并导航属性
        /// </summary>
        /// <param name="SAFE_CHECK_ID"></param>
        /// <returns></returns>
        private List<T_BS_SAFE_CHECK_DETAIL> CombinNav(Guid SAFE_CHECK_ID)
        {
            var listCheckDetail = new List<T_BS_SAFE_CHECK_DETAIL>();
            // Three independent queries by check ID are joined in memory rather than through one
            // deep include.
            var resultListDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == SAFE_CHECK_ID, BaseFilter: null, new string[] { "Nav_CheckProject", "Nav_CheckArea", "Nav_Files.Nav_ImgFile.Nav_File" });
            if (resultListDetail != null && resultListDetail.Any())
            {
                listCheckDetail = resultListDetail.ToList();
            }

            var listCheckDetailUser = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
            // Detail users are matched by SAFE_CHECK_ID here, so users from every detail row of
            // the check are loaded at once and split per row below.
            var resultListDetailUser = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == SAFE_CHECK_ID, BaseFilter: null, new string[] { "Nav_User" });
            if (resultListDetailUser != null && resultListDetailUser.Any())
            {
                listCheckDetailUser = resultListDetailUser.ToList();

                List<Guid> listUserIDs = listCheckDetailUser.Select(e => e.USER_ID).Distinct().ToList();
                List<T_FM_USER> listUserInfo = new List<T_FM_USER>();
                // Users are reloaded with their signature files, and this richer object replaces
                // the Nav_User included above.
                var resultListUser = GetEntities<T_FM_USER>(e => listUserIDs.Contains(e.ID), BaseFilter: null, new string[] { "Nav_UserSignFiles.Nav_ImgFile.Nav_File" });
                // If no users come back, each Nav_User included by the query above is kept;
                // otherwise FirstOrDefault sets Nav_User to null for any user missing from this
                // result.
                if (resultListUser != null && resultListUser.Any())
                {
                    listUserInfo = resultListUser.ToList();

                    foreach (var item in listCheckDetailUser)
                    {
                        item.Nav_User = listUserInfo.FirstOrDefault(e => e.ID == item.USER_ID);
                    }
                }
            }

            var listCheckDetailQuestion = new List<T_BS_SAFE_CHECK_DETAIL_QUESTION>();
            var resultListQuestion = GetEntities<T_BS_SAFE_CHECK_DETAIL_QUESTION>(e => e.SAFE_CHECK_ID == SAFE_CHECK_ID, BaseFilter: null, new string[] { "Nav_Question" });
            if (resultListQuestion != null && resultListQuestion.Any())
            {
                listCheckDetailQuestion = resultListQuestion.ToList();
            }

            //3、逐一赋值
            if (listCheckDetail.Count > 0)
            {
                foreach (var item in listCheckDetail)
                {
                    // FindAll returns an empty list, not null, so a detail row without users still
                    // gets a usable list.
                    item.Nav_ListCheckDetailUser = listCheckDetailUser.FindAll(e => e.SAFE_CHECK_DETAIL_ID == item.ID);
                    if (item.Nav_ListCheckDetailUser != null && item.Nav_ListCheckDetailUser.Any())
                    {
                        // Sorting by ISMAINCHECK descending lists users by that flag from high to
                        // low, for example the main checker A before helper B on the same row.
                        item.Nav_ListCheckDetailUser = item.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                    }
                    // Questions are split per detail row the same way, by SAFE_CHECK_DETAIL_ID.
                    item.Nav_ListCheckDetailQuestion = listCheckDetailQuestion.FindAll(e => e.SAFE_CHECK_DETAIL_ID == item.ID);
                }
                // Rows are ordered by ROW_NO after their children are attached; the child lists
                // stay with each row through the sort.
                listCheckDetail = listCheckDetail.OrderBy(e => e.ROW_NO).ToList();
            }

            return listCheckDetail;
        }

        /// <summary>
        /// 合并导航属性
        /// </summary>
        /// <param name="listSafeCheckDetailId"></param>
        /// <returns></returns>
        private List<T_BS_SAFE_CHECK_DETAIL> CombinNav(List<Guid> listSafeCheckDetailId)
        {
            // Does the same assembly, but selects by detail row IDs instead of by check ID, so the
            // rows may come from several checks; an empty ID list matches nothing and yields an
            // empty list.
            var listCheckDetail = new List<T_BS_SAFE_CHECK_DETAIL>();
            var resultListDetail = GetEntities<T_BS_SAFE_CHECK_DETAIL>(e => listSafeCheckDetailId.Contains(e.ID), BaseFilter: null, new string[] { "Nav_CheckProject", "Nav_CheckArea", "Nav_Files.Nav_ImgFile.Nav_File" });
            if (resultListDetail != null && resultListDetail.Any())
            {
                listCheckDetail = resultListDetail.ToList();
            }

            var listCheckDetailUser = new List<T_BS_SAFE_CHECK_DETAIL_USER>();
            // Users and questions are filtered by SAFE_CHECK_DETAIL_ID, which limits them to the
            // requested rows only.
            var resultListDetailUser = GetEntities<T_BS_SAFE_CHECK_DETAIL_USER>(e => listSafeCheckDetailId.Contains(e.SAFE_CHECK_DETAIL_ID), BaseFilter: null, new string[] { "Nav_User" });
            if (resultListDetailUser != null && resultListDetailUser.Any())
            {
                listCheckDetailUser = resultListDetailUser.ToList();

                List<Guid> listUserIDs = listCheckDetailUser.Select(e => e.USER_ID).Distinct().ToList();
                List<T_FM_USER> listUserInfo = new List<T_FM_USER>();
                var resultListUser = GetEntities<T_FM_USER>(e => listUserIDs.Contains(e.ID), BaseFilter: null, new string[] { "Nav_UserSignFiles.Nav_ImgFile.Nav_File" });
                if (resultListUser != null && resultListUser.Any())
                {
                    listUserInfo = resultListUser.ToList();

                    foreach (var item in listCheckDetailUser)
                    {
                        item.Nav_User = listUserInfo.FirstOrDefault(e => e.ID == item.USER_ID);
                    }
                }
            }

            var listCheckDetailQuestion = new List<T_BS_SAFE_CHECK_DETAIL_QUESTION>();
            var resultListQuestion = GetEntities<T_BS_SAFE_CHECK_DETAIL_QUESTION>(e => listSafeCheckDetailId.Contains(e.SAFE_CHECK_DETAIL_ID), BaseFilter: null, new string[] { "Nav_Question" });
            if (resultListQuestion != null && resultListQuestion.Any())
            {
                listCheckDetailQuestion = resultListQuestion.ToList();
            }

            //3、逐一赋值
            if (listCheckDetail.Count > 0)
            {
                foreach (var item in listCheckDetail)
                {
                    item.Nav_ListCheckDetailUser = listCheckDetailUser.FindAll(e => e.SAFE_CHECK_DETAIL_ID == item.ID);
                    if (item.Nav_ListCheckDetailUser != null && item.Nav_ListCheckDetailUser.Any())
                    {
                        item.Nav_ListCheckDetailUser = item.Nav_ListCheckDetailUser.OrderByDescending(e => e.ISMAINCHECK).ToList();
                    }
                    item.Nav_ListCheckDetailQuestion = listCheckDetailQuestion.FindAll(e => e.SAFE_CHECK_DETAIL_ID == item.ID);
                }
                // The final order follows ROW_NO, whatever order the ID list had.
                listCheckDetail = listCheckDetail.OrderBy(e => e.ROW_NO).ToList();
            }
            return listCheckDetail;
        }
    }
}

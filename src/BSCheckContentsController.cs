/*
 * Exposes HTTP endpoints for check-content records: paged listing filtered by the caller's mine
 * types, full saves of a content row with its child collections, and a paged listing that can drop
 * a check-object filter. The paged endpoints run inside SafeGetPagedData and copy Data and
 * TotalCount from GetOrderPageEntities into the supplied result. The save endpoints run inside
 * SafeExecute and group their no-commit writes in UnifiedCommit calls. GetBSPLANCHECKOBJECTEnum is
 * a helper marked NonAction, so it is not routed.
 */
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.EF;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    ///检查内容表控制器
    /// </summary>
    [Route("api/BS/BSCheckContents")]
    public class BSCheckContentsController : AuthorizeApiController<T_BS_CHECK_CONTENTS>
    {
        /// <summary>
        /// 用户服务
        /// </summary>
        private IFMUserService UserService { get; set; }

        /// <summary>
        /// 检查内容表控制器
        /// </summary>
        /// <param name="userService">用户服务（依赖注入）</param>
        public BSCheckContentsController(IFMUserService userService)
        {
            // The injected user service is kept for later use; OrderPagedLevel reads the current
            // user's mine types through it.
            UserService = userService;
        }

        /// <summary>
        ///重写分页查询
        /// </summary>
        /// <param name="pageFilter">关键字过滤条件</param>
        /// <returns>分页集合结果</returns>
        [HttpPost]
        [Route("OrderPagedObject")]
        public PagedActionResult<T_BS_CHECK_CONTENTS> OrderPagedLevel([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_CONTENTS>(result =>
            {
                PagedActionResult<T_BS_CHECK_CONTENTS> view = null;
                ///用户服务
                var userMineTypes = UserService.GetMineType();
                // With no mine types (null or empty), the query runs with a null predicate, so no
                // check-object condition is added.
                if (userMineTypes == null || userMineTypes.Count < 1)
                {
                    view = GetOrderPageEntities<T_BS_CHECK_CONTENTS>(null, pageFilter);
                }
                else
                {
                    // All is always added first, so rows tagged All stay visible to every user who
                    // has mine types. For example, user types [1, 2] give the filter CHECKOBJECT
                    // in {All, 1, 2}.
                    List<BSMineTypeEnum> listMineEnums = new List<BSMineTypeEnum>();
                    try
                    {
                        listMineEnums.Add(BSMineTypeEnum.All);
                        userMineTypes.ForEach(m => listMineEnums.Add((BSMineTypeEnum)m));
                    }
                    catch { }

                    // The predicate is added alongside the paging, sorting and keyword rules
                    // carried by pageFilter.
                    view = GetOrderPageEntities<T_BS_CHECK_CONTENTS>(e => listMineEnums.Contains(e.CHECKOBJECT), pageFilter);
                }

                result.Data = view.Data;
                result.TotalCount = view.TotalCount;
            });
        }

        /// <summary>
        /// 获取检查对象
        /// </summary>
        /// <param name="strObj">字符串</param>
        /// <param name="isClass">是否文本描述</param>
        /// <returns></returns>
        [NonAction]
        public BSPLANCHECKOBJECTEnum GetBSPLANCHECKOBJECTEnum(string strObj, bool? isClass)
        {
            // RiskIdentification is the default. It is kept for null or empty input when isClass
            // is not true, and for any text that matches no description.
            BSPLANCHECKOBJECTEnum mSPLANCHECKOBJECT = BSPLANCHECKOBJECTEnum.RiskIdentification;
            if (string.IsNullOrEmpty(strObj))
            {
                // NoEntry is returned only when the text is empty and isClass is explicitly true;
                // a null isClass counts as false.
                if (isClass != null && isClass.Value)
                {
                    mSPLANCHECKOBJECT = BSPLANCHECKOBJECTEnum.NoEntry;
                }
            }
            else
            {
                // Every enum value is compared with its description and there is no break, so if
                // two values shared a description, the later one in enum order would win.
                foreach (BSPLANCHECKOBJECTEnum item in Enum.GetValues<BSPLANCHECKOBJECTEnum>())
                {
                    if (item.GetDescription() == strObj)
                    {
                        mSPLANCHECKOBJECT = item;
                    }
                }
            }

            return mSPLANCHECKOBJECT;
        }

        /// <summary>
        /// 完整更新
        /// </summary>
        /// <param name="entity">新实体对象</param>
        /// <returns>是否成功</returns>
        [HttpPost]
        [Route("FullUpdate")]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_CHECK_CONTENT entity)
        {
            return SafeExecute(() =>
            {
                // The three child collections are read from the incoming entity before the commit
                // block, and each is saved only if it has at least one item.
                var listQuestions = entity.Nav_ListContentQuestions;
                var listAreas = entity.Nav_ListContentAreas;
                var listCheckTypes = entity.Nav_ListContentCheckTypes;

                // The entity update and up to three batch saves are queued without committing and
                // then committed together as one unit.
                UnifiedCommit(() =>
                {
                    if (entity != null)
                        UpdateEntityNoCommit(entity);

                    ///更新检查内容问题
                    if (listQuestions != null && listQuestions.Any())
                        BantchSaveEntityNoCommit(listQuestions);

                    ///更新检查内容重点
                    if (listAreas != null && listAreas.Any())
                        BantchSaveEntityNoCommit(listAreas);

                    ///更新检查内容类型
                    if (listCheckTypes != null && listCheckTypes.Any())
                        BantchSaveEntityNoCommit(listCheckTypes);

                });
                // True is returned once UnifiedCommit finishes; a failure inside it is left for
                // SafeExecute to handle.
                return true;

            });
        }


        /// <summary>
        /// 完整更新 ,检查内容主键ID一致的给出
        /// </summary>
        /// <param name="entity">新实体对象</param>
        /// <returns>是否成功</returns>
        [HttpPost]
        [Route("FullUpdateS")]
        public JsonActionResult<bool> FullUpdateS([FromBody] T_BS_CHECK_CONTENTS entity)
        {
            return SafeExecute(() =>
            {
                // At least one check question is required; an empty or missing list aborts before
                // anything is written.
                if (entity.Nav_ListCheckQuestion == null || !entity.Nav_ListCheckQuestion.Any())
                    throw new Exception("检查问题不能为空！");

                var listQuestions = entity.Nav_ListCheckQuestion;
                // The questions are detached from the entity, so UpdateEntityNoCommit receives
                // only the content row, and the questions are saved separately through
                // BantchSaveEntityNoCommit.
                entity.Nav_ListCheckQuestion = null;
           

                // Both branches end with CHECKOBJECT set to General. A non-empty StrCheckObject
                // only routes the save through the loop; its text is never read.
                if (!string.IsNullOrEmpty(entity.StrCheckObject))
                {
                    List<string> listMineTypes = new List<string>() {
                    ((int)BSMineTypeEnum.General).ToString()
                    };
                    // The list holds a single entry, so x stays 0 and the branch that assigns a
                    // new ID never runs; each pass commits on its own.
                    for (var x = 0; x < listMineTypes.Count; x++)
                    {
                        try
                        {
                            // The General value is converted to its integer string and parsed back
                            // into the enum before it is assigned.
                            entity.CHECKOBJECT = (BSMineTypeEnum)int.Parse(listMineTypes[x]);
                            if (x > 0)
                            {
                                // Any pass after the first would save a copy under a fresh ID and
                                // point every question at that new ID.
                                entity.ID = Guid.NewGuid();
                                foreach (var item in listQuestions)
                                {
                                    item.CHECK_CONTENTS_ID = entity.ID;
                                }
                            }

                            UnifiedCommit(() =>
                            {
                                if (entity != null)
                                    UpdateEntityNoCommit(entity);

                                ///更新检查内容问题
                                if (listQuestions != null && listQuestions.Any())
                                    BantchSaveEntityNoCommit(listQuestions);
                            });
                        }
                        catch { throw; }
                    }
                }
                else
                {
                    // With no StrCheckObject, the row and its questions are saved once, with
                    // CHECKOBJECT set to General.
                    entity.CHECKOBJECT = BSMineTypeEnum.General;
                    UnifiedCommit(() =>
                    {
                        if (entity != null)
                            UpdateEntityNoCommit(entity);

                        ///更新检查内容问题
                        if (listQuestions != null && listQuestions.Any())
                            BantchSaveEntityNoCommit(listQuestions);
                    });
                }
                return true;

            });
        }


        /// <summary>
        ///重写分页查询所有适用范围
        /// </summary>
        /// <param name="pageFilter">关键字过滤条件</param>
        /// <returns>分页集合结果</returns>
        [HttpPost]
        [Route("OrderPagedSuitAll")]
        public PagedActionResult<T_BS_CHECK_CONTENTS> OrderPagedSuitAll([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeGetPagedData<T_BS_CHECK_CONTENTS>(result =>
            {
                if(pageFilter.FilterGroup != null && pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Any())
                {
                    foreach (var item in pageFilter.FilterGroup.Rules)
                    {
                        // A CHECKOBJECT rule whose value prints as "0" is removed, so the listing
                        // runs without that condition and returns contents of every check object.
                        if(item.Field == "CHECKOBJECT" && item.Value != null && item.Value.ToString()=="0")
                        {
                            // Only the first matching rule is removed. The loop stops right after
                            // the removal so that enumeration does not continue over the changed
                            // collection.
                            pageFilter.FilterGroup.Rules.Remove(item);
                            break;
                        }
                    }
                }

                // No extra predicate is passed here; all filtering comes from the remaining rules
                // in pageFilter.
                var view = GetOrderPageEntities<T_BS_CHECK_CONTENTS>(null, pageFilter);
                result.Data = view.Data;
                result.TotalCount = view.TotalCount;
            });
        }
    }
}

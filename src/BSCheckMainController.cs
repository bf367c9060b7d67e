/*
 * Serves the check-library records (T_BS_CHECK_MAIN) over HTTP. It can read one record with its
 * enum descriptions, import rows from uploaded Excel files, save an edited record with its
 * department and law links, and build a filtered export table. On import, GetImportData stores
 * each upload in a temporary folder, reads it with FileUtils.ReadExcelByOledb and passes the first
 * table to InsertModel. InsertModel checks every row against existing areas, types, categories,
 * levels, departments and question levels, and collects all problems before anything is saved.
 * Each write runs inside a UnifiedCommit callback through the NoCommit save helpers.
 */
using NORNEZA.BaseData.Domain.ApiModel;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.BS.WebApi.Controllers.Api
{
    /// <summary>
    /// Routes sit under api/BS/BSCheckMain. The base controller is typed to T_BS_CHECK_MAIN and
    /// supplies SafeExecute, GetEntities, UnifiedCommit and the batch save helpers used below.
    /// </summary>
    [Route("api/BS/BSCheckMain")]
    public class BSCheckMainController : AuthorizeApiController<T_BS_CHECK_MAIN>
    {


        /// <summary>
        ///  获取列表（不分页）
        /// </summary>
        [HttpPost]
        [Route("Get")]
        public JsonActionResult<T_BS_CHECK_MAIN> Get([FromBody] KeywordFilter filter)
        {
            // SafeExecute wraps the lambda, so a null return here reaches the client as an empty
            // result rather than an error.
            return SafeExecute(() =>
            {
                // Sets the flag on the incoming filter before the query, so ActionOrderEntities
                // runs with data rules ignored for this lookup.
                filter.IgnoreDataRule = true;
                // Only the first entity of the ordered result is used; if the filter matches
                // nothing, the method returns null.
                var entity = ActionOrderEntities<T_BS_CHECK_MAIN>(null, null, filter).FirstOrDefault();
                if (entity == null) return null;
                // CHECKOBJECT, QUESTION_LEVEL and SERIOUS_RISK are stored as integers, so each is
                // cast to its enum to fill the display description fields that the client reads.
                entity.CHECKOBJECT_DESCRIPTION = ((BSMineTypeEnum)entity.CHECKOBJECT).GetDescription();
                entity.QUESTION_LEVE_DESCRIPTION = ((BSQuestionLevelEnum)entity.QUESTION_LEVEL).GetDescription();
                entity.SERIOUS_RISK_DESCRIPTION = ((BSSeriousRiskEnum)entity.SERIOUS_RISK).GetDescription();

                return entity;
            });
        }


        /// <summary>
        ///  获取导入数据
        /// </summary>
        [HttpPost]
        [Route("GetImportData")]
        public JsonActionResult<ImportDataModel> GetImportData()
        {
            // Saves each uploaded file to disk, imports it, then deletes it. The response carries
            // the message from the last file processed.
            return SafeExecute(() =>
            {
                var Request = HttpContext.Request;

                string strOrgID;

                // The organisation id comes from the multipart form, not from the route or body.
                // Without it the action returns null and no file is touched.
                strOrgID = Request.Form["OrgId"];

                Guid? OrgID = null;
                // new Guid throws on a malformed value, and SafeExecute turns that into an error
                // response.
                if (!string.IsNullOrEmpty(strOrgID))
                    OrgID = new Guid(strOrgID);
                else
                    return null;




                ImportDataModel importData = new ImportDataModel();


                // Uploads are written under the application base directory. The folder is created
                // on first use.
                var dir = System.IO.Path.Combine(AppContext.BaseDirectory, "tempImportFiles");
                if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);

                foreach (var file in Request.Form.Files)
                {

                    // GetFileName keeps only the last path segment of the client-supplied name, so
                    // directory parts in the upload name are dropped.
                    var fileName = System.IO.Path.GetFileName(file.FileName);
                    // The timestamp prefix uses the 12-hour hh format. Two files with the same
                    // name in the same second get the same path, and FileMode.CreateNew then
                    // throws.
                    var filePath = System.IO.Path.Combine(dir, DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss") + "_" + fileName);
                    // The trailing separator makes the prefix test exact. For example, a path
                    // inside a sibling folder named tempImportFiles2 does not start with
                    // ".../tempImportFiles/" and is rejected.
                    var fullDir = System.IO.Path.GetFullPath(dir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                    // Any resolved path outside the temp folder is refused with an exception
                    // before anything is written.
                    if (!System.IO.Path.GetFullPath(filePath).StartsWith(fullDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("文件名无效");
                    }

                    // The whole upload is held in one byte array sized from file.Length, which is
                    // cast to int for the read.
                    byte[] buffer = new byte[file.Length];
                    var stream = file.OpenReadStream();
                    stream.Read(buffer, 0, (int)file.Length);
                    // CreateNew makes the write fail instead of overwriting when a file already
                    // exists at the generated path.
                    using (var fs = new System.IO.FileStream(filePath, System.IO.FileMode.CreateNew))
                    {
                        fs.Write(buffer, 0, buffer.Length);
                        fs.Flush();
                        fs.Close();
                    }

                    // This map is the sheet setting that FileUtils.ReadExcelByOledb receives. It
                    // pairs key 0 with value 3.
                    Dictionary<int, int> dictSheet = new();
                    dictSheet.Add(0, 3);

                    var result = FileUtils.ReadExcelByOledb(filePath, dictSheet);

                    string Msg = string.Empty;
                    // rowIndex is left at its default of 4, so row numbers in the messages are the
                    // table row index plus 4. InsertModel throws on any invalid row, so the lines
                    // below run only after a successful import.
                    var rel = InsertModel(result.Tables[0], OrgID.Value, ref Msg);

                    // Failure to delete the temporary file is swallowed, so it cannot fail an
                    // import that has already been committed.
                    try
                    {
                        System.IO.File.Delete(filePath);
                    }
                    catch
                    {

                    }


                    // Both Data and MessageList are replaced on each pass, so with several files
                    // only the last file's summary is returned.
                    importData.Data = Msg;
                    importData.MessageList = new List<string> { Msg };

                }

                return importData;
            });


        }




        /// <summary>
        /// 根据描述获取检查对象
        /// </summary>
        /// <param name="strObj">检查对象描述</param>
        /// <param name="isClass"></param>
        /// <returns></returns>
        [NonAction]
        public BSPLANCHECKOBJECTEnum GetBSPLANCHECKOBJECTEnum(string strObj, bool? isClass)
        {
            //默认为公司

            var rel = BSPLANCHECKOBJECTEnum.Company;
            // With no description, the result stays Company unless isClass is explicitly true, in
            // which case it is Persion. A null isClass counts as false.
            if (string.IsNullOrEmpty(strObj))
            {
                if (isClass.HasValue && isClass.Value)
                {
                    rel = BSPLANCHECKOBJECTEnum.Persion;
                }
            }
            else
            {
                // Every enum value is compared by description text. The loop does not stop at a
                // match, so if two values share a description the later one wins. With no match
                // the default Company is returned.
                var enums = Enum.GetValues<BSPLANCHECKOBJECTEnum>();
                foreach (var item in enums)
                {
                    if (EnumExtensions.GetDescription(item) == strObj)
                    {
                        rel = item;
                    }

                }
            }
            return rel;
        }




        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="dtSource">数据行</param>
        /// <param name="OrgID"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        [NonAction]
        public bool InsertModel(DataTable dtSource, Guid OrgID, ref string Msg, int rowIndex = 4)
        {



            // A null or empty table aborts the import with an exception carrying the message, so
            // the caller gets no ref message.
            if (dtSource == null || dtSource.Rows.Count < 1)
            {
                Msg = "未获取到导入数据";
                throw new Exception(Msg);
            }

            // Zero-based indexes of the mandatory columns. Column 6 (check content) is optional
            // and may be blank.
            List<int> intYesColumns = new(){
                //区域
                0,
                //检查类型
                1,
                //项目分类
                2,
                //检查层级
                3,
                //责任单位
                4,
                //检查项目
                5,
                //检查问题描述
                7,
                //检查问题等级
                8,
                //检查要求
                9
            };






            // Maps the reported row number to the 1-based column numbers that were blank. Rows in
            // this map are skipped entirely.
            Dictionary<int, List<int>> dictEmpty = new();

            // Each reference list is loaded once before the row loop. New entities are appended to
            // these same lists, so a name created on one row is found by later rows instead of
            // being created again.
            var listArea = GetEntities<T_HM_RISK_AREA>(e => !e.IS_DELETED, null, null).ToList();

            string strArea = string.Empty;
            T_HM_RISK_AREA riskAreaModel = new();

            var listType = GetEntities<T_BS_CHECK_TYPE>(e => !e.IS_DELETED, null, null).ToList();



            string strType = string.Empty;
            T_BS_CHECK_TYPE typeModel = new();
            List<int> ListDataNumNoType = new();
            List<string> ListTypeName = new();

            var listProjectCate = GetEntities<T_BS_CHECK_PROJECT_CATEGORY>(e => !e.IS_DELETED, null, null);



            string strProjCate = string.Empty;
            T_BS_CHECK_PROJECT_CATEGORY projCateModel = new();
            List<int> ListDataNumNoCate = new();
            List<string> ListCateName = new();

            var listTypeLevel = GetEntities<T_BS_CHECK_TYPE_LEVEL>(e => !e.IS_DELETED, null, new string[] {
                "Nav_Enums",
                "Nav_CheckType"
            }).ToList();
            List<T_FM_ENUMS> listEnum = null;
            T_FM_ENUMS modelEnum = null;

            string strTypeLevel = string.Empty;
             var typeLevelModel = new T_BS_CHECK_TYPE_LEVEL();
            List<int> ListDataNumNoTypeLevel = new();
            List<string> ListTypeLevelName = new();




            char[] arrSplit = new char[] { '、', '；' };

            var strDepartmentNames = string.Empty;
            List<string> listDepName = new();
            List<int> ListDataNumNoDep = new();
            List<string> ListDepNames = new();
            var listProject = GetEntities<T_BS_CHECK_PROJECT>(e => !e.IS_DELETED, null, null).ToList();



            string strProject = string.Empty;
            T_BS_CHECK_PROJECT projectModel = new();
            var listContents = GetEntities<T_BS_CHECK_CONTENTS>(e => !e.IS_DELETED, null, null).ToList();



            string strContents = "";


            List<T_BS_CHECK_CONTENTS> listModelContentsAdd = new();

            var listQuestion = GetEntities<T_BS_CHECK_QUESTION>(e => !e.IS_DELETED, null, null).ToList();


            string strDescreption = string.Empty;
            string strNeeds = string.Empty;
            var questionModel = new T_BS_CHECK_QUESTION();
            string strQuestionLevel = string.Empty;
            List<int> ListDataNumNoQuestionLevel = new();
            int IntQuestionLevel = 0;

            List<T_BS_CHECK_MAIN> listMain = new();
            List<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT> listMainDep = new();
            List<T_BS_CHECK_PROJECT> listProjectAdd = new();
            List<T_BS_CHECK_QUESTION> listCheckQuestionAdd = new();
            List<T_HM_RISK_AREA> listAreaAdd = new();
            List<T_BS_CHECK_TYPE> listCheckType = new();

            List<T_BS_CHECK_TYPE_LEVEL> listCheckTypeLevel = new();
            
            var dtNow = DateTime.Now;

            var listDepAll = GetEntities<T_FM_DEPARTMENT>().ToList();

            var rowCount = dtSource.Rows.Count;
            // Question levels are matched against the NAME of these enum entries, and the entry's
            // ID is used as the stored integer level.
            List<EnumsResult> listQuestionLevel = DataHelper.GetEnum("BSQuestionLevelEnum");

            EnumsResult questionLevelModel = null;

            // Every row is checked even after an error, so the final message lists all bad rows at
            // once. Once any error list is non-empty, no new area, project, question or main
            // record is created for later rows.
            for (var rowNo = 0; rowNo < rowCount; rowNo++)
            {
                List<int> ListDataCol = null;
                for (var j = 0; j <= 9; j++)
                {
                    if (intYesColumns.Contains(j))
                    {
                        // Cells are read as strings and trimmed, so a cell holding only spaces
                        // counts as empty.
                        if (string.IsNullOrEmpty(dtSource.Rows[rowNo][j].ToString().Trim()))
                        {
                            if (ListDataCol == null)
                            {
                                ListDataCol = new List<int>();
                            }
                            // Columns are stored 1-based for the message. For example, table row 0
                            // with blank columns 2 and 8 gives an entry with key 4 (0 + rowIndex)
                            // and columns [3, 9].
                            ListDataCol.Add(j + 1);
                        }
                    }
                }

                if (ListDataCol != null)
                {
                    // rowNo is unique per pass, so Add never meets a duplicate key.
                    dictEmpty.Add(rowNo + rowIndex, ListDataCol);
                    continue;
                }

                strArea = dtSource.Rows[rowNo][0].ToString().Trim();
                // Areas are matched by exact trimmed name.
                riskAreaModel = listArea.FirstOrDefault(e => e.NAME == strArea);
                // A missing area is created only while no errors have been recorded. Otherwise
                // riskAreaModel stays null, which is harmless because the main record is not built
                // while any error exists.
                if (riskAreaModel == null && dictEmpty.Count < 1 && ListDataNumNoType.Count < 1 && ListDataNumNoCate.Count < 1 && ListDataNumNoTypeLevel.Count < 1 && ListDataNumNoQuestionLevel.Count < 1)
                {

                    riskAreaModel = new T_HM_RISK_AREA();
                    riskAreaModel.ID = Guid.NewGuid();
                    riskAreaModel.CODE = "CheckAdd";
                    riskAreaModel.NAME = strArea;
                    riskAreaModel.IS_DELETED = false;
                    riskAreaModel.ORG_ID = OrgID;
                    riskAreaModel.CREATE_TIME = dtNow;
                    riskAreaModel.MODIFY_TIME = dtNow;
                    riskAreaModel.STATUS = STATUSEnum.Using;

                    // New areas always get the Team level and the CODE value "CheckAdd". Created
                    // and modified times share the single dtNow taken before the loop.
                    riskAreaModel.LEVEL = FMDepartmentTypeEnum.Team;
                    riskAreaModel.LEVEL = FMDepartmentTypeEnum.Team;
                    listArea.Add(riskAreaModel);
                    listAreaAdd.Add(riskAreaModel);


                }



                strType = dtSource.Rows[rowNo][1].ToString().Trim();
                // Unlike areas, a missing check type is created regardless of earlier errors. It
                // is still saved only if the whole import passes.
                typeModel = listType.FirstOrDefault(e => e.NAME == strType);
                if (typeModel == null)
                {
                    typeModel = new T_BS_CHECK_TYPE();
                    typeModel.ID = Guid.NewGuid();
                    typeModel.CODE = strType;
                    typeModel.NAME = strType;
                    typeModel.ENABLE_STATUS = 0;
                    // NUM follows the current list size, which grows with each new type. For
                    // example, with 5 loaded types the first new type gets 6 and the next gets 7.
                    typeModel.NUM = listType.Count() + 1;
                    typeModel.REMARK = "导入添加";
                    typeModel.IS_DELETED = false;
                    typeModel.ORG_ID = OrgID;
                    typeModel.PARENT_ID = null;
                    typeModel.IS_LEAF = false;

                    listCheckType.Add(typeModel);
                    listType.Add(typeModel);
                }



                strProjCate = dtSource.Rows[rowNo][2].ToString().Trim();
                // Project categories are never created by the import. An unknown name marks the
                // row as failed, and each distinct name is listed once in the message.
                projCateModel =  listProjectCate.FirstOrDefault(e => e.NAME == strProjCate);
                if (projCateModel == null)
                {
                    
                    ListDataNumNoCate.Add(rowNo + rowIndex);
                    if (!ListCateName.Contains(strProjCate)) ListCateName.Add(strProjCate);
                    continue;
                }



                strTypeLevel = dtSource.Rows[rowNo][3].ToString().Trim();
                // A level is matched by its enum name and its check type name together, so the
                // same level name under a different type does not match.
                typeLevelModel = listTypeLevel.FirstOrDefault(e => e.Nav_Enums.NAME == strTypeLevel && e.Nav_CheckType.NAME == strType);
                if (typeLevelModel == null)
                {
                    // The full enum table is loaded lazily, only the first time a level is
                    // missing, and then reused for later rows.
                    if (listEnum == null) listEnum = GetEntities<T_FM_ENUMS>().ToList();

                    modelEnum = listEnum.FirstOrDefault(e => e.NAME == strTypeLevel);
                    if (modelEnum == null)
                    {
                        ListDataNumNoTypeLevel.Add(rowNo + rowIndex);
                        // The failure is reported as "type-level". For example, type "A" and level
                        // "B" are listed once as "A-B".
                        if (!ListTypeLevelName.Contains(strType + "-" + strTypeLevel)) ListTypeLevelName.Add(strType + "-" + strTypeLevel);
                        continue;
                    }

                    // This copy is the one saved. It carries only ids and the level name in CODE.
                    T_BS_CHECK_TYPE_LEVEL modelTypeLevel = new();
                    modelTypeLevel.ID = Guid.NewGuid();
                    modelTypeLevel.CHECK_TYPE_ID = typeModel.ID;
                    modelTypeLevel.IS_DELETED = false;
                    modelTypeLevel.ORG_ID = OrgID;
                    modelTypeLevel.CheckLevel_ENUMS_ID = modelEnum.ID;
                    modelTypeLevel.CODE = strTypeLevel;
                    typeLevelModel = modelTypeLevel;
                    listCheckTypeLevel.Add(typeLevelModel);

                    // A second object with the same ID is added to the lookup list with Nav_Enums
                    // and Nav_CheckType set, because the match above reads those navigation
                    // properties. Later rows with the same type and level then reuse this level.
                    listTypeLevel.Add(new T_BS_CHECK_TYPE_LEVEL
                    {
                        ID = typeLevelModel.ID,
                        CHECK_TYPE_ID = typeModel.ID,
                        IS_DELETED = false,
                        ORG_ID = OrgID,
                        CheckLevel_ENUMS_ID = modelEnum.ID,
                        CODE = strTypeLevel,
                        Nav_Enums = modelEnum,
                        Nav_CheckType = typeModel
                    });
                }

                //责任单位
                strDepartmentNames = dtSource.Rows[rowNo][4].ToString().Trim();

                // The responsibility cell may hold several department names separated by '、' or
                // '；'. Empty pieces are dropped.
                listDepName = strDepartmentNames.Split(arrSplit, StringSplitOptions.RemoveEmptyEntries).ToList();
                // Matches are by exact department name across all departments loaded. The row
                // passes only if the match count equals the name count. For example, "X、Y" where
                // only X exists gives 1 against 2 and fails, and a repeated name such as "X、X"
                // also fails.
                var deps = listDepAll.FindAll(e => listDepName.Contains(e.NAME));
                if (deps == null || deps.Count == 0)
                {
                    ListDataNumNoDep.Add(rowNo + rowIndex);
                    if (!ListDepNames.Contains(strDepartmentNames))
                    {
                        ListDepNames.Add(strDepartmentNames);
                    }
                    continue;
                }
                else if (deps.Count!= listDepName.Count)
                {
                    ListDataNumNoDep.Add(rowNo + rowIndex);
                    if (!ListDepNames.Contains(strDepartmentNames))
                    {
                        ListDepNames.Add(strDepartmentNames);
                    }
                    continue;
                }


                strProject = dtSource.Rows[rowNo][5].ToString().Trim();
                projectModel = listProject.FirstOrDefault(e => e.NAME == strProject);
                // A missing project is created only while no errors have been recorded. Its NUM is
                // the zero-based table row.
                if (projectModel == null && dictEmpty.Count < 1 && ListDataNumNoType.Count < 1 && ListDataNumNoCate.Count < 1 && ListDataNumNoTypeLevel.Count < 1 && ListDataNumNoQuestionLevel.Count < 1)
                {
                    projectModel = new T_BS_CHECK_PROJECT();
                    projectModel.ID = Guid.NewGuid();
                    projectModel.NAME = strProject;
                    projectModel.ENABLE_STATUS = 0;
                    projectModel.NUM = rowNo;
                    projectModel.IS_DELETED = false;
                    projectModel.ORG_ID = OrgID;
                    projectModel.CREATE_TIME = dtNow;
                    projectModel.MODIFY_TIME = dtNow;
                    listProjectAdd.Add(projectModel);
                    listProject.Add(projectModel);

                }

                T_BS_CHECK_CONTENTS modelContents = null;
                strContents = dtSource.Rows[rowNo][6].ToString().Trim();
                // Contents are matched by text within the HiddenDanger object only. A missing one
                // is created even when earlier rows failed, and a blank column 6 matches or
                // creates a content with empty text.
                modelContents = listContents.FirstOrDefault(e => e.CHECKCONTENT == strContents && BSMineTypeEnum.HiddenDanger == e.CHECKOBJECT);
                if (modelContents == null)
                {
                    modelContents = new T_BS_CHECK_CONTENTS();
                    modelContents.ID = Guid.NewGuid();
                    modelContents.CHECKCONTENT = strContents;
                    modelContents.IS_DELETED = false;
                    modelContents.ORG_ID = OrgID;
                    modelContents.CREATE_TIME = dtNow;
                    modelContents.MODIFY_TIME = dtNow;
                    modelContents.CHECKOBJECT = BSMineTypeEnum.HiddenDanger;
                    listContents.Add(modelContents);
                    listModelContentsAdd.Add(modelContents);

                }

                // A question level that is not a known enum name fails the row. Each later row
                // that needs IntQuestionLevel sets it again first.
                strQuestionLevel = dtSource.Rows[rowNo][8].ToString().Trim();
                questionLevelModel = listQuestionLevel.FirstOrDefault(e => e.NAME == strQuestionLevel);
                if (questionLevelModel != null) IntQuestionLevel = questionLevelModel.ID;
                else
                {
                    ListDataNumNoQuestionLevel.Add(rowNo + rowIndex);
                    continue;
                }
                strDescreption = dtSource.Rows[rowNo][7].ToString().Trim();
                // Questions are matched by description alone. An existing question is reused as it
                // is, and its stored demand and level are not updated from this row.
                questionModel = listQuestion.FirstOrDefault(e => !e.IS_DELETED && e.DESCREPTION == strDescreption);
                if (questionModel== null && dictEmpty.Count < 1 && ListDataNumNoType.Count < 1 && ListDataNumNoCate.Count < 1 && ListDataNumNoTypeLevel.Count < 1 && ListDataNumNoQuestionLevel.Count < 1)
                {
                    //检查要求
                    strNeeds = dtSource.Rows[rowNo][9].ToString().Trim();
                    questionModel = new T_BS_CHECK_QUESTION();
                    questionModel.ID = Guid.NewGuid();
                    questionModel.DESCREPTION = strDescreption;
                    questionModel.DEMAND = strNeeds;
                    questionModel.NUM = rowNo;
                    questionModel.ENABLE_STATUS = 0;
                    questionModel.IS_DELETED = false;
                    questionModel.ORG_ID = OrgID;
                    questionModel.QUESTION_LEVEL = (BSQuestionLevelEnum)IntQuestionLevel;
                    // A row counts as a serious risk only when its level equals BigRisk. The same
                    // rule fills the main record below.
                    questionModel.SERIOUS_RISK = (IntQuestionLevel == (int)(BSQuestionLevelEnum.BigRisk)) ? (int)BSSeriousRiskEnum.Yes : (int)(BSSeriousRiskEnum.No);
                    questionModel.CHECK_CONTENTS_ID = modelContents.ID;
                    questionModel.CREATE_TIME = dtNow;
                    questionModel.MODIFY_TIME = dtNow;
                    listQuestion.Add(questionModel);
                    listCheckQuestionAdd.Add(questionModel);

                }

                // ListDataNumNoDep is also checked here, so no main record or department link is
                // built once any row has failed. This also means every model read below was found
                // or created on this row.
                if (dictEmpty.Count < 1 && ListDataNumNoType.Count < 1 && ListDataNumNoCate.Count < 1 && ListDataNumNoTypeLevel.Count < 1
                    &&  ListDataNumNoQuestionLevel.Count < 1 && ListDataNumNoDep.Count < 1)
                {
                    var newModel = new T_BS_CHECK_MAIN();
                    newModel.ID = Guid.NewGuid();
                    newModel.CHECKOBJECT = (int)BSMineTypeEnum.HiddenDanger;
                    newModel.CHECK_PROJECT_ID = projectModel.ID;
                    newModel.CHECK_QUESTION_ID = questionModel.ID;
                    newModel.CHECKCONTENT = dtSource.Rows[rowNo][6].ToString().Trim();
                    
                    newModel.QUESTION_LEVEL = IntQuestionLevel;
                    newModel.SERIOUS_RISK = (IntQuestionLevel == (int)(BSQuestionLevelEnum.BigRisk)) ? (int)BSSeriousRiskEnum.Yes : (int)(BSSeriousRiskEnum.No);
                    newModel.CHECK_TYPE_ID = typeModel.ID;
                    newModel.CHECK_TYPE_LEVEL_ID = typeLevelModel.ID;
                    newModel.RISK_AREA_ID = riskAreaModel.ID;
                    newModel.ENABLE_STATUS = (int)BSEnableStatusEnum.Enable;
                    newModel.NUM = rowNo;
                    newModel.IS_DELETED = false;
                    newModel.ORG_ID = OrgID;
                    newModel.CREATE_TIME = dtNow;
                    newModel.MODIFY_TIME = dtNow;
                    newModel.ISRISK = false;
                    newModel.CHECK_PROJECT_CATEGORY_ID= projCateModel.ID;
                    newModel.CHECK_CONTENTS_ID = modelContents.ID;


                    listMain.Add(newModel);

                    // One link per matched department, all with RESPONOBJECT set to Company.
                    foreach (var item in deps)
                    {
                        listMainDep.Add(new T_BS_CHECK_CONTENT_MAIN_DEPARTMENT
                        {
                            ID = Guid.NewGuid(),
                            MAIN_ID = newModel.ID,
                            ORG_ID = newModel.ORG_ID,
                            DEPARTMENT_ID=item.ID,
                            RESPONOBJECT = BSPLANCHECKOBJECTEnum.Company
                        });
                    }

                }


            }


            // Builds the blank-cell message. For example, entries {4: [3, 9], 7: [1]} give
            // "行：4，列：3、9；行：7，列：1" after the final "；" is dropped and "不能为空！" is appended.
            var strDictEmpty = string.Empty;
            if (dictEmpty.Count > 0)
            {
                var intDicIndex = 0;
                foreach (var item in dictEmpty)
                {
                    strDictEmpty = strDictEmpty + "行：" + item.Key.ToString() + "，列：";

                    intDicIndex = 0;

                    foreach (var x in item.Value)
                    {
                        strDictEmpty = strDictEmpty + (intDicIndex > 0 ? "、" : "") + x.ToString();
                        intDicIndex++;
                    }
                    strDictEmpty += "；";
                }
                // Substring removes the last "；" added by the loop. This is reached only when the
                // dictionary has at least one entry.
                strDictEmpty = strDictEmpty.Substring(0, strDictEmpty.Length - 1) + "不能为空！";
            }


            var strListDataNumNoType = string.Empty;
            if (ListDataNumNoType != null && ListDataNumNoType.Count > 0)
            {
                strListDataNumNoType = "未找到检查类型:" + string.Join(",", ListTypeName) + "，行：" + string.Join(',', ListDataNumNoType);
            }

            var strDataNumNoCate = string.Empty;
            if (ListDataNumNoCate != null && ListDataNumNoCate.Count > 0)
            {
                strDataNumNoCate = "未找到检查项目分类:" + string.Join(",", ListCateName) + ",行：" + string.Join(',', ListDataNumNoCate);
            }

            var strDataNumNoTypeLevel = string.Empty;
            if (ListDataNumNoTypeLevel != null && ListDataNumNoTypeLevel.Count > 0)
            {
                strDataNumNoTypeLevel = "未找到检查层级:" + string.Join(",", ListTypeLevelName) + "，行：" + string.Join(',', ListDataNumNoTypeLevel);
            }


            var strListDataNumNoQuestionLevel = string.Empty;
            if (ListDataNumNoQuestionLevel != null && ListDataNumNoQuestionLevel.Count > 0)
            {
                strListDataNumNoQuestionLevel = "未找到问题等级，行：" + string.Join(',', ListDataNumNoQuestionLevel);
            }


            var strListDataNumNoDep = string.Empty;
            if (ListDataNumNoDep != null && ListDataNumNoDep.Count > 0)
            {
                strListDataNumNoDep = strListDataNumNoDep + "未找到责任单位" + string.Join(',', ListDepNames) + "，行：" + string.Join(',', ListDataNumNoDep);
            }




            // The messages are appended in a fixed order (blank cells, types, categories, levels,
            // question levels, departments), joined by "、" and a line break.
            if (!string.IsNullOrEmpty(strDictEmpty))
            {
                Msg += strDictEmpty;
            }


            if (!string.IsNullOrEmpty(strListDataNumNoType))
            {
                Msg += (Msg.Length > 0 ? "、\r\n" : "") + strListDataNumNoType;
            }

            if (!string.IsNullOrEmpty(strDataNumNoCate))
            {
                Msg += (Msg.Length > 0 ? "、\r\n" : "") + strDataNumNoCate;
            }
            if (!string.IsNullOrEmpty(strDataNumNoTypeLevel))
            {
                Msg += (Msg.Length > 0 ? "、\r\n" : "") + strDataNumNoTypeLevel;
            }

            if (!string.IsNullOrEmpty(strListDataNumNoQuestionLevel))
            {
                Msg += (Msg.Length > 0 ? "、\r\n" : "") + strListDataNumNoQuestionLevel;
            }

            if (!string.IsNullOrEmpty(strListDataNumNoDep))
            {
                Msg += (Msg.Length > 0 ? "、\r\n" : "") + strListDataNumNoDep;
            }


            // Any collected problem aborts the import before UnifiedCommit, so nothing from this
            // table is saved.
            if (!string.IsNullOrEmpty(Msg))
            {
                throw new Exception(Msg);
            }

            // All batches are queued inside one UnifiedCommit callback using the NoCommit save
            // helpers. Empty lists are skipped.
            UnifiedCommit(() => {


                if (listModelContentsAdd != null && listModelContentsAdd.Any())
                    BantchSaveEntityNoCommit(listModelContentsAdd);


                if (listMain!= null && listMain.Any())
                    BantchSaveEntityNoCommit(listMain);


                if (listCheckQuestionAdd != null && listCheckQuestionAdd.Any())
                    BantchSaveEntityNoCommit(listCheckQuestionAdd);
                
                
                if (listAreaAdd != null && listAreaAdd.Any())
                    BantchSaveEntityNoCommit(listAreaAdd);
                
                
                if (listProjectAdd != null && listProjectAdd.Any())
                    BantchSaveEntityNoCommit(listProjectAdd);
                
                
                if (listCheckType != null && listCheckType.Any())
                    BantchSaveEntityNoCommit(listCheckType);


                if (listCheckTypeLevel != null && listCheckTypeLevel.Any())
                    BantchSaveEntityNoCommit(listCheckTypeLevel);

                if (listMainDep != null && listMainDep.Any())
                    BantchSaveEntityNoCommit(listMainDep);

            });

            // Replaces Msg with a success summary. The main-record count is always shown, and each
            // other count appears only when it is above zero.
            Msg = "导入成功！" + "\r\n检查库：" + listMain.Count.ToString() + "条" +

                (listModelContentsAdd.Count > 0 ? "、检查内容：" + listModelContentsAdd.Count.ToString() + "条" : "") +
                (listCheckQuestionAdd.Count > 0 ? "、检查问题：" + listCheckQuestionAdd.Count.ToString() + "条" : "") +
            (listAreaAdd.Count > 0 ? "、检查区域：" + listAreaAdd.Count.ToString() + "条、" : "") +
            (listProjectAdd.Count > 0 ? "检查项目：" + listProjectAdd.Count.ToString() + "条" : "")+
            
            (listCheckType.Count > 0 ?"检查类型：" + listCheckType.Count.ToString() + "条" : "")+
            (listCheckTypeLevel.Count > 0 ? "检查类型等级：" + listCheckTypeLevel.Count.ToString() + "条" : "") + "！";

            // Success is signalled by returning true. Any failure leaves by an exception instead.
            return true;
        }

        /// <summary>
        /// 更新到数据库
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [Route("FullUpdate")]
        [HttpPost]
        public JsonActionResult<bool> FullUpdate([FromBody] T_BS_CHECK_MAIN entity)
        {
            return SafeExecute(() =>
            {
                // The navigation collections are taken off the entity and saved as separate
                // batches, so UpdateEntityNoCommit receives the entity alone.
                var listMainDep = entity.Nav_ListMainDep;
                entity.Nav_ListMainDep = null;
                var listLaw = entity.Nav_ListLaw;
                entity.Nav_ListLaw = null;

                if (listMainDep != null && listMainDep.Any())
                {
                    foreach (var item in listMainDep)
                    {
                        // Each department link's navigation object is cleared so only its own
                        // columns are saved.
                        item.Nav_Department = null;
                    }
                }


                // CHECKPROOF is always rebuilt from the linked standards, and any value sent by
                // the client is discarded. With no law links it ends up empty.
                entity.CHECKPROOF = "";
                if (listLaw != null && listLaw.Any())
                {
                    foreach (var item in listLaw)
                    {
                        // Standard names are joined with "，". Each law item must carry
                        // Nav_Standard, which is then cleared before saving.
                        entity.CHECKPROOF = entity.CHECKPROOF + (string.IsNullOrEmpty(entity.CHECKPROOF) ? "" : "，") + item.Nav_Standard.NAME;

                        item.Nav_Standard = null;
                    }
                }

                // Text over 500 characters is cut to its first 490. For example, a 520-character
                // joined string is saved as 490 characters.
                if(entity.CHECKPROOF!= null && entity.CHECKPROOF.Length > 500)
                {
                    entity.CHECKPROOF = entity.CHECKPROOF.Substring(0, 490);
                }


                // The entity update and both link batches are queued in one UnifiedCommit
                // callback.
                UnifiedCommit(() =>
                {
                    if (entity != null)
                        UpdateEntityNoCommit(entity);
                    if (listMainDep != null && listMainDep.Any())
                        BantchSaveEntityNoCommit(listMainDep);

                    if (listLaw != null && listLaw.Any())
                        BantchSaveEntityNoCommit(listLaw);

                });

                


                return true;
            });
        }


        /// <summary>
        /// 获取导出数据
        /// </summary>
        [HttpPost]
        [Route("GetOutPutData")]
        public PagedActionResult<OutPutInfo> GetOutPutData([FromBody] KeywordPageFilter pageFilter)
        {

            // Builds one OutPutInfo holding every matching row plus parallel column titles and
            // keys. It leaves the result untouched when any reference query comes back empty.
            return SafeGetPagedData<OutPutInfo>((result) =>
            {
                // Field selection and includes from the client are cleared so the query uses its
                // own shape.
                pageFilter.SelectField = null;
                pageFilter.Include = null;

                List<string> includes = new();

                Guid? CHECK_TYPE_ID = null;
                Guid? RISK_AREA_ID = null;
                BSQuestionLevelEnum? QUESTION_LEVEL = null;
                BSSeriousRiskEnum? SERIOUS_RISK = null;
                string CHECKCONTENT = string.Empty;
                string CheckTypeLevelName = string.Empty;
                string CheckProjectNAME = string.Empty;
                string CheckProjectCategoryNAME = string.Empty;

                // Check type and risk area ids are read from nested group rules as Guids. A
                // non-Guid value makes new Guid throw.
                if (pageFilter.FilterGroup.Groups != null && pageFilter.FilterGroup.Groups.Any())
                {
                    foreach (var group in pageFilter.FilterGroup.Groups)
                    {
                        if (group.Rules != null && group.Rules.Any())
                        {
                            foreach (var rule in group.Rules)
                            {
                                if (rule.Field == "CHECK_TYPE_ID" && rule.Value != null)
                                {
                                    CHECK_TYPE_ID = new Guid(rule.Value.ToString());
                                    includes.Add("Nav_CheckType");
                                }
                                else if (rule.Field == "RISK_AREA_ID" && rule.Value != null)
                                {
                                    RISK_AREA_ID = new Guid(rule.Value.ToString());
                                    includes.Add("Nav_RiskArea");
                                }

                            }
                        }
                    }
                }
                // Top-level rules supply name, content and level filters. Unknown fields are
                // ignored.
                if (pageFilter.FilterGroup.Rules != null && pageFilter.FilterGroup.Rules.Any())
                {
                    foreach (var rule in pageFilter.FilterGroup.Rules)
                    {
                        switch (rule.Field)
                        {
                            case "Nav_CheckProjectCategory.NAME":
                                CheckProjectCategoryNAME = rule.Value.ToString();
                                includes.Add("Nav_CheckProjectCategory");

                                break;
                            case "Nav_CheckProject.NAME":
                                CheckProjectNAME = rule.Value.ToString();
                                includes.Add("Nav_CheckProject");

                                break;
                            case "Nav_CheckTypeLevel.Nav_Enums.NAME":
                                CheckTypeLevelName = rule.Value.ToString();
                                includes.Add("Nav_CheckTypeLevel.Nav_Enums");

                                break;
                            case "CHECKCONTENT":
                                CHECKCONTENT = rule.Value.ToString();
                                break;
                            case "QUESTION_LEVEL":
                                // Level and risk values must be integer strings, because int.Parse
                                // throws otherwise.
                                QUESTION_LEVEL = (BSQuestionLevelEnum)int.Parse(rule.Value.ToString());
                                break;
                            case "SERIOUS_RISK":
                                SERIOUS_RISK = (BSSeriousRiskEnum)int.Parse(rule.Value.ToString());
                                break;
                            default:
                                break;
                        }

                    }
                }

                // Only records with all five links (area, question, type, project, type level) are
                // exported, newest first. pageFilter is still passed to GetEntities here.
                var list = GetEntities<T_BS_CHECK_MAIN>(e => !e.IS_DELETED
                && e.RISK_AREA_ID.HasValue
                && e.CHECK_QUESTION_ID.HasValue
                && e.CHECK_TYPE_ID.HasValue
                && e.CHECK_PROJECT_ID.HasValue
                && e.CHECK_TYPE_LEVEL_ID.HasValue
                , pageFilter).OrderByDescending(e=>e.CREATE_TIME);

                // Each early return leaves result.Data unset, so an empty export has no OutPutInfo
                // at all.
                if (list == null || !list.Any()) return;

                // The type filter can require the exact id and a type level whose enum name
                // contains the given text. Types are loaded with their levels so level names can
                // be read per row.
                Expression<Func<T_BS_CHECK_TYPE, bool>> expType = (e => !e.IS_DELETED);
                if (CHECK_TYPE_ID.HasValue)
                    expType = expType.And(e => e.ID == CHECK_TYPE_ID.Value);
                if (!string.IsNullOrEmpty(CheckTypeLevelName))
                    expType = expType.And(e => e.Nav_ListCheckTypeLevel.Where(ee => ee.Nav_Enums.NAME.Contains(CheckTypeLevelName)).Any());

               var listType = GetEntities<T_BS_CHECK_TYPE>(expType, null, new string[] 
               { 
                   "Nav_ListCheckTypeLevel.Nav_Enums",
                    
               });

                if (listType == null || !listType.Any()) return;

                // The area filter narrows only the name lookup. A record whose area is filtered
                // out still gets a row, with a null area name.
                Expression<Func<T_HM_RISK_AREA, bool>> expArea = (e => !e.IS_DELETED);
                if (RISK_AREA_ID.HasValue)
                    expArea = expArea.And(e => e.ID == RISK_AREA_ID.Value);
                var listArea = GetEntities<T_HM_RISK_AREA>(expArea);

                if (listArea == null || !listArea.Any()) return;


                // Project and category filters also narrow only name lookups, using substring
                // matches, and do not remove records.
                Expression<Func<T_BS_CHECK_PROJECT, bool>> expProject = (e => !e.IS_DELETED);
                if (!string.IsNullOrEmpty(CheckProjectNAME))
                    expProject = expProject.And(e => e.NAME.Contains(CheckProjectNAME));

                var listProject = GetEntities<T_BS_CHECK_PROJECT>(expProject);

                if (listProject == null || !listProject.Any()) return;

                Expression<Func<T_BS_CHECK_PROJECT_CATEGORY, bool>> expCate = (e => !e.IS_DELETED);
                if (!string.IsNullOrEmpty(CheckProjectCategoryNAME))
                    expCate = expCate.And(e => e.NAME.Contains(CheckProjectCategoryNAME));

                var listCate = GetEntities<T_BS_CHECK_PROJECT_CATEGORY>(expCate);

                if (listCate == null || !listCate.Any()) return;


                // Contents are filtered by text and by having at least one question at the
                // requested level. Records whose content id is not in this list are skipped.
                Expression<Func<T_BS_CHECK_CONTENTS, bool>> expContent = (e => !e.IS_DELETED);
                if (!string.IsNullOrEmpty(CHECKCONTENT))
                    expContent = expContent.And(e => e.CHECKCONTENT.Contains(CHECKCONTENT));
                if (QUESTION_LEVEL.HasValue)
                    expContent = expContent.And(e => e.Nav_ListCheckQuestion.Where(ee => (int)ee.QUESTION_LEVEL == (int)QUESTION_LEVEL.Value).Any());
                var listContent = GetEntities<T_BS_CHECK_CONTENTS>(expContent);

                if (listContent == null || !listContent.Any()) return;


                // The question filter applies level and serious risk. Records whose question is
                // not in this list are skipped.
                Expression<Func<T_BS_CHECK_QUESTION, bool>> expQuestion = (e => !e.IS_DELETED);
                if (QUESTION_LEVEL.HasValue)
                    expQuestion = expQuestion.And(e => (int)e.QUESTION_LEVEL == (int)QUESTION_LEVEL.Value);
                if (SERIOUS_RISK.HasValue)
                    expQuestion = expQuestion.And(e => e.SERIOUS_RISK == (int)SERIOUS_RISK.Value);
                var listQuestion = GetEntities<T_BS_CHECK_QUESTION>(expQuestion);

                if (listQuestion == null || !listQuestion.Any()) return;


                // All non-deleted department links and departments are loaded once and matched in
                // memory for each record.
                var listMainDep = GetEntities<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT>(e => !e.IS_DELETED && e.MAIN_ID.HasValue);
                var listDep = GetEntities<T_FM_DEPARTMENT>(e => !e.IS_DELETED);


                string strConnect = "、";


                List<OutPutData> listData = new();
                OutPutData model;

                List<string> ListDepNames;
                T_BS_CHECK_QUESTION questionModel;

                BSPLANCHECKOBJECTEnum? BSPLANCHECKOBJECTModel;
                T_BS_CHECK_TYPE typeModel;

                // Each record becomes one export row. The checks below decide whether it is
                // skipped.
                foreach (var item in list)
                {
                    ListDepNames = new List<string>();
                    BSPLANCHECKOBJECTModel = null;
                    // Department links are attached by MAIN_ID.
                    item.Nav_ListMainDep = listMainDep.Where(e => e.MAIN_ID.Value == item.ID).ToList();
                    if (item.Nav_ListMainDep != null && item.Nav_ListMainDep.Any())
                    {
                        foreach (var itemDep in item.Nav_ListMainDep)
                        {
                            // Only non-deleted links with a department id count. The
                            // responsibility object shown is the one from the last such link.
                            if (!itemDep.IS_DELETED && itemDep.DEPARTMENT_ID.HasValue)
                            {
                                ListDepNames.Add(listDep.FirstOrDefault(e => e.ID == itemDep.DEPARTMENT_ID.Value)?.NAME);
                                BSPLANCHECKOBJECTModel = itemDep.RESPONOBJECT;
                            }
                        }
                    }
                    else BSPLANCHECKOBJECTModel = null;

                    // Records with no usable department link are left out of the export.
                    if (!ListDepNames.Any()) continue;

                    questionModel = listQuestion.FirstOrDefault(e => e.ID == item.CHECK_QUESTION_ID.Value);
                    if (questionModel == null || !listContent.Any(e => e.ID == item.CHECK_CONTENTS_ID)) continue;

                    // The type must be in the filtered type list, so the type and level-name
                    // filters act here.
                    typeModel = listType.FirstOrDefault(e => e.ID == item.CHECK_TYPE_ID.Value);
                    if (typeModel == null) continue;

                    model = new OutPutData();
                    model.CHECKOBJECT = ((BSMineTypeEnum)item.CHECKOBJECT).GetDescription();

                    // The area, category, level and project names come from lookups that may
                    // return null, which leaves the cell empty.
                    model.AREA_NAME = listArea.FirstOrDefault(e => e.ID == item.RISK_AREA_ID.Value)?.NAME;
                    model.CHECK_TYPE_NAME = typeModel.NAME;
                    model.CHECK_PROJECT_CATEGORY_NAME = listCate.FirstOrDefault(e => e.ID == item.CHECK_PROJECT_CATEGORY_ID)?.NAME;
                    // The level name is found among the type's own loaded levels by
                    // CHECK_TYPE_LEVEL_ID.
                    model.CHECK_TYPE_LEVEL_NAME = typeModel.Nav_ListCheckTypeLevel.FirstOrDefault(e => e.ID ==item.CHECK_TYPE_LEVEL_ID)?.Nav_Enums?.NAME;
                    model.List_DEPARTMENT_NAME = string.Join(strConnect, ListDepNames);
                    // The check-cycle column is always exported blank.
                    model.JCZQ = "";
                    model.CHECK_PROJECT_NAME = listProject.FirstOrDefault(e => e.ID == item.CHECK_PROJECT_ID.Value)?.NAME;
                    model.CHECKCONTENT = item.CHECKCONTENT;

                    
                    model.CHECKPROOF = item.CHECKPROOF;
                    model.DESCREPTION = questionModel.DESCREPTION;
                    model.QUESTION_LEVEL = ((BSQuestionLevelEnum)item.QUESTION_LEVEL).GetDescription();
                    // The serious-risk cell is filled only for Yes and stays unset otherwise.
                    if (item.SERIOUS_RISK == (int)BSSeriousRiskEnum.Yes) model.SERIOUS_RISK = "是";
                    model.DEMAND = questionModel.DEMAND;
                    model.RESPONOBJECT = BSPLANCHECKOBJECTModel.HasValue ? BSPLANCHECKOBJECTModel.GetDescription() : "";

                    listData.Add(model);
                }

                // The title list and key list below have the same 15 entries in the same order.
                // Each title belongs to the OutPutData field named at the same position.
                var data = new OutPutInfo();
                data.listData = listData;

                /// 列数据标题
                data.listColDataTitle = new List<string>
                    {"检查范围","检查区域","检查类型", "检查项目分类",
                        "检查层级","责任单位","检查周期","检查项目",
                        "检查内容","检查依据", "检查问题描述","检查问题等级",
                        "重大隐患类别","整改建议与措施","责任人" };

                /// 列标识
                data.listColDataIndex = new List<string>
                    { "CHECKOBJECT","AREA_NAME","CHECK_TYPE_NAME","CHECK_PROJECT_CATEGORY_NAME",
                        "CHECK_TYPE_LEVEL_NAME", "List_DEPARTMENT_NAME", "JCZQ","CHECK_PROJECT_NAME",
                        "CHECKCONTENT","CHECKPROOF", "DESCREPTION","QUESTION_LEVEL",
                        "SERIOUS_RISK","DEMAND","RESPONOBJECT" };

                // The page result holds a single OutPutInfo, and TotalCount is the number of
                // exported rows, not a page size.
                result.Data = new List<OutPutInfo> { data };
                result.TotalCount = listData.Count();
            });
        }

    }


}

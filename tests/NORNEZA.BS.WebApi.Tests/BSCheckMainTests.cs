/*
 * Tests the check library end to end. A workbook built in memory with NPOI is uploaded as a
 * multipart form to the import endpoint. The imported rows are then paged, read, saved with linked
 * standards, and exported. The import resolves departments, level enums and project categories by
 * name, so ImportTwoItems inserts those first. Its per-test prefix also scopes the later
 * CHECKCONTENT filters. The failure tests check the exact error text and that nothing was stored.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.SC.SC;
using NPOI.XSSF.UserModel;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J4: the check library is imported from Excel, listed, read, saved and exported.
    /// </summary>
    public class BSCheckMainTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSCheckMainTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>A workbook as the import reads it: three title rows, then one row per item (10 columns).</summary>
        private static byte[] Workbook(params string[][] rows)
        {
            using var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("检查库");
            // Row 0 holds the title, row 1 stays empty and row 2 holds the column titles. Data
            // therefore starts at index 3, which is row 4 when counted from 1, the number the
            // refusal test expects in its error.
            sheet.CreateRow(0).CreateCell(0).SetCellValue("检查库导入");
            var titles = sheet.CreateRow(2);
            var names = new[] { "区域", "检查类型", "项目分类", "检查层级", "责任单位", "检查项目", "检查内容", "检查问题描述", "检查问题等级", "检查要求" };
            for (int c = 0; c < names.Length; c++)
                titles.CreateCell(c).SetCellValue(names[c]);
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(3 + r);
                // An empty string leaves the cell uncreated, so the import sees it as missing. The
                // refusal test blanks indexes 2 and 9, reported as columns 3 and 10.
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] != "")
                        row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using var stream = new MemoryStream();
            // The workbook is written to memory, and the bytes are returned before both usings
            // dispose.
            workbook.Write(stream);
            return stream.ToArray();
        }

        private async Task<JObject> Import(string fileName, byte[] workbook)
        {
            using var form = new MultipartFormDataContent();
            // The organisation is sent as a plain form field named OrgId next to the file part
            // named "file".
            form.Add(new StringContent(ApiFactory.OrgId.ToString()), "OrgId");
            form.Add(new ByteArrayContent(workbook), "file", fileName);
            // Posts through the raw client at the full route, because api.Post sends JSON rather
            // than multipart content.
            var response = await api.Client().PostAsync("api/BS/BSCheckMain/GetImportData", form);
            // Only a non-success status throws here. A refused import still parses, with
            // IsSuccessful false, as the empty-sheet case shows.
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>Departments, level enum and category the import looks up by name; then a major and a general item.</summary>
        private async Task<JObject> ImportTwoItems(string p)
        {
            // The names must match the workbook cells exactly: column 5 of the first row joins
            // both department names with "、", and column 3 names the inserted category.
            api.Insert(new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = p + "安全部", ORG_ID = ApiFactory.OrgId },
                new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = p + "机电队", ORG_ID = ApiFactory.OrgId },
                new T_FM_ENUMS { ID = Guid.NewGuid(), NAME = p + "公司级", ORG_ID = ApiFactory.OrgId },
                new T_BS_CHECK_PROJECT_CATEGORY { ID = Guid.NewGuid(), NAME = p + "设备设施", ORG_ID = ApiFactory.OrgId });
            // The first row is the major-hazard item with two responsible departments; the second
            // is a general item with one.
            return await Import(p + ".xlsx", Workbook(
                new[] { p + "主井口", p + "日常检查", p + "设备设施", p + "公司级", p + "安全部、" + p + "机电队", p + "提升设备", p + "检查制动", p + "制动失灵", "重大隐患", "停用维修" },
                new[] { p + "采掘面", p + "日常检查", p + "设备设施", p + "公司级", p + "机电队", p + "通风", p + "检查风量", p + "风量不足", "一般隐患", "调整风机" }));
        }

        /// <summary>
        /// Unlike the paging helpers, this sends no page or order fields. The CHECKCONTENT rule
        /// comes first and any extra rules are appended by Concat.
        /// </summary>
        private static object ContentRule(string text, params object[] more) =>
            new { FilterGroup = new { Rules = new object[] { new { Field = "CHECKCONTENT", Operate = 3, Value = text } }.Concat(more).ToArray() } };

        /// <summary>
        /// The export reply nests its rows in the listData of the first Data element.
        /// </summary>
        private static JToken[] Exported(JObject result) => result["Data"][0]["listData"].ToArray();

        [Fact]
        public async Task ImportedItemsAreListedReadSavedAndExported()
        {
            var imported = await ImportTwoItems("J4A");
            // Only the start of the message is checked, which includes the count of 2 imported
            // items.
            Assert.StartsWith("导入成功！\r\n检查库：2条", (string)imported["Data"]["Data"]);

            // The assertions below rely on the major item coming first under this QUESTION_LEVEL
            // order.
            var page = await api.Post("CheckMain/OrderPaged", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "CHECKCONTENT", Operate = 3, Value = "J4A" } } }, Orders = new[] { new { Field = "QUESTION_LEVEL", Order = 0 } } });
            Assert.Equal(2, (int)page["TotalCount"]);
            // Only the date part is compared, since the import stamps CREATE_TIME at run time.
            Assert.Equal(DateTime.Today, ((DateTime)page["Data"][0]["CREATE_TIME"]).Date);
            var mainId = (Guid)page["Data"][0]["ID"];

            var main = (JObject)(await api.Post("BSCheckMain/Get", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Operate = 1, Value = mainId.ToString() } } } }))["Data"];
            // The read fills description fields for check object, question level and serious risk
            // that the stored row does not hold as text.
            Assert.Equal(new[] { "隐患", "重大隐患", "是" }, new[] { (string)main["CHECKOBJECT_DESCRIPTION"], (string)main["QUESTION_LEVE_DESCRIPTION"], (string)main["SERIOUS_RISK_DESCRIPTION"] });

            var laws = new[] { new T_SC_STANDARD_CREATE { ID = Guid.NewGuid(), NAME = "煤矿安全规程" }, new T_SC_STANDARD_CREATE { ID = Guid.NewGuid(), NAME = "金属非金属矿山安全规程" } };
            api.Insert(laws);
            // Two stored standards are attached as Nav_ListLaw, each with its name under
            // Nav_Standard. After the save, CHECKPROOF holds those names joined by a full-width
            // comma in list order.
            main["Nav_ListLaw"] = JArray.FromObject(laws.Select(e => new { CHECK_MAIN_ID = mainId, STANDARD_ID = e.ID, Nav_Standard = new { e.NAME } }));
            Assert.True((bool)(await api.Post("BSCheckMain/FullUpdate", main))["Data"]);
            Assert.Equal("煤矿安全规程，金属非金属矿山安全规程", api.Find<T_BS_CHECK_MAIN>(mainId).CHECKPROOF);

            var rows = Exported(await api.Post("BSCheckMain/GetOutPutData", ContentRule("J4A")));
            Assert.Equal(2, rows.Length);
            var major = rows.Single(e => (string)e["CHECKCONTENT"] == "J4A检查制动");
            // The export resolves area, check type, level and question names and turns the
            // serious-risk flag into display text.
            Assert.Equal(new[] { "J4A主井口", "J4A日常检查", "J4A公司级", "J4A制动失灵", "是", "煤矿安全规程，金属非金属矿山安全规程" },
                new[] { "AREA_NAME", "CHECK_TYPE_NAME", "CHECK_TYPE_LEVEL_NAME", "DESCREPTION", "SERIOUS_RISK", "CHECKPROOF" }.Select(e => (string)major[e]));
            // The department names are sorted before comparing because the test does not fix the
            // order they are joined in.
            Assert.Equal(new[] { "J4A安全部", "J4A机电队" }, ((string)major["List_DEPARTMENT_NAME"]).Split('、').Order());
        }

        [Fact]
        public async Task ImportRefusesAnEmptySheetAndRowsItCannotPlaceAndSavesNothing()
        {
            // With no rows, the sheet has only its title rows, and the import refuses it.
            var empty = await Import("J4B-empty.xlsx", Workbook());
            Assert.False((bool)empty["IsSuccessful"]);
            Assert.Equal("未获取到导入数据", (string)empty["ErrorMessage"]);

            // Row 4 is missing columns 3 and 10. Row 5 names a category that was never inserted.
            var bad = await Import("J4B.xlsx", Workbook(
                new[] { "J4B区域", "J4B类型", "", "层级", "部门", "项目", "内容", "问题", "一般隐患", "" },
                new[] { "J4B区域", "J4B类型", "J4B无此分类", "层级", "部门", "项目", "内容", "问题", "一般隐患", "要求" }));
            Assert.False((bool)bad["IsSuccessful"]);
            // Both problems come back in one message, separated by CRLF, so every row is checked
            // before the import refuses.
            Assert.Equal("行：4，列：3、10不能为空！、\r\n未找到检查项目分类:J4B无此分类,行：5", (string)bad["ErrorMessage"]);
            // No check type named in the file exists afterwards, so the refused import stored none
            // of its lookups.
            Assert.Empty((JArray)(await api.Post("CheckType/Entities", new { FilterGroup = new { Rules = new[] { new { Field = "NAME", Operate = 1, Value = "J4B类型" } } } }))["Data"]);
        }

        [Fact]
        public async Task ExportKeepsOnlyItemsOfTheAskedSeriousRiskAndLevel()
        {
            await ImportTwoItems("J4C");
            // SERIOUS_RISK 1 keeps only the brake item, the one imported as a major hazard.
            var serious = Exported(await api.Post("BSCheckMain/GetOutPutData", ContentRule("J4C", new { Field = "SERIOUS_RISK", Operate = 1, Value = "1" })));
            Assert.Equal("J4C检查制动", (string)Assert.Single(serious)["CHECKCONTENT"]);
            // QUESTION_LEVEL 20 keeps only the air-volume item, imported as a general hazard.
            var general = Exported(await api.Post("BSCheckMain/GetOutPutData", ContentRule("J4C", new { Field = "QUESTION_LEVEL", Operate = 1, Value = "20" })));
            Assert.Equal("J4C检查风量", (string)Assert.Single(general)["CHECKCONTENT"]);

            // The stored entity is read back, its category is cleared, and the entity itself is
            // posted as the update body.
            var main = api.Rows<T_BS_CHECK_MAIN>(e => e.CHECKCONTENT == "J4C检查风量").Single();
            main.CHECK_PROJECT_CATEGORY_ID = null;
            Assert.True((bool)(await api.Post("BSCheckMain/FullUpdate", main))["Data"]);
            var uncategorized = Exported(await api.Post("BSCheckMain/GetOutPutData", ContentRule("J4C", new { Field = "QUESTION_LEVEL", Operate = 1, Value = "20" })));
            // An item without a category is still exported, with a null category name.
            Assert.Null((string)Assert.Single(uncategorized)["CHECK_PROJECT_CATEGORY_NAME"]);
        }

        [Fact]
        public async Task FullUpdateThatFailsLeavesTheItemUnchanged()
        {
            var main = new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), CHECKCONTENT = "J4D原内容", ORG_ID = ApiFactory.OrgId };
            api.Insert(main);
            // The only law points at a standard id that was never stored, which makes the save
            // fail.
            var result = await api.Post("BSCheckMain/FullUpdate", new { main.ID, CHECKCONTENT = "J4D改后", Nav_ListLaw = new[] { new { CHECK_MAIN_ID = main.ID, STANDARD_ID = Guid.NewGuid(), Nav_Standard = new { NAME = "不存在的规程" } } } });
            Assert.False((bool)result["IsSuccessful"]);
            // The new CHECKCONTENT sent in the same call was not kept, so the failed update
            // changed nothing.
            Assert.Equal("J4D原内容", api.Find<T_BS_CHECK_MAIN>(main.ID).CHECKCONTENT);
        }
    }
}

/*
 * Exercises the check-contents endpoints through the shared ApiFactory fixture. It covers saving a
 * content with its child questions, areas and check types, refusing saves that cannot be stored,
 * and paging contents by site type. Tests post JSON with api.Post and then check either the
 * returned JObject or the rows read back with api.Find. Rows for the filtering cases are inserted
 * directly with api.Insert. Each test filters on its own content prefix, which keeps rows other
 * tests put into the shared fixture out of its results.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J3: check contents with their questions, areas and check types.
    /// </summary>
    public class BSCheckContentsTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSCheckContentsTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// Builds page 1 with 20 rows, ordered by CHECKCONTENT. Prepend puts the CHECKCONTENT rule
        /// for the text ahead of any extra rules. The tests rely on that rule to return only
        /// contents carrying the given prefix.
        /// </summary>
        private static object Like(string text, params object[] more) => new { PageIndex = 1, Limit = 20, FilterGroup = new { Rules = more.Prepend(new { Field = "CHECKCONTENT", Operate = 3, Value = text }).ToArray() }, Orders = new[] { new { Field = "CHECKCONTENT", Order = 0 } } };

        /// <summary>
        /// Keeps the page's row order, so the assertions also check the order the endpoint sorted
        /// by.
        /// </summary>
        private static string[] Contents(JObject page) => page["Data"].Select(e => (string)e["CHECKCONTENT"]).ToArray();

        private void InsertContents(string prefix, params BSMineTypeEnum[] types)
        {
            // Each content's text is the prefix plus the enum's integer value. With "MT-" and the
            // four types used below, this gives MT-0, MT-1, MT-10 and MT-20, the values the
            // assertions expect.
            api.Insert(types.Select(t => new T_BS_CHECK_CONTENTS { ID = Guid.NewGuid(), CHECKCONTENT = $"{prefix}{(int)t}", CHECKOBJECT = t, ORG_ID = ApiFactory.OrgId }).ToArray());
        }

        [Fact]
        public async Task ContentsAreSavedWithTheirChildrenAndListed()
        {
            var id = Guid.NewGuid();
            // The question already carries the content's id, so the save can tie it to the content
            // created in the same call.
            var question = new { ID = Guid.NewGuid(), DESCREPTION = "灭火器过期", DEMAND = "更换", QUESTION_LEVEL = 20, CHECK_CONTENTS_ID = id };
            var saved = await api.Post("BSCheckContents/FullUpdateS", new { ID = id, CHECKCONTENT = "J3-灭火器", StrCheckObject = "煤矿", Nav_ListCheckQuestion = new[] { question } });
            Assert.True((bool)saved["Data"]);
            // The stored check object is read straight from the store, not from the response.
            Assert.Equal(BSMineTypeEnum.General, api.Find<T_BS_CHECK_CONTENTS>(id).CHECKOBJECT);
            Assert.Equal(id, api.Find<T_BS_CHECK_QUESTION>(question.ID).CHECK_CONTENTS_ID);

            var contentId = Guid.NewGuid();
            var child = new { ID = Guid.NewGuid(), CHECK_CONTENT_ID = contentId };
            // All three child lists point back to the new content through CHECK_CONTENT_ID, but
            // only the question child is checked afterwards.
            var full = await api.Post("BSCheckContents/FullUpdate", new { ID = contentId, Nav_ListContentQuestions = new[] { child }, Nav_ListContentAreas = new[] { new { ID = Guid.NewGuid(), CHECK_CONTENT_ID = contentId } }, Nav_ListContentCheckTypes = new[] { new { ID = Guid.NewGuid(), CHECK_CONTENT_ID = contentId } } });
            Assert.True((bool)full["Data"]);
            Assert.Equal(contentId, api.Find<T_BS_CHECK_CONTENT_QUESTION>(child.ID).CHECK_CONTENT_ID);

            Assert.Equal(new[] { "J3-灭火器" }, Contents(await api.Post("BSCheckContents/OrderPagedObject", Like("J3-"))));
            // The extra CHECKOBJECT rule follows the content rule, and the saved content still
            // comes back.
            Assert.Equal(new[] { "J3-灭火器" }, Contents(await api.Post("BSCheckContents/OrderPagedSuitAll", Like("J3-", new { Field = "CHECKOBJECT", Operate = 1, Value = "0" }))));
        }

        [Fact]
        public async Task ContentWithoutAQuestionOrThatFailsToSaveIsRefusedAndNotStored()
        {
            var id = Guid.NewGuid();
            // An empty question list is refused before anything is written.
            var result = await api.Post("BSCheckContents/FullUpdateS", new { ID = id, CHECKCONTENT = "J3-empty", Nav_ListCheckQuestion = new object[0] });
            Assert.False((bool)result["IsSuccessful"]);
            Assert.Equal("检查问题不能为空！", (string)result["ErrorMessage"]);
            // The question points at a different, unsaved contents id, so this second save fails.
            var orphan = new { ID = Guid.NewGuid(), DESCREPTION = "无主问题", CHECK_CONTENTS_ID = Guid.NewGuid() };
            Assert.False((bool)(await api.Post("BSCheckContents/FullUpdateS", new { ID = id, CHECKCONTENT = "J3-failed", StrCheckObject = "煤矿", Nav_ListCheckQuestion = new[] { orphan } }))["IsSuccessful"]);
            // The same id was used for both attempts, and neither left a row behind.
            Assert.Null(api.Find<T_BS_CHECK_CONTENTS>(id));
        }

        [Fact]
        public async Task UsersSeeContentOfTheirSiteTypesAndForAllOrEverythingWithoutTypes()
        {
            InsertContents("MT-", BSMineTypeEnum.All, BSMineTypeEnum.煤矿, BSMineTypeEnum.General, BSMineTypeEnum.HiddenDanger);
            // MineType lists the department's site types as comma-separated integers, here the
            // values of 煤矿 and General.
            var department = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "煤矿部", MineType = "1,10", ORG_ID = ApiFactory.OrgId };
            var miner = new T_FM_USER { ID = Guid.NewGuid(), NAME = "miner", DEPARTMENT_ID = department.ID, ORG_ID = ApiFactory.OrgId };
            api.Insert(department, miner);

            // With the miner's id given to Post, MT-20 (HiddenDanger) drops out. MT-0 (All) stays
            // alongside the two types listed on the department.
            Assert.Equal(new[] { "MT-0", "MT-1", "MT-10" }, Contents(await api.Post("BSCheckContents/OrderPagedObject", Like("MT-"), miner.ID)));
            // Without a user, every prefixed content is returned.
            Assert.Equal(new[] { "MT-0", "MT-1", "MT-10", "MT-20" }, Contents(await api.Post("BSCheckContents/OrderPagedObject", Like("MT-"))));
        }

        [Fact]
        public async Task SuitAllKeepsASiteTypeRuleOtherThanAll()
        {
            InsertContents("SA-", BSMineTypeEnum.All, BSMineTypeEnum.General, BSMineTypeEnum.HiddenDanger);
            // A CHECKOBJECT rule of 10 keeps only the General row; the rows for All (0) and
            // HiddenDanger (20) are not added to it.
            var general = await api.Post("BSCheckContents/OrderPagedSuitAll", Like("SA-", new { Field = "CHECKOBJECT", Operate = 1, Value = "10" }));
            Assert.Equal(new[] { "SA-10" }, Contents(general));
        }
    }
}

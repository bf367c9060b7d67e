/*
 * Tests the question lookups for a check item: GetCheckDetailDESCREPTION,
 * GetRejectCheckDetailDESCREPTION, and the demand and risk pages. Each test builds an Item from
 * fresh area, level, project, category, safe check and detail rows. Library rows (T_BS_CHECK_MAIN)
 * then tie questions to that item's keys. Item.Rules turns those keys into filter rules for the
 * lookup, while the reject lookup finds the same item from the detail id alone. Most results
 * include a default entry "无", and the tests pin down where it sits, whether TotalCount counts it,
 * and when it is left out.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J7: check questions for a check item, a demand, a risk and a rejected detail.
    /// </summary>
    public class BSCheckQuestionTests : IClassFixture<ApiFactory>
    {
        private const string None = "55555555-5555-5555-5555-555555555555";

        private readonly ApiFactory api;

        public BSCheckQuestionTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>One check item of the library: its keys, a safe check on its level and a detail of that check.</summary>
        private class Item
        {
            /// <summary>
            /// Every Item gets new ids, so library rows from different tests never share keys.
            /// </summary>
            public T_HM_RISK_AREA Area = new() { ID = Guid.NewGuid(), NAME = "区域", ORG_ID = ApiFactory.OrgId };
            public T_BS_CHECK_TYPE_LEVEL Level = new() { ID = Guid.NewGuid(), CODE = "L", ORG_ID = ApiFactory.OrgId };
            public T_BS_CHECK_PROJECT Project = new() { ID = Guid.NewGuid(), NAME = "项目", ORG_ID = ApiFactory.OrgId };
            public T_BS_CHECK_PROJECT_CATEGORY Category = new() { ID = Guid.NewGuid(), NAME = "类别", ORG_ID = ApiFactory.OrgId };
            /// <summary>
            /// Check, Detail and Content are filled by InsertItem. Rules reads Check.ID, so it must
            /// not be used on an Item built any other way.
            /// </summary>
            public T_BS_SAFE_CHECK Check;
            public T_BS_SAFE_CHECK_DETAIL Detail;
            public string Content;

            /// <summary>
            /// A null question gives a row with no question id and level 0. The default enable
            /// value of 0 gives rows the lookups count, unlike rows given NotEnabled.
            /// </summary>
            public T_BS_CHECK_MAIN Main(T_BS_CHECK_QUESTION question, int enable = 0) => new()
            {
                ID = Guid.NewGuid(), RISK_AREA_ID = Area.ID, CHECK_TYPE_LEVEL_ID = Level.ID, CHECK_PROJECT_ID = Project.ID, CHECK_PROJECT_CATEGORY_ID = Category.ID,
                CHECKCONTENT = Content, CHECK_QUESTION_ID = question?.ID, QUESTION_LEVEL = (int)(question?.QUESTION_LEVEL ?? 0), ENABLE_STATUS = enable, ORG_ID = ApiFactory.OrgId,
            };

            /// <summary>
            /// These rules carry no Operate. They match the library rows on the item's four keys
            /// and content, and select the safe check by id.
            /// </summary>
            public object Rules => new[]
            {
                new { Field = "RISK_AREA_ID", Value = Area.ID.ToString() }, new { Field = "CHECK_PROJECT_ID", Value = Project.ID.ToString() },
                new { Field = "CHECK_PROJECT_CATEGORY_ID", Value = Category.ID.ToString() }, new { Field = "CHECKCONTENT", Value = Content },
                new { Field = "SAFE_CHECK_ID", Value = Check.ID.ToString() },
            };
        }

        private Item InsertItem(string content, BSMineTypeEnum checkObject = BSMineTypeEnum.General)
        {
            var item = new Item { Content = content };
            // The check is on the item's level. Its CHECKOBJECT is stored as the enum's integer,
            // General unless a test passes another type.
            item.Check = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), NAME = "检查", CHECKOBJECT = (int)checkObject, CHECK_TYPE_LEVEL_ID = item.Level.ID, ORG_ID = ApiFactory.OrgId };
            // The detail repeats the item's keys and content so the reject lookup can start from
            // its id alone.
            item.Detail = new T_BS_SAFE_CHECK_DETAIL { ID = Guid.NewGuid(), SAFE_CHECK_ID = item.Check.ID, RISK_AREA_ID = item.Area.ID, CHECK_PROJECT_ID = item.Project.ID, CHECK_PROJECT_CATEGORY_ID = item.Category.ID, DEPARTMENT_ID = api.Department.ID, CHECKCONTENT = content, ORG_ID = ApiFactory.OrgId };
            api.Insert(item.Area, item.Level, item.Project, item.Category, item.Check, item.Detail);
            return item;
        }

        /// <summary>
        /// contentsId links the question to a check-contents row, which only the fallback test
        /// uses.
        /// </summary>
        private static T_BS_CHECK_QUESTION Question(string text, BSQuestionLevelEnum level, Guid? contentsId = null, string demand = null) =>
            new() { ID = Guid.NewGuid(), DESCREPTION = text, DEMAND = demand, QUESTION_LEVEL = level, CHECK_CONTENTS_ID = contentsId, ORG_ID = ApiFactory.OrgId };

        /// <summary>
        /// Without a keyword there is one group holding the rules. A keyword adds a second group
        /// with a DESCREPTION rule that narrows the list, and then the default entry goes too.
        /// </summary>
        private static object Lookup(object rules, string keyword = null) => new
        {
            FilterGroup = new { Groups = keyword == null ? new object[] { new { Rules = rules } } : new object[] { new { Rules = rules }, new { Rules = new[] { new { Field = "DESCREPTION", Value = keyword } } } } },
        };

        private static string[] Texts(JObject result) => result["Data"].Select(e => (string)e["DESCREPTION"]).ToArray();

        [Fact]
        public async Task QuestionsAreFoundForAnItemADemandARiskAndARejectedDetail()
        {
            var item = InsertItem("J7-灭火器");
            var expired = Question("J7-过期", BSQuestionLevelEnum.General, demand: "J7-更换");
            var missing = Question("J7-缺失", BSQuestionLevelEnum.BigRisk, demand: "J7-更换");
            api.Insert(expired, missing);
            // Both questions share a demand and are linked to the item through one library row
            // each.
            api.Insert(item.Main(expired), item.Main(missing));

            var found = await api.Post("BSCheckQuestion/GetCheckDetailDESCREPTION", Lookup(item.Rules));
            // The default comes first. The two questions follow in no fixed order, so they are
            // compared after sorting.
            Assert.Equal("无", Texts(found)[0]);
            Assert.Equal(new[] { "J7-缺失", "J7-过期" }.Order(), Texts(found).Skip(1).Order());
            // Three entries come back, but TotalCount is 2, so the default is not counted here.
            Assert.Equal(2, (int)found["TotalCount"]);
            // Each question carries its library row under Nav_Main, with the level description for
            // BigRisk.
            Assert.Equal("重大隐患", (string)found["Data"].First(e => (string)e["DESCREPTION"] == "J7-缺失")["Nav_Main"]["QUESTION_LEVE_DESCRIPTION"]);

            var rejected = await api.Post("BSCheckQuestion/GetRejectCheckDetailDESCREPTION", Lookup(new[] { new { Field = "ID", Value = item.Detail.ID.ToString() } }));
            Assert.Equal("无", Texts(rejected)[0]);
            Assert.Equal(new[] { "J7-缺失", "J7-过期" }.Order(), Texts(rejected).Skip(1).Order());
            // The reject lookup gives the level as QUESTION_LEVEL_SHOW on the question itself.
            Assert.Equal("一般隐患", (string)rejected["Data"].First(e => (string)e["DESCREPTION"] == "J7-过期")["QUESTION_LEVEL_SHOW"]);

            var demands = await api.Post("BSCheckQuestion/OrderPagedDisDemand", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "DEMAND", Operate = 3, Value = "J7-" } } } });
            // The two questions share one demand, so the demand page lists it once.
            Assert.Equal(new[] { "J7-更换" }, demands["Data"].Select(e => (string)e["DEMAND"]));

            var risks = await api.Post("BSCheckQuestion/OrderPagedRisk", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "DESCREPTION", Operate = 3, Value = "J7-" } } }, Orders = new[] { new { Field = "QUESTION_LEVEL", Order = 0 } } });
            // Under this QUESTION_LEVEL order, the BigRisk question comes first with serious risk
            // Yes, and the General one follows with No.
            Assert.Equal(new[] { (int)BSSeriousRiskEnum.Yes, (int)BSSeriousRiskEnum.No }, risks["Data"].Select(e => (int)e["SERIOUS_RISK"]));
        }

        [Fact]
        public async Task OnlyEnabledLibraryRowsWithAQuestionCountAndEachQuestionOnce()
        {
            var item = InsertItem("EQ-通道");
            var blocked = Question("EQ-堵塞", BSQuestionLevelEnum.General);
            var disabled = Question("EQ-停用", BSQuestionLevelEnum.General);
            api.Insert(blocked, disabled);
            // The blocked question has two rows. One row is disabled and one has no question.
            api.Insert(item.Main(blocked), item.Main(blocked), item.Main(disabled, (int)BSEnableStatusEnum.NotEnabled), item.Main(null));

            // The duplicate collapses, and the disabled and question-less rows add nothing.
            Assert.Equal(new[] { "无", "EQ-堵塞" }, Texts(await api.Post("BSCheckQuestion/GetCheckDetailDESCREPTION", Lookup(item.Rules))));
            Assert.Equal(new[] { "无", "EQ-堵塞" }, Texts(await api.Post("BSCheckQuestion/GetRejectCheckDetailDESCREPTION", Lookup(new[] { new { Field = "ID", Value = item.Detail.ID.ToString() } }))));
            // The keyword group also drops the default, since "无" does not match "堵塞".
            Assert.Equal(new[] { "EQ-堵塞" }, Texts(await api.Post("BSCheckQuestion/GetCheckDetailDESCREPTION", Lookup(item.Rules, "堵塞"))));
        }

        [Fact]
        public async Task WithoutLibraryRowsTheContentQuestionsOfTheChecksObjectOrOnlyTheDefaultAreGiven()
        {
            // No library row exists for this item, only a check-contents row with the same text
            // and object, which owns two questions.
            var item = InsertItem("LB-照明");
            var contents = new T_BS_CHECK_CONTENTS { ID = Guid.NewGuid(), CHECKCONTENT = "LB-照明", CHECKOBJECT = BSMineTypeEnum.General, ORG_ID = ApiFactory.OrgId };
            api.Insert(contents);
            api.Insert(Question("LB-照明不足", BSQuestionLevelEnum.General, contents.ID), Question("LB-灯具损坏", BSQuestionLevelEnum.General, contents.ID));

            var library = await api.Post("BSCheckQuestion/GetCheckDetailDESCREPTION", Lookup(item.Rules));
            // In this fallback the default comes last, not first as with library rows.
            Assert.Equal("无", Texts(library).Last());
            // Ordinal order makes the comparison independent of culture-specific sorting of the
            // Chinese text.
            Assert.Equal(new[] { "LB-灯具损坏", "LB-照明不足" }, Texts(library).SkipLast(1).Order(StringComparer.Ordinal));
            // TotalCount is 3 here, so the fallback counts the default, unlike the library case.
            Assert.Equal(3, (int)library["TotalCount"]);

            var otherObject = new[] { new { Field = "CHECKCONTENT", Value = "LB-照明" }, new { Field = "CHECKOBJECT", Value = ((int)BSMineTypeEnum.HiddenDanger).ToString() } };
            // A check object other than the contents' General finds none of its questions.
            Assert.Equal(new[] { "无" }, Texts(await api.Post("BSCheckQuestion/GetCheckDetailDESCREPTION", Lookup(otherObject))));
            // A body with no filter at all still gets the default.
            Assert.Equal(new[] { "无" }, Texts(await api.Post("BSCheckQuestion/GetCheckDetailDESCREPTION", new { })));
        }

        [Fact]
        public async Task ARejectedDetailWithoutLibraryRowsGivesTheDefaultOnlyForItsKeywordAndABadIdIsRefused()
        {
            var item = InsertItem("RJ-护栏");
            var rules = new[] { new { Field = "ID", Value = item.Detail.ID.ToString() } };
            // The reject lookup has no fallback: with no library rows and no keyword, it returns
            // nothing, not even the default.
            Assert.Empty(Texts(await api.Post("BSCheckQuestion/GetRejectCheckDetailDESCREPTION", Lookup(rules))));
            // A keyword matching the default brings back that one entry.
            Assert.Equal(new[] { "无" }, Texts(await api.Post("BSCheckQuestion/GetRejectCheckDetailDESCREPTION", Lookup(rules, "无"))));

            var bad = await api.Post("BSCheckQuestion/GetRejectCheckDetailDESCREPTION", Lookup(new[] { new { Field = "ID", Value = "not-a-guid" } }));
            Assert.False((bool)bad["IsSuccessful"]);
            // A malformed id is not treated as no match. The call fails with the Guid parsing
            // message.
            Assert.Equal("Unrecognized Guid format.", (string)bad["ErrorMessage"]);
        }
    }
}

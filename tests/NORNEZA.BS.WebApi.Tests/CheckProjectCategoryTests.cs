/*
 * Tests the BSCheckProjectCategory API, which stores check project categories together with their
 * scope list (CHECKOBJECT values) and their linked check types. FullUpdate saves a category and
 * its two child lists, and these tests show it checks the name and the type list before saving.
 * OrderPaged and OrderPagedObjType read the categories back. OrderPagedObjType chooses the
 * categories to list from a type rule, from a hazard report's type, from scope rules, or from a
 * list of picked categories.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J5: check project categories with their scopes and check types (BSCheckProjectCategory).
    /// </summary>
    public class CheckProjectCategoryTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public CheckProjectCategoryTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// A null objects or types argument leaves the matching child list null. A params call with
        /// no types sends an empty list instead.
        /// </summary>
        private static object Category(Guid id, string name, int[] objects, params Guid[] types) => new
        {
            ID = id, NAME = name, ORG_ID = ApiFactory.OrgId,
            Nav_ListOBJECT = objects?.Select(e => new { PROJECT_CATEGORY_ID = id, CHECKOBJECT = e }),
            Nav_ListCategoryType = types?.Select(e => new { PROJECT_CATEGORY_ID = id, CHECK_TYPE_ID = e }),
        };

        private static object Rule(string field, object value) => new { Field = field, Operate = 1, Value = value };

        /// <summary>
        /// Results are sorted by NAME ascending.
        /// </summary>
        private Task<JObject> ObjType(params object[] rules) => api.Post("BSCheckProjectCategory/OrderPagedObjType", new { PageIndex = 1, Limit = 20, FilterGroup = new { Rules = rules }, Orders = new[] { new { Field = "NAME", Order = 0 } } });

        private static string[] Names(JObject result) => result["Data"].Select(e => (string)e["NAME"]).ToArray();

        [Fact]
        public async Task CategoriesAreSavedWithScopesAndTypesAndListedByType()
        {
            Guid typeA = Guid.NewGuid(), typeB = Guid.NewGuid(), equipment = Guid.NewGuid(), site = Guid.NewGuid();
            Assert.True((bool)(await api.Post("BSCheckProjectCategory/FullUpdate", Category(equipment, "J5-设备", new[] { 1 }, typeA, typeB)))["Data"]);
            // The site category is saved with no scope list.
            Assert.True((bool)(await api.Post("BSCheckProjectCategory/FullUpdate", Category(site, "J5-环境", null, typeA)))["Data"]);

            var page = await api.Post("BSCheckProjectCategory/OrderPaged", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "NAME", Operate = 3, Value = "J5-" } } }, Include = new[] { "Nav_ListOBJECT" }, Orders = new[] { new { Field = "NAME", Order = 1 } } });
            Assert.Equal(new[] { "J5-设备", "J5-环境" }, Names(page));
            Assert.Equal(1, (int)page["Data"][0]["Nav_ListOBJECT"].Single()["CHECKOBJECT"]);
            // The category saved without scopes comes back with the single scope 10.
            Assert.Equal(10, (int)page["Data"][1]["Nav_ListOBJECT"].Single()["CHECKOBJECT"]);

            var ofType = await ObjType(Rule("Nav_ListCategoryType.CHECK_TYPE_ID", typeB.ToString()));
            // Only the equipment category is linked to typeB, so a rule on the type relation keeps
            // just that one.
            Assert.Equal(new[] { "J5-设备" }, Names(ofType));
            Assert.Equal(1, (int)ofType["TotalCount"]);
        }

        [Fact]
        public async Task FullUpdateRefusesATakenNameOrNoTypeListAndAddsTheGeneralScopeOnce()
        {
            Guid first = Guid.NewGuid(), other = Guid.NewGuid();
            Assert.True((bool)(await api.Post("BSCheckProjectCategory/FullUpdate", Category(first, "J5R-名称", null, Guid.NewGuid())))["Data"]);
            // Saving the same ID again with an empty type list is accepted, and the name the
            // category already owns is not counted as taken.
            Assert.True((bool)(await api.Post("BSCheckProjectCategory/FullUpdate", Category(first, "J5R-名称", null)))["Data"]);

            // A different ID with an existing name is refused by the name check.
            var taken = await api.Post("BSCheckProjectCategory/FullUpdate", Category(other, "J5R-名称", null));
            Assert.False((bool)taken["IsSuccessful"]);
            Assert.Equal("该名称已被使用！", (string)taken["ErrorMessage"]);
            // Here types is null rather than empty, so the request is refused for lacking a type
            // list.
            var noTypes = await api.Post("BSCheckProjectCategory/FullUpdate", Category(other, "J5R-其他", null, null));
            Assert.Equal("请完善检查类型！", (string)noTypes["ErrorMessage"]);
            // Neither refused call stored the second category.
            Assert.Null(api.Find<T_BS_CHECK_PROJECT_CATEGORY>(other));

            var scopes = await api.Post("CheckProjectCategoryObject/OrderEntities", new { FilterGroup = new { Rules = new[] { Rule("PROJECT_CATEGORY_ID", first.ToString()) } } });
            // After two saves without scopes the category holds exactly one scope, 10, so that
            // scope is not added twice.
            Assert.Equal(10, (int)scopes["Data"].Single()["CHECKOBJECT"]);
        }

        [Fact]
        public async Task OrderPagedObjTypeFindsTheTypeFromARuleOrASubmitAndFiltersWithSeveralRules()
        {
            Guid type = Guid.NewGuid(), coal = Guid.NewGuid(), general = Guid.NewGuid(), other = Guid.NewGuid();
            api.Insert(new T_BS_CHECK_TYPE { ID = type, NAME = "J5O-类型", ORG_ID = ApiFactory.OrgId });
            await api.Post("BSCheckProjectCategory/FullUpdate", Category(coal, "J5O-煤矿", new[] { 1 }, type));
            // The general category is saved without scopes and therefore gets scope 10, while the
            // coal category has scope 1.
            await api.Post("BSCheckProjectCategory/FullUpdate", Category(general, "J5O-通用", null, type));
            await api.Post("BSCheckProjectCategory/FullUpdate", Category(other, "J5O-其他", null, Guid.NewGuid()));
            // An extra link row ties the coal category to the same type a second time.
            api.Insert(new T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE { ID = Guid.NewGuid(), PROJECT_CATEGORY_ID = coal, CHECK_TYPE_ID = type, ORG_ID = ApiFactory.OrgId });
            var submit = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), NAME = "J5O-上报", CHECK_TYPE_ID = type, ORG_ID = ApiFactory.OrgId };
            api.Insert(submit);

            // a category linked twice to the type is listed once
            Assert.Equal(new[] { "J5O-煤矿", "J5O-通用" }, Names(await ObjType(Rule("Nav_ListCategoryType.CHECK_TYPE_ID", type.ToString()))).OrderBy(e => e));
            // The report carries the type, so a RISK_SUBMIT_ID rule resolves to the same two
            // categories as the type rule.
            Assert.Equal(2, (int)(await ObjType(Rule("RISK_SUBMIT_ID", submit.ID.ToString())))["TotalCount"]);
            // A type value that is not a Guid returns a successful, empty page rather than an
            // error.
            var notAGuid = await ObjType(Rule("Nav_ListCategoryType.CHECK_TYPE_ID", "x"));
            Assert.True((bool)notAGuid["IsSuccessful"]);
            Assert.Empty((JArray)notAGuid["Data"]);

            // Adding the scope rule 10 keeps only the general category, since the coal category
            // has scope 1.
            Assert.Equal(new[] { "J5O-通用" }, Names(await ObjType(Rule("Nav_ListCategoryType.CHECK_TYPE_ID", type.ToString()), Rule("Nav_ListOBJECT.CHECKOBJECT", "10"))));
            var picked = JsonConvert.SerializeObject(new object[] { new { CHECK_PROJECT_CATEGORY_ID = other }, new { CHECK_PROJECT_CATEGORY_ID = coal, IS_DELETED = true } });
            // The picked list names the other category, plus the coal category marked deleted.
            // Only the other category is returned, although its type differs from the type rule,
            // so the live picked entries decide the result.
            Assert.Equal(new[] { "J5O-其他" }, Names(await ObjType(Rule("Nav_ListCategoryType.CHECK_TYPE_ID", type.ToString()), Rule("Nav_ListCheckProjectCategory", picked))));
        }
    }
}

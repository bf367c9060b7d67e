/*
 * Exercises the check-project endpoints from start to finish. Categories are inserted straight
 * into the store, projects are saved through FullUpdate together with their category links, and
 * then the projects are listed either by picked ids or by status. The helper methods build
 * anonymous request bodies that are sent as JSON, so their property names must match the server's
 * field names. A single ApiFactory is shared by every test in the class, so each test gives its
 * rows its own name prefix. That keeps each test's filters from picking up rows left by the other
 * tests.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J6: check projects with their categories (BSCheckProject).
    /// </summary>
    public class CheckProjectTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public CheckProjectTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// Inserts count categories named prefix1 to prefixN under the fixture's organisation and
        /// returns their ids in insert order. For example, category[0] is the row named prefix1.
        /// </summary>
        private Guid[] Categories(string prefix, int count)
        {
            var rows = Enumerable.Range(1, count).Select(i => new T_BS_CHECK_PROJECT_CATEGORY { ID = Guid.NewGuid(), NAME = prefix + i, ORG_ID = ApiFactory.OrgId }).ToArray();
            api.Insert(rows);
            return rows.Select(e => e.ID).ToArray();
        }

        /// <summary>
        /// Builds a FullUpdate body with the category links in the navigation list, so a project
        /// and all its links travel in one request.
        /// </summary>
        private static object Project(Guid id, string name, int num, int status, params object[] links) =>
            new { ID = id, NAME = name, NUM = num, ENABLE_STATUS = status, ORG_ID = ApiFactory.OrgId, Nav_ListCheckProjectProjectCategory = links };

        /// <summary>
        /// A link with no id is sent as Guid.Empty, which means a new link. Passing an existing id
        /// lets a later FullUpdate address that stored link, and deleted marks it as removed.
        /// </summary>
        private static object Link(Guid project, Guid category, Guid? id = null, bool deleted = false) =>
            new { ID = id ?? Guid.Empty, CHECK_PROJECT_ID = project, CHECK_PROJECT_CATEGORY_ID = category, IS_DELETED = deleted };

        /// <summary>
        /// The rule's Value is itself a JSON array of picked rows, serialized here because a rule
        /// carries its value as a string.
        /// </summary>
        private static object Picked(params object[] rows) => new { Field = "Nav_ListCheckProject", Operate = 1, Value = JsonConvert.SerializeObject(rows) };

        /// <summary>
        /// Asks OrderPagedSub for the first ten rows ordered by NUM, filtered only by the given
        /// rules.
        /// </summary>
        private Task<JObject> Sub(params object[] rules) => api.Post("BSCheckProject/OrderPagedSub", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = rules }, Orders = new[] { new { Field = "NUM", Order = 0 } } });

        private static string[] Names(JObject result) => result["Data"].Select(e => (string)e["NAME"]).ToArray();

        [Fact]
        public async Task ProjectsAreSavedWithCategoriesAndListedByPickOrStatus()
        {
            var category = Categories("J6-分类", 2);
            Guid hoist = Guid.NewGuid(), fan = Guid.NewGuid();
            Assert.True((bool)(await api.Post("BSCheckProject/FullUpdate", Project(hoist, "J6-提升机", 1, 0, Link(hoist, category[0]), Link(hoist, category[1]))))["Data"]);
            Assert.True((bool)(await api.Post("BSCheckProject/FullUpdate", Project(fan, "J6-通风", 2, 1, Link(fan, category[1]))))["Data"]);
            // Two links were sent for the hoist, so exactly two stored links must point to it.
            var links = await api.Post("CheckProjectProjectCategory/OrderEntities", new { FilterGroup = new { Rules = new[] { new { Field = "CHECK_PROJECT_ID", Operate = 1, Value = hoist.ToString() } } } });
            Assert.Equal(2, ((JArray)links["Data"]).Count);

            // The picks list the fan first, yet the rows follow NUM order: the hoist (NUM 1) comes
            // before the fan (NUM 2).
            Assert.Equal(new[] { "J6-提升机", "J6-通风" }, Names(await Sub(Picked(new { CHECK_PROJECT_ID = fan }, new { CHECK_PROJECT_ID = hoist }))));

            var active = new { IsAnd = false, Rules = new object[] { new { Field = "ENABLE_STATUS", Operate = 1, Value = "0" }, new { Field = "NAME", Operate = 3, Value = "J6-" } } };
            var status = await api.Post("BSCheckProject/OrderPagedSTATUS", new { PageIndex = 1, Limit = 10, FilterGroup = new { Groups = new[] { active } } });
            // Only the hoist, saved with status 0, comes back; the fan, saved with status 1, does
            // not.
            Assert.Equal(new[] { "J6-提升机" }, Names(status));
        }

        [Fact]
        public async Task FullUpdateNeedsAnActiveCategoryAndNoRepeatAmongActiveOnes()
        {
            var category = Categories("J6R-分类", 3);
            Guid project = Guid.NewGuid(), removed = Guid.NewGuid();
            // Posts a FullUpdate of the same project with the given links, checks that the call
            // failed, and returns the error text.
            async Task<string> Refused(params object[] links)
            {
                var result = await api.Post("BSCheckProject/FullUpdate", Project(project, "J6R", 1, 0, links));
                Assert.False((bool)result["IsSuccessful"]);
                return (string)result["ErrorMessage"];
            }
            Assert.Equal("请新增检查项目分类!", await Refused());
            // A deleted link does not count, so a project whose only link is deleted gets the same
            // message as one with no links.
            Assert.Equal("请新增检查项目分类!", await Refused(Link(project, category[0], deleted: true)));
            // Deleted links are left out before the positions are numbered. The live links are
            // category 0, 2 and 0, so the repeat is reported as items 1 and 3, not 1 and 4.
            Assert.Equal("检查项目分类第【1】项与第【3】项不能重复!", await Refused(Link(project, category[0]), Link(project, category[1], deleted: true), Link(project, category[2]), Link(project, category[0])));
            // None of the refused calls stored the project.
            Assert.Null(api.Find<T_BS_CHECK_PROJECT>(project));

            Assert.True((bool)(await api.Post("BSCheckProject/FullUpdate", Project(project, "J6R", 1, 0, Link(project, category[0], removed))))["Data"]);
            // The stored link is sent back marked deleted, next to a new link to the same
            // category. This passes because the repeat check ignores deleted links. The old row
            // stays in the store with its deleted flag set.
            Assert.True((bool)(await api.Post("BSCheckProject/FullUpdate", Project(project, "J6R", 1, 0, Link(project, category[0], removed, true), Link(project, category[0]))))["Data"]);
            Assert.True(api.Find<T_BS_CHECK_PROJECT_PROJECT_CATEGORY>(removed).IS_DELETED);
        }

        [Fact]
        public async Task OrderPagedSubPagesOnlyLivePicksAndKeepsTheOtherRules()
        {
            var category = Categories("J6S-分类", 1)[0];
            Guid[] ids = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            // Saves three projects with NUM 0, 1 and 2, all linked to the one category.
            for (int i = 0; i < ids.Length; i++)
                await api.Post("BSCheckProject/FullUpdate", Project(ids[i], "J6S-" + i, i, 0, Link(ids[i], category)));

            // With no pick rule the call still succeeds but returns nothing, so an empty pick
            // gives no rows rather than every row.
            var none = await Sub();
            Assert.True((bool)none["IsSuccessful"]);
            Assert.Empty((JArray)none["Data"]);
            // A pick marked deleted is dropped, which leaves no live pick and so no rows.
            Assert.Empty((JArray)(await Sub(Picked(new { CHECK_PROJECT_ID = ids[0], IS_DELETED = true })))["Data"]);
            // The pick with IS_DELETED true is dropped, while IS_DELETED false counts as live.
            // That leaves J6S-0 and J6S-2, in NUM order.
            Assert.Equal(new[] { "J6S-0", "J6S-2" }, Names(await Sub(Picked(new { CHECK_PROJECT_ID = ids[2] }, new { CHECK_PROJECT_ID = ids[1], IS_DELETED = true }, new { CHECK_PROJECT_ID = ids[0], IS_DELETED = false }))));
            // The NUM rule stays in force next to the picks: of the picked J6S-0 and J6S-2, only
            // J6S-2 passes it.
            Assert.Equal(new[] { "J6S-2" }, Names(await Sub(new { Field = "NUM", Operate = 5, Value = "1" }, Picked(new { CHECK_PROJECT_ID = ids[2] }, new { CHECK_PROJECT_ID = ids[0] }))));
        }
    }
}

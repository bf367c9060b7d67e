/*
 * Drives the generated check-type routes over HTTP: save, paged list, tree, batch update, get,
 * entities, delete and batch delete. It then checks that unknown callers are refused and that an
 * error comes back in the reply. The tests read IsSuccessful, Data, TotalCount and ErrorMessage
 * from the replies.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J1: the generated table controllers, through the real routes.
    /// </summary>
    public class TableControllerTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public TableControllerTests(ApiFactory api)
        {
            this.api = api;
        }

        private static object NameRule(string name) => new { FilterGroup = new { Rules = new[] { new { Field = "NAME", Operate = 1, Value = name } } } };

        [Fact]
        public async Task CheckTypeIsStoredFoundChangedAndDeleted()
        {
            var root = new { ID = Guid.NewGuid(), NAME = "J1-root", CODE = "J1R", NUM = 1 };
            var child = new { ID = Guid.NewGuid(), NAME = "J1-child", CODE = "J1C", NUM = 2, PARENT_ID = root.ID };
            Assert.True((bool)(await api.Post("CheckType/Update", root))["Data"]);
            Assert.True((bool)(await api.Post("CheckType/Update", child))["Data"]);

            // With Order 1, the child (NUM 2) comes before the root (NUM 1).
            var page = await api.Post("CheckType/OrderPaged", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "CODE", Operate = 3, Value = "J1" } } }, Orders = new[] { new { Field = "NUM", Order = 1 } } });
            Assert.Equal(2, (int)page["TotalCount"]);
            Assert.Equal("J1-child", (string)page["Data"][0]["NAME"]);

            // The child's PARENT_ID places it under the root, so the tree has a single top node.
            var tree = (JArray)(await api.Post("CheckType/TreeData", new { FilterGroup = new { Rules = new[] { new { Field = "CODE", Operate = 3, Value = "J1" } } } }))["Data"];
            Assert.Single(tree);
            Assert.Equal("J1-child", (string)tree[0]["Children"][0]["Node"]["NAME"]);

            // The batch resends CODE and NUM along with each new name; the Get below checks that
            // CODE is unchanged.
            var batch = await api.Post("CheckType/BatchUpdate", new { Data = new[] { new { root.ID, NAME = "J1-root2", root.CODE, root.NUM }, new { child.ID, NAME = "J1-child2", child.CODE, child.NUM } } });
            Assert.True((bool)batch["IsSuccessful"]);
            Assert.Equal("J1R", (string)(await api.Post("CheckType/Get", NameRule("J1-root2")))["Data"]["CODE"]);
            Assert.Single((JArray)(await api.Post("CheckType/Entities", NameRule("J1-child2")))["Data"]);

            Assert.True((bool)(await api.Get($"CheckType/Delete?id={child.ID}"))["Data"]);
            // BatchDelete takes a comma-separated id list, and an id with no row does not make it
            // fail.
            Assert.True((bool)(await api.Get($"CheckType/BatchDelete?ids={root.ID},{Guid.NewGuid()}"))["Data"]);
            Assert.Null(api.Find<T_BS_CHECK_TYPE>(root.ID));
            Assert.Null(api.Find<T_BS_CHECK_TYPE>(child.ID));
        }

        [Fact]
        public async Task CallsWithoutAKnownUserAreRefused()
        {
            // A client with no user and a client for an unknown user id are both answered with
            // status 401.
            var anonymous = api.CreateClient();
            Assert.Equal(401, (int)(await anonymous.GetAsync("api/BS/CheckType/Delete?id=x")).StatusCode);
            Assert.Equal(401, (int)(await api.Client(Guid.NewGuid()).GetAsync("api/BS/CheckType/Delete?id=x")).StatusCode);
        }

        [Fact]
        public async Task AnErrorInsideACallComesBackAsAMessage()
        {
            // A malformed id fails inside the call but still returns a normal reply, with
            // IsSuccessful false and a message.
            var result = await api.Get("CheckType/Delete?id=not-a-guid");
            Assert.False((bool)result["IsSuccessful"]);
            Assert.False(string.IsNullOrEmpty((string)result["ErrorMessage"]));
        }
    }
}

/*
 * Tests check types, which BSCheckType/FullUpdate saves together with their level rows and
 * production-unit links. The saved types are then read back through the paged, tree and level
 * listings. Enum rows stand for both units and levels. A department's MineType text lists unit
 * values, and it decides which types are listed for a user of that department. The FullUpdate
 * tests check the refusal messages and that a refused save leaves no row behind. All tests share
 * one fixture, so each test filters on its own code prefix.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J2: check types with their levels and production units (BSCheckType, CheckTypeLevel, CheckType).
    /// </summary>
    public class CheckTypeTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public CheckTypeTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// Inserts an enum row and returns its id. Tests use the id for links and the value for
        /// matching against a department's MineType.
        /// </summary>
        private Guid Enum(string name, int value)
        {
            var row = new T_FM_ENUMS { ID = Guid.NewGuid(), NAME = name, VALUE = value, ORG_ID = ApiFactory.OrgId };
            api.Insert(row);
            return row.ID;
        }

        /// <summary>
        /// Creates a department with the given MineType and a user inside it, and returns the user
        /// id. Tests pass that id to Post to list for that user.
        /// </summary>
        private Guid UserOfMineType(string mineType)
        {
            var department = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "矿" + mineType, MineType = mineType, ORG_ID = ApiFactory.OrgId };
            var user = new T_FM_USER { ID = Guid.NewGuid(), NAME = "u" + mineType, DEPARTMENT_ID = department.ID, ORG_ID = ApiFactory.OrgId };
            api.Insert(department, user);
            return user.ID;
        }

        /// <summary>
        /// A null unit sends no unit list at all, which FullUpdate refuses. The parent places the
        /// type under another type in the tree.
        /// </summary>
        private static object Type(Guid id, string code, object[] levels, Guid? unit, Guid? parent = null) => new
        {
            ID = id, PARENT_ID = parent, NAME = code, CODE = code, Nav_ListCheckTypeLevel = levels,
            Nav_ListMineType = unit == null ? null : new[] { new { CHECK_TYPE_ID = id, MineType_ENUMS_ID = unit } },
        };

        /// <summary>
        /// Guid.Empty marks a new level; passing a known id lets a later save address the same
        /// stored level.
        /// </summary>
        private static object Level(Guid typeId, string code, Guid levelEnum, Guid? id = null, bool deleted = false) =>
            new { ID = id ?? Guid.Empty, CHECK_TYPE_ID = typeId, CODE = code, CheckLevel_ENUMS_ID = levelEnum, IS_DELETED = deleted };

        /// <summary>
        /// Requests the first page of up to 20 rows whose CODE matches the given text, ordered by
        /// CODE.
        /// </summary>
        private static object CodeLike(string code) => new { PageIndex = 1, Limit = 20, FilterGroup = new { Rules = new[] { new { Field = "CODE", Operate = 3, Value = code } } }, Orders = new[] { new { Field = "CODE", Order = 0 } } };

        /// <summary>
        /// Field may be a dotted path such as Node.CODE, because SelectToken follows JSON paths
        /// into nested objects.
        /// </summary>
        private static string[] Values(JObject result, string field) => result["Data"].Select(e => (string)e.SelectToken(field)).ToArray();

        [Fact]
        public async Task TypesAreSavedWithLevelsAndUnitsAndListedForTheUsersUnits()
        {
            Guid coal = Enum("煤矿", 1), metal = Enum("金属矿", 5), company = Enum("公司级", 1), team = Enum("班组级", 3);
            Guid daily = Guid.NewGuid(), special = Guid.NewGuid(), shift = Guid.NewGuid();
            Assert.True((bool)(await api.Post("BSCheckType/FullUpdate", Type(daily, "J2-A", new[] { Level(daily, "J2-A1", company), Level(daily, "J2-A2", team) }, coal)))["Data"]);
            Assert.True((bool)(await api.Post("BSCheckType/FullUpdate", Type(special, "J2-B", new[] { Level(special, "J2-B1", company) }, metal)))["Data"]);
            // The third type is saved with daily as its parent.
            Assert.True((bool)(await api.Post("BSCheckType/FullUpdate", Type(shift, "J2-C", new[] { Level(shift, "J2-C1", team) }, coal, daily)))["Data"]);

            // The user's MineType 1,3 takes in coal (value 1) but not metal (value 5). So J2-A and
            // J2-C, both linked to coal, are listed, and J2-B is not.
            Assert.Equal(new[] { "J2-A", "J2-C" }, Values(await api.Post("BSCheckType/OrderPaged", CodeLike("J2-"), UserOfMineType("1,3")), "CODE"));

            // J2-C has daily as its parent, so the tree nests it under J2-A, and only J2-A and
            // J2-B stand at the top level.
            var tree = await api.Post("CheckType/TreeData", CodeLike("J2-"));
            Assert.Equal(new[] { "J2-A", "J2-B" }, Values(tree, "Node.CODE"));
            Assert.Equal("J2-C", (string)tree["Data"][0]["Children"][0]["Node"]["CODE"]);

            // The levels come back J2-A2 before J2-A1, so their included enum names read team
            // level first, then company level.
            var levels = await api.Post("CheckTypeLevel/OrderPagedDescription", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "CODE", Operate = 3, Value = "J2-A" } } }, Include = new[] { "Nav_Enums" }, Orders = new[] { new { Field = "CODE", Order = 1 } } });
            Assert.Equal(new[] { "班组级", "公司级" }, Values(levels, "Nav_Enums.NAME"));
            // Filtering on special's id returns only its one level.
            var ofType = await api.Post("BSCheckTypeLevel/OrderPagedLevel", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "CHECK_TYPE_ID", Operate = 1, Value = special.ToString() } } } });
            Assert.Equal(new[] { "J2-B1" }, Values(ofType, "CODE"));
            // Without any filter rule, the level listing succeeds but returns no rows.
            var noRule = await api.Post("CheckTypeLevel/OrderPagedLevel", new { PageIndex = 1, Limit = 10 });
            Assert.True((bool)noRule["IsSuccessful"]);
            Assert.Empty((JArray)noRule["Data"]);
        }

        [Fact]
        public async Task FullUpdateRefusesMissingOrRepeatedLevelsAndMissingUnitsAndStoresDeletedLevels()
        {
            Guid unit = Enum("煤矿", 1), first = Enum("一级", 1), second = Enum("二级", 2);
            Guid id = Guid.NewGuid(), kept = Guid.NewGuid(), dropped = Guid.NewGuid();
            async Task<string> Refused(object body)
            {
                var result = await api.Post("BSCheckType/FullUpdate", body);
                Assert.False((bool)result["IsSuccessful"]);
                return (string)result["ErrorMessage"];
            }
            // An empty level list is refused.
            Assert.Equal("请新增检查层级!", await Refused(Type(id, "J2R", new object[0], unit)));
            // A missing unit list is refused even when a level is given.
            Assert.Equal("请选择生产单元!", await Refused(Type(id, "J2R", new[] { Level(id, "J2R-1", first) }, null)));
            // Two levels on the same level enum count as a repeat and are reported by their
            // positions, 1 and 2.
            Assert.Equal("检查层级第【1】项与第【2】项不能重复!", await Refused(Type(id, "J2R", new[] { Level(id, "J2R-1", first), Level(id, "J2R-2", first) }, unit)));
            // None of the refused calls stored the type.
            Assert.Null(api.Find<T_BS_CHECK_TYPE>(id));

            // Stores the levels under the ids kept and dropped, so that later saves can address
            // them.
            Assert.True((bool)(await api.Post("BSCheckType/FullUpdate", Type(id, "J2R", new[] { Level(id, "J2R-1", first, kept), Level(id, "J2R-2", second, dropped) }, unit)))["Data"]);
            // The second row reuses the code J2R-1, so the save is refused and the message names
            // row 2.
            Assert.Equal("行【2】编号在系统中【J2R】有重复不能重复!", await Refused(Type(id, "J2R", new[] { Level(id, "J2R-1", first, kept), Level(id, "J2R-1", second) }, unit)));

            // Dropped is sent marked deleted, next to a new J2R-3. The dropped row stays in the
            // store with its flag set, so a listing that keeps only IS_DELETED false shows J2R-1
            // and J2R-3.
            Assert.True((bool)(await api.Post("BSCheckType/FullUpdate", Type(id, "J2R", new[] { Level(id, "J2R-1", first, kept), Level(id, "J2R-2", second, dropped, true), Level(id, "J2R-3", second) }, unit)))["Data"]);
            Assert.True(api.Find<T_BS_CHECK_TYPE_LEVEL>(dropped).IS_DELETED);
            Assert.Equal(new[] { "J2R-1", "J2R-3" }, Values(await api.Post("CheckTypeLevel/OrderPagedLevel", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new object[] { new { Field = "CHECK_TYPE_ID", Operate = 1, Value = id.ToString() }, new { Field = "IS_DELETED", Operate = 1, Value = "false" } } }, Orders = new[] { new { Field = "CODE", Order = 0 } } }), "CODE"));
        }

        [Fact]
        public async Task OrderPagedTakesOneUnitWithZeroNoFilterWithoutUnitsAndFailsOnABadUnit()
        {
            // Builds three types, each linked to a unit enum whose value is 0, 1 or 5.
            var types = new[] { 0, 1, 5 }.Select(v => (Value: v, Type: new T_BS_CHECK_TYPE { ID = Guid.NewGuid(), NAME = $"J2M-{v}", CODE = $"J2M-{v}", ORG_ID = ApiFactory.OrgId })).ToList();
            foreach (var (value, type) in types)
                api.Insert(type, new T_BS_CHECK_TYPE_MINETYPE { ID = Guid.NewGuid(), CHECK_TYPE_ID = type.ID, MineType_ENUMS_ID = Enum("单元" + value, value), ORG_ID = ApiFactory.OrgId });

            // A user whose MineType is 5 sees the unit-5 type and also the unit-0 type, but not
            // the unit-1 type.
            Assert.Equal(new[] { "J2M-0", "J2M-5" }, Values(await api.Post("BSCheckType/OrderPaged", CodeLike("J2M"), UserOfMineType("5")), "CODE"));
            // A department without a MineType applies no unit filter, so all three types are
            // listed.
            Assert.Equal(new[] { "J2M-0", "J2M-1", "J2M-5" }, Values(await api.Post("BSCheckType/OrderPaged", CodeLike("J2M"), UserOfMineType(null)), "CODE"));
            // A MineType part that is not a number makes the whole listing fail.
            var bad = await api.Post("BSCheckType/OrderPaged", CodeLike("J2M"), UserOfMineType("1,x"));
            Assert.False((bool)bad["IsSuccessful"]);
        }
    }
}

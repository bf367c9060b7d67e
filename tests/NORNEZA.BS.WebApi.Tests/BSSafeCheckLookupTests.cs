/*
 * Seeds checks, departments, users and library rows straight into the store with
 * ApiFactory.Insert. It then reads them back through BSSafeCheck list, view, print, picker and
 * record-lookup endpoints. ById builds a single-ID filter, InsertCheck builds a check with
 * out-of-order and deleted details, and Names collects sorted NAME values. Each test uses its own
 * CODE prefix or names, so filters on the shared fixture match only that test's rows. The
 * assertions pin detail ordering, main-checker-first users, soft-delete handling, department
 * visibility and the parsing of comma-separated ID lists.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J15: checks looked up through lists, full views, prints and the library pickers.
    /// </summary>
    public class BSSafeCheckLookupTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSSafeCheckLookupTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// One rule on ID with Operate 1, with the value sent as a string. Include is empty unless
        /// navigation paths are passed.
        /// </summary>
        private static object ById(object id, params string[] include) =>
            new { FilterGroup = new { Rules = new[] { new { Field = "ID", Operate = 1, Value = id.ToString() } } }, Include = include };

        /// <summary>A check in the user's department with details on rows 2, 1 and a deleted 3; the other checker is main.</summary>
        private (T_BS_SAFE_CHECK check, T_FM_USER main) InsertCheck(string code)
        {
            // The main checker has no DEPARTMENT_ID.
            var main = new T_FM_USER { ID = Guid.NewGuid(), NAME = "主查" + code, ORG_ID = ApiFactory.OrgId };
            var check = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), CODE = code, CHECKOBJECT = 10, STATECHECK = STATECHECK.不符合, STATUSPLAN = 20, DEPARTMENTID = api.Department.ID, ORG_ID = ApiFactory.OrgId };
            // Each tuple is (ROW_NO, CHECKRESULT, IS_DELETED). Rows are inserted as 2 and 1, plus
            // a deleted row 3, so callers can check both sorting and how deleted rows are handled.
            var details = new[] { (2, 20, false), (1, 10, false), (3, 20, true) }.Select(e => new T_BS_SAFE_CHECK_DETAIL { ID = Guid.NewGuid(), SAFE_CHECK_ID = check.ID, ROW_NO = e.Item1, CHECKRESULT = e.Item2, IS_DELETED = e.Item3, ORG_ID = ApiFactory.OrgId }).ToArray();
            // Only the first two details get users: api.User as non-main first, then main. An
            // endpoint must therefore reorder the users to put the main checker first.
            var users = details.Take(2).SelectMany(d => new[] { (api.User.ID, false), (main.ID, true) }
                .Select(u => new T_BS_SAFE_CHECK_DETAIL_USER { ID = Guid.NewGuid(), SAFE_CHECK_ID = check.ID, SAFE_CHECK_DETAIL_ID = d.ID, USER_ID = u.Item1, ISMAINCHECK = u.Item2, ORG_ID = ApiFactory.OrgId })).ToArray();
            api.Insert(main, check);
            api.Insert(details);
            api.Insert(users);
            return (check, main);
        }

        [Fact]
        public async Task ChecksArePagedWithTheirDetailsAndOpenedFromACheckRecord()
        {
            var (check, main) = InsertCheck("J15-LIST-1");
            InsertCheck("J15-LIST-2");
            // The CODE filter with Operate 3 matches both checks. Limit 1 returns one row while
            // TotalCount is 2, and Order 0 brings J15-LIST-1 first.
            var page = await api.Post("BSSafeCheck/CheckListPaged", new { PageIndex = 1, Limit = 1, FilterGroup = new { Rules = new[] { new { Field = "CODE", Operate = 3, Value = "J15-LIST" } } }, Orders = new[] { new { Field = "CODE", Order = 0 } } });
            Assert.Equal(2, (int)page["TotalCount"]);
            var listed = page["Data"].Single();
            Assert.Equal("J15-LIST-1", (string)listed["CODE"]);
            // The list drops the deleted row 3, leaving two details.
            Assert.Equal(2, listed["Nav_ListSafeCheckDetail"].Count());
            Assert.Contains(main.NAME, listed["Nav_ListSafeCheckDetail"][0]["Nav_ListCheckDetailUser"].Select(e => (string)e["Nav_User"]["NAME"]));

            var record = new T_BS_SAFE_CHECK_RECORD { ID = Guid.NewGuid(), SAFE_CHECK_ID = check.ID };
            api.Insert(record);
            // Given a record ID, the view resolves the check through the record's SAFE_CHECK_ID.
            var view = (JObject)(await api.Post("BSSafeCheck/GetCheckAllInfo034View", ById(record.ID)))["Data"];
            Assert.Equal(check.ID, (Guid)view["ID"]);
            Assert.Equal("通用类", (string)view["CHECKOBJECT_DESCRIPTION"]);
            // This view lists all three rows, including the deleted row 3, sorted by ROW_NO.
            Assert.Equal(new[] { 1, 2, 3 }, view["Nav_ListSafeCheckDetail"].Select(e => (int)e["ROW_NO"]));
            // CHECKRESULT 10 is described as 未发现问题 and 20 as 问题, so rows 1, 2, 3 give the sequence
            // shown.
            Assert.Equal(new[] { "未发现问题", "问题", "问题" }, view["Nav_ListSafeCheckDetail"].Select(e => (string)e["CHECKRESULT_DESCRIPTION"]));

            // An empty ID string and an unknown Guid both succeed with null Data rather than an
            // error.
            foreach (var none in new[] { await api.Post("BSSafeCheck/GetCheckInfo", ById("")), await api.Post("BSSafeCheck/GetCheckInfoBS034", ById(Guid.NewGuid())) })
            {
                Assert.True((bool)none["IsSuccessful"], (string)none["ErrorMessage"]);
                Assert.Equal(JTokenType.Null, none["Data"].Type);
            }
            Assert.True((bool)(await api.Post("BSSafeCheck/GetCheckAllInfo", ById(check.ID)))["IsSuccessful"]);
        }

        [Fact]
        public async Task EveryFullViewAndPrintPutsTheMainCheckerFirstAndDetailsInRowOrder()
        {
            var (check, main) = InsertCheck("J15-VIEW");
            // Each route gets its own includes. Every one must return rows 1, 2, 3 in order, with
            // the main checker first on the two rows that have users.
            foreach (var (route, body) in new (string, object)[] {
                ("GetCheckInfo", ById(check.ID, "Nav_ListSafeCheckDetail")),
                ("GetCheckInfo034ShowPrint", ById(check.ID)),
                ("GetCheckInfoBS034", ById(check.ID)),
                ("GetCheckAllInfo", ById(check.ID, "Nav_ListSafeCheckDetail.Nav_ListCheckDetailUser")) })
            {
                var result = await api.Post("BSSafeCheck/" + route, body);
                Assert.True((bool)result["IsSuccessful"], route + ": " + result["ErrorMessage"]);
                var details = result["Data"]["Nav_ListSafeCheckDetail"];
                Assert.Equal(new[] { 1, 2, 3 }, details.Select(e => (int)e["ROW_NO"]));
                Assert.All(details.Take(2), d => Assert.Equal(main.ID, (Guid)d["Nav_ListCheckDetailUser"][0]["USER_ID"]));
                Assert.All(details.Take(2), d => Assert.True((bool)d["Nav_ListCheckDetailUser"][0]["ISMAINCHECK"], route));
            }
        }

        [Fact]
        public async Task GetPageEntitiesShowsTheDepartmentTreeUnlessAdminOrAnExemptOrNoDepartment()
        {
            // top and sub form a two-level tree. exempt has DEPARTMENT_STATUS 2 and sits outside
            // that tree.
            var top = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "上级", ORG_ID = ApiFactory.OrgId };
            var sub = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "下级", PARENT_ID = top.ID, ORG_ID = ApiFactory.OrgId };
            var exempt = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "安监处", DEPARTMENT_STATUS = 2, ORG_ID = ApiFactory.OrgId };
            T_FM_USER User(string name, Guid dep) => new T_FM_USER { ID = Guid.NewGuid(), NAME = name, DEPARTMENT_ID = dep, ORG_ID = ApiFactory.OrgId };
            // admin and admin2 are both in sub, yet only the user named admin sees checks outside
            // sub.
            var (atTop, atSub, admin, watcher, admin2) = (User("上级人", top.ID), User("下级人", sub.ID), User("admin", sub.ID), User("安监", exempt.ID), User("admin2", sub.ID));
            var noDepartment = new T_FM_USER { ID = Guid.NewGuid(), NAME = "平台账号", ORG_ID = ApiFactory.OrgId };
            // The DRAFT check is never listed for any user below.
            T_BS_SAFE_CHECK Check(string code, Guid dep, STATECHECK state) => new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), CODE = code, DEPARTMENTID = dep, STATECHECK = state, ORG_ID = ApiFactory.OrgId };
            api.Insert(top, sub, exempt, atTop, atSub, admin, watcher, admin2, noDepartment,
                Check("J15-DEP-TOP", top.ID, STATECHECK.Checking), Check("J15-DEP-SUB", sub.ID, STATECHECK.符合), Check("J15-DEP-DRAFT", sub.ID, STATECHECK.DRAFT));

            async Task<string[]> Codes(T_FM_USER user, Guid? orgId = null)
            {
                // Order 1 on CODE puts TOP before SUB, so the results come out in descending
                // order.
                var page = await api.Post("BSSafeCheck/GetPageEntities", new { PageIndex = 1, Limit = 10, OrgId = orgId ?? ApiFactory.OrgId, FilterGroup = new { Rules = new[] { new { Field = "CODE", Operate = 3, Value = "J15-DEP" } } }, Orders = new[] { new { Field = "CODE", Order = 1 } } }, user.ID);
                Assert.True((bool)page["IsSuccessful"], (string)page["ErrorMessage"]);
                return page["Data"].Select(e => (string)e["CODE"]).ToArray();
            }
            // A top-level user sees their own department and the one below, while a sub-level user
            // sees only sub.
            Assert.Equal(new[] { "J15-DEP-TOP", "J15-DEP-SUB" }, await Codes(atTop));
            Assert.Equal(new[] { "J15-DEP-SUB" }, await Codes(atSub));
            Assert.Equal(new[] { "J15-DEP-TOP", "J15-DEP-SUB" }, await Codes(admin));
            // The user in the exempt department and the user with no department both see every
            // non-draft check.
            Assert.Equal(new[] { "J15-DEP-TOP", "J15-DEP-SUB" }, await Codes(watcher));
            Assert.Equal(new[] { "J15-DEP-SUB" }, await Codes(admin2));
            Assert.Equal(new[] { "J15-DEP-TOP", "J15-DEP-SUB" }, await Codes(noDepartment));
            // A different OrgId returns nothing.
            Assert.Empty(await Codes(atTop, Guid.NewGuid()));

            // Without an OrgId the call fails.
            var noOrg = await api.Post("BSSafeCheck/GetPageEntities", new { PageIndex = 1, Limit = 10 }, atSub.ID);
            Assert.False((bool)noOrg["IsSuccessful"]);
        }

        private async Task<string[]> Names(string route, object filter)
        {
            var page = await api.Post("BSSafeCheck/" + route, filter);
            Assert.True((bool)page["IsSuccessful"], route + ": " + page["ErrorMessage"]);
            // Sorting the names makes the assertions independent of the endpoint's order.
            return page["Data"].Select(e => (string)e["NAME"]).OrderBy(e => e).ToArray();
        }

        [Fact]
        public async Task PickersListDistinctEnabledLibraryRowsForTheChosenTypeLevelAreaAndMineType()
        {
            var type = new T_BS_CHECK_TYPE { ID = Guid.NewGuid(), NAME = "选取类型" };
            var level = new T_BS_CHECK_TYPE_LEVEL { ID = Guid.NewGuid(), CHECK_TYPE_ID = type.ID };
            var areas = Enumerable.Range(1, 3).Select(i => new T_HM_RISK_AREA { ID = Guid.NewGuid(), NAME = "区域" + i }).ToArray();
            var projects = Enumerable.Range(1, 2).Select(i => new T_BS_CHECK_PROJECT { ID = Guid.NewGuid(), NAME = "项目" + i }).ToArray();
            var categories = Enumerable.Range(1, 2).Select(i => new T_BS_CHECK_PROJECT_CATEGORY { ID = Guid.NewGuid(), NAME = "类别" + i }).ToArray();
            // Arguments are area index, project index, CHECKOBJECT and ENABLE_STATUS. The four
            // rows seeded are (0,0,10), (0,1,10), (1,1,20) and (2,0,10) with ENABLE_STATUS 1.
            T_BS_CHECK_MAIN Main(int area, int project, int obj, int enable = 0) => new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), CHECK_TYPE_ID = type.ID, CHECK_TYPE_LEVEL_ID = level.ID, RISK_AREA_ID = areas[area].ID, CHECK_PROJECT_ID = projects[project].ID, CHECKOBJECT = obj, ENABLE_STATUS = enable };
            api.Insert(areas.Cast<EntityBase>().Concat(projects).Concat(categories).Append(type).Append(level).Concat(new[] { Main(0, 0, 10), Main(0, 1, 10), Main(1, 1, 20), Main(2, 0, 10, enable: 1) }).ToArray());
            api.Insert(new T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE { ID = Guid.NewGuid(), PROJECT_CATEGORY_ID = categories[0].ID, CHECK_TYPE_ID = type.ID },
                new T_BS_CHECK_PROJECT_CATEGORY_CHECKTYPE { ID = Guid.NewGuid(), PROJECT_CATEGORY_ID = categories[1].ID, CHECK_TYPE_ID = type.ID },
                new T_BS_CHECK_PROJECT_CATEGORY_OBJECT { ID = Guid.NewGuid(), PROJECT_CATEGORY_ID = categories[1].ID, CHECKOBJECT = BSMineTypeEnum.HiddenDanger },
                new T_BS_CHECK_PROJECT_PROJECT_CATEGORY { ID = Guid.NewGuid(), CHECK_PROJECT_ID = projects[1].ID, CHECK_PROJECT_CATEGORY_ID = categories[1].ID });

            // Every call appends the type as Parameter2 and the level as Parameter4, with all
            // values sent as strings.
            object Parameters(params (string Field, object Value)[] rules) => new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = rules.Append(("Parameter2", type.ID)).Append(("Parameter4", level.ID)).Select(r => new { r.Field, Value = r.Value.ToString() }) } };
            // 区域3 only appears on the row with ENABLE_STATUS 1, so it is left out. 区域1 is listed
            // once although two rows use it.
            Assert.Equal(new[] { "区域1", "区域2" }, await Names("OrderPagedArea", Parameters()));
            // Parameter3 10 keeps only CHECKOBJECT 10 rows, which leaves 区域1 once 区域3's disabled
            // row is dropped.
            Assert.Equal(new[] { "区域1" }, await Names("OrderPagedArea", Parameters(("Parameter3", 10))));
            // Parameter5 set to area 0 gives the projects of its two rows.
            Assert.Equal(new[] { "项目1", "项目2" }, await Names("OrderPagedProject", Parameters(("Parameter5", areas[0].ID))));
            // Without an area, the project picker lists nothing.
            Assert.Empty(await Names("OrderPagedProject", Parameters()));

            object Category(int obj) => new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "Nav_ListCategoryType.CHECK_TYPE_ID", Value = type.ID.ToString() }, new { Field = "CHECKOBJECT", Value = obj.ToString() } } } };
            // With CHECKOBJECT 1, both categories linked to the type are listed. With 20, only
            // 类别2, the one category with a T_BS_CHECK_PROJECT_CATEGORY_OBJECT row, is listed.
            Assert.Equal(new[] { "类别1", "类别2" }, await Names("OrderPagedProjectCategory", Category(1)));
            Assert.Equal(new[] { "类别2" }, await Names("OrderPagedProjectCategory", Category(20)));
            // Filtering by type returns the single project-category link, which points at project
            // 2.
            var sub = await api.Post("BSSafeCheck/SubCateOrderPaged", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = new[] { new { Field = "CHECK_TYPE_ID", Value = type.ID.ToString() } } } });
            Assert.Equal(projects[1].ID, (Guid)sub["Data"].Single()["CHECK_PROJECT_ID"]);
        }

        [Fact]
        public async Task RecordLookupsTakeAnIdListAndSkipAMalformedId()
        {
            var areas = Enumerable.Range(1, 3).Select(i => new T_HM_RISK_AREA { ID = Guid.NewGuid(), NAME = "查区" + i }).ToArray();
            var gone = new T_BS_CHECK_PROJECT { ID = Guid.NewGuid(), NAME = "已删项目", IS_DELETED = true };
            var project = new T_BS_CHECK_PROJECT { ID = Guid.NewGuid(), NAME = "查项目" };
            var category = new T_BS_CHECK_PROJECT_CATEGORY { ID = Guid.NewGuid(), NAME = "查类别" };
            api.Insert(areas.Cast<EntityBase>().Append(gone).Append(project).Append(category).ToArray());

            object Ids(string ids) => new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = ids } } } };
            // The empty entry between the two commas is skipped and the other IDs are still found.
            Assert.Equal(new[] { "查区1", "查区3" }, await Names("GetRecordArea", Ids($"{areas[0].ID},,{areas[2].ID}")));
            // The deleted project is left out even though its ID is asked for.
            Assert.Equal(new[] { "查项目" }, await Names("GetRecordProject", Ids($"{project.ID},{gone.ID}")));
            Assert.Equal(new[] { "查类别" }, await Names("GetRecordCategoty", Ids(category.ID.ToString())));
            // The malformed entry x is skipped rather than failing the call, and the valid ID is
            // still returned.
            Assert.Equal(new[] { "查区1" }, await Names("GetRecordArea", Ids($"{areas[0].ID},x")));
        }
    }
}

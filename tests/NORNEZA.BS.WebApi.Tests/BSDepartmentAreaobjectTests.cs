/*
 * Tests department check objects (T_BS_DEPARTMENT_AREAOBJECT) and the risk-area pages built from
 * them. InsertTree puts a small department tree under api.Department with one risk area per entry.
 * Saves go through FullUpdate. Stored reads the written rows, including those for sub-departments,
 * straight from the MigrationContext in a new scope. The paging tests filter areas by check object
 * and name prefix, ordered by CODE, with OrderPagedObjectSub as the variant that also takes picked
 * areas.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Migrations;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J8: check objects of departments and the risk areas they give.
    /// </summary>
    public class BSDepartmentAreaobjectTests : IClassFixture<ApiFactory>
    {
        /// <summary>A site type that no department has.</summary>
        private const BSMineTypeEnum Unused = (BSMineTypeEnum)99;

        private readonly ApiFactory api;

        public BSDepartmentAreaobjectTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>A workshop with two teams and a second workshop; risk areas of no department, the workshop, team 1 and the second workshop.</summary>
        private (T_FM_DEPARTMENT[] Departments, T_HM_RISK_AREA[] Areas) InsertTree(string prefix)
        {
            var workshop = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "车间", PARENT_ID = api.Department.ID, ORG_ID = ApiFactory.OrgId };
            var team1 = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "班组1", PARENT_ID = workshop.ID, ORG_ID = ApiFactory.OrgId };
            var team2 = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "班组2", PARENT_ID = workshop.ID, ORG_ID = ApiFactory.OrgId };
            var other = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "二车间", PARENT_ID = api.Department.ID, ORG_ID = ApiFactory.OrgId };
            var departments = new[] { workshop, team1, team2, other };
            // Area i gets prefix plus i as code and name. With "J8-", J8-0 has no department, J8-1
            // belongs to the workshop, J8-2 to team 1 and J8-3 to the second workshop. Team 2 has
            // no area.
            var areas = new[] { null, workshop, team1, other }
                .Select((d, i) => new T_HM_RISK_AREA { ID = Guid.NewGuid(), CODE = $"{prefix}{i}", NAME = $"{prefix}{i}", DEPARTMENT_ID = d?.ID, ORG_ID = ApiFactory.OrgId }).ToArray();
            api.Insert(departments);
            api.Insert(areas);
            return (departments, areas);
        }

        /// <summary>
        /// When downSame is true, the save also writes rows for the department's sub-departments,
        /// as the first test checks.
        /// </summary>
        private static object Save(Guid id, T_FM_DEPARTMENT department, BSMineTypeEnum checkObject, bool downSame) =>
            new { ID = id, DEPARTMENTID = department.ID, CHECKOBJECT = checkObject, ISDOWNSAME = downSame, ORG_ID = ApiFactory.OrgId };

        private static object Page(string prefix, BSMineTypeEnum checkObject, object picked = null)
        {
            // The CHECKOBJECT rule has no Operate and takes the enum's integer as text. The NAME
            // rule narrows the areas to the test's prefix.
            var rules = new List<object> { new { Field = "CHECKOBJECT", Value = ((int)checkObject).ToString() }, new { Field = "NAME", Operate = 3, Value = prefix } };
            if (picked != null)
                rules.Add(new { Field = "Nav_ListCheckRiskArea", Value = JsonConvert.SerializeObject(picked) });
            return new { OrgId = ApiFactory.OrgId, PageIndex = 1, Limit = 10, FilterGroup = new { Rules = rules }, Orders = new[] { new { Field = "CODE", Order = 0 } } };
        }

        private static string[] Names(JObject page) => page["Data"].Select(e => (string)e["NAME"]).ToArray();

        private T_BS_DEPARTMENT_AREAOBJECT[] Stored(params T_FM_DEPARTMENT[] departments)
        {
            // A new scope gives a context with nothing tracked, so it reads what the API calls
            // wrote.
            using var scope = api.Services.CreateScope();
            var ids = departments.Select(d => d.ID).ToList();
            return scope.ServiceProvider.GetRequiredService<MigrationContext>().Set<T_BS_DEPARTMENT_AREAOBJECT>().Where(e => ids.Contains(e.DEPARTMENTID)).ToArray();
        }

        [Fact]
        public async Task ADepartmentsObjectIsPassedDownAndGivesItsRiskAreas()
        {
            var (departments, _) = InsertTree("J8-");
            // A soft-deleted row already exists for team 2 (index 2) before the save.
            api.Insert(new T_BS_DEPARTMENT_AREAOBJECT { ID = Guid.NewGuid(), DEPARTMENTID = departments[2].ID, CHECKOBJECT = BSMineTypeEnum.煤矿, IS_DELETED = true, ORG_ID = ApiFactory.OrgId });
            Assert.True((bool)(await api.Post("BSDepartmentAreaobject/FullUpdate", Save(Guid.NewGuid(), departments[0], BSMineTypeEnum.煤矿, true)))["Data"]);
            // The workshop and both teams now have rows with 煤矿, written because of ISDOWNSAME.
            Assert.All(Stored(departments[0], departments[1], departments[2]), e => Assert.Equal(BSMineTypeEnum.煤矿, e.CHECKOBJECT));
            // Three live rows exist despite the deleted one, so that row did not stop team 2 from
            // getting a live row.
            Assert.Equal(3, Stored(departments[0], departments[1], departments[2]).Count(e => !e.IS_DELETED));
            // The second workshop is not under the workshop, so it gets nothing.
            Assert.Empty(Stored(departments[3]));

            // 煤矿 gives the area with no department (J8-0) plus those of the workshop and team 1.
            // J8-3 belongs to a department without that object.
            Assert.Equal(new[] { "J8-0", "J8-1", "J8-2" }, Names(await api.Post("BSDepartmentAreaobject/OrderPagedObject", Page("J8-", BSMineTypeEnum.煤矿))));
            // The Sub variant leaves out J8-0, the area with no department.
            Assert.Equal(new[] { "J8-1", "J8-2" }, Names(await api.Post("BSDepartmentAreaobject/OrderPagedObjectSub", Page("J8-", BSMineTypeEnum.煤矿))));
        }

        [Fact]
        public async Task ASecondRowForADepartmentIsRefusedAndASecondSaveChangesTheSubDepartmentsRows()
        {
            var (departments, _) = InsertTree("DS-");
            var id = Guid.NewGuid();
            await api.Post("BSDepartmentAreaobject/FullUpdate", Save(id, departments[0], BSMineTypeEnum.General, true));

            // A new id for a department that already has a row is refused.
            var twice = await api.Post("BSDepartmentAreaobject/FullUpdate", Save(Guid.NewGuid(), departments[0], BSMineTypeEnum.煤矿, false));
            Assert.False((bool)twice["IsSuccessful"]);
            Assert.Equal("该部门已经设置过所属范围，操作失败！", (string)twice["ErrorMessage"]);

            // Saving again with the first id changes the object, and the sub-department rows
            // follow.
            Assert.True((bool)(await api.Post("BSDepartmentAreaobject/FullUpdate", Save(id, departments[0], BSMineTypeEnum.煤矿, true)))["Data"]);
            var rows = Stored(departments[0], departments[1], departments[2]);
            // Still three rows: the resave did not add rows for the teams.
            Assert.Equal(3, rows.Length);
            Assert.All(rows, e => Assert.Equal(BSMineTypeEnum.煤矿, e.CHECKOBJECT));
        }

        [Fact]
        public async Task AllOrAnObjectOfNoDepartmentAndPickedAreasDecideTheAreas()
        {
            var (departments, areas) = InsertTree("AO-");
            // The second workshop alone gets HiddenDanger, because ISDOWNSAME is false.
            await api.Post("BSDepartmentAreaobject/FullUpdate", Save(Guid.NewGuid(), departments[3], BSMineTypeEnum.HiddenDanger, false));
            var groupRule = new { OrgId = ApiFactory.OrgId, FilterGroup = new { Rules = new[] { new { Field = "NAME", Operate = 3, Value = "AO-" } }, Groups = new[] { new { Rules = new[] { new { Field = "CHECKOBJECT", Value = ((int)BSMineTypeEnum.HiddenDanger).ToString() } } } } }, Orders = new[] { new { Field = "CODE", Order = 0 } } };
            // The CHECKOBJECT rule is inside a nested group here. It still gives the area with no
            // department plus the second workshop's area.
            Assert.Equal(new[] { "AO-0", "AO-3" }, Names(await api.Post("BSDepartmentAreaobject/OrderPagedObject", groupRule)));

            // The All type gives all four prefixed areas on both endpoints.
            Assert.Equal(4, (int)(await api.Post("BSDepartmentAreaobject/OrderPagedObject", Page("AO-", BSMineTypeEnum.All)))["TotalCount"]);
            Assert.Equal(4, (int)(await api.Post("BSDepartmentAreaobject/OrderPagedObjectSub", Page("AO-", BSMineTypeEnum.All)))["TotalCount"]);
            // A type that no department has gives no areas.
            Assert.Empty(Names(await api.Post("BSDepartmentAreaobject/OrderPagedObject", Page("AO-", Unused))));

            var picked = new object[] { new { RISK_AREA_ID = areas[0].ID }, new { RISK_AREA_ID = areas[2].ID, IS_DELETED = false }, new { RISK_AREA_ID = areas[3].ID, IS_DELETED = true } };
            // With an unused type, the picked list decides. Entries without IS_DELETED or with
            // false (AO-0, AO-2) appear, while AO-3, marked deleted, does not.
            Assert.Equal(new[] { "AO-0", "AO-2" }, Names(await api.Post("BSDepartmentAreaobject/OrderPagedObjectSub", Page("AO-", Unused, picked))));
        }
    }
}

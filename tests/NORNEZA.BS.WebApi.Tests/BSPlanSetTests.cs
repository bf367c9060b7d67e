/*
 * Runs the plan-setting endpoints against the shared ApiFactory store. The first test saves two
 * plans through FullUpdate, reads one back with its child lists through GetInfo, and pages the
 * plans after a third is inserted under another organisation. The second test sends a department
 * row with no department and checks that nothing from that save is stored. The paging count of 3
 * holds whichever test runs first, because the other test leaves no plan behind.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J9: check plan settings are saved with their objects and departments, read and paged.
    /// </summary>
    public class BSPlanSetTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// Shared by every test in the class, so rows saved by one test stay visible to the other.
        /// </summary>
        private readonly ApiFactory api;

        public BSPlanSetTests(ApiFactory api)
        {
            this.api = api;
        }

        [Fact]
        public async Task PlanSettingsAreSavedReadAndPagedAcrossOrganisations()
        {
            Guid planA = Guid.NewGuid(), planB = Guid.NewGuid();
            // The first row uses the fixture's department with CHECKOBJECT 10. The second uses an
            // unknown department with 0. Both read back as 20 at the GetInfo check, so the value
            // sent is not the value kept.
            var depA = new[] { new { PLAN_SET_ID = planA, DEPARTMENT_ID = api.Department.ID, CHECKOBJECT = 10 }, new { PLAN_SET_ID = planA, DEPARTMENT_ID = Guid.NewGuid(), CHECKOBJECT = 0 } };
            // Data is the success flag of the save. Plan A carries two object rows and two
            // department rows.
            Assert.True((bool)(await api.Post("BSPlanSet/FullUpdate", new { ID = planA, Nav_ListSetObject = new[] { new { PLAN_SET_ID = planA }, new { PLAN_SET_ID = planA } }, Nav_ListSetDepObject = depA }))["Data"]);
            // Plan B has one department row and no object list.
            Assert.True((bool)(await api.Post("BSPlanSet/FullUpdate", new { ID = planB, Nav_ListSetDepObject = new[] { new { PLAN_SET_ID = planB, DEPARTMENT_ID = api.Department.ID } } }))["Data"]);

            // The ID rule with Operate 1 serves as an exact match. Include names the two child
            // lists so that GetInfo returns them with the plan.
            var info = (JObject)(await api.Post("BSPlanSet/GetInfo", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Operate = 1, Value = planA.ToString() } } }, Include = new[] { "Nav_ListSetObject", "Nav_ListSetDepObject" } }))["Data"];
            Assert.Equal(2, info["Nav_ListSetObject"].Count());
            Assert.Equal(new[] { 20, 20 }, info["Nav_ListSetDepObject"].Select(e => (int)e["CHECKOBJECT"]));

            // This plan has a random ORG_ID but still counts in the total of 3, so this paging
            // spans organisations.
            api.Insert(new T_BS_PLAN_SET { ID = Guid.NewGuid(), ORG_ID = Guid.NewGuid() });
            // With Limit 2 and Order 1 on CREATE_TIME, page 1 holds plan B then plan A, the later
            // save first. The inserted row falls outside those two.
            var page = await api.Post("BSPlanSet/OrderPagedDescription", new { PageIndex = 1, Limit = 2, Orders = new[] { new { Field = "CREATE_TIME", Order = 1 } } });
            Assert.Equal(3, (int)page["TotalCount"]);
            Assert.Equal(new[] { planB, planA }, page["Data"].Select(e => (Guid)e["ID"]));
        }

        [Fact]
        public async Task ADepartmentRowWithoutDepartmentRefusesTheWholeSave()
        {
            Guid plan = Guid.NewGuid(), first = Guid.NewGuid();
            // The first row is complete and has its own ID. The second has only PLAN_SET_ID.
            var result = await api.Post("BSPlanSet/FullUpdate", new { ID = plan, Nav_ListSetDepObject = new object[] { new { ID = first, PLAN_SET_ID = plan, DEPARTMENT_ID = api.Department.ID }, new { PLAN_SET_ID = plan } } });
            Assert.False((bool)result["IsSuccessful"]);
            // The error names the failing row counting from 1, so the second row is reported as 2.
            Assert.Equal("请设置部门，行：2！", (string)result["ErrorMessage"]);
            // Neither the plan nor the valid first row was kept, so one bad row rejects the whole
            // save.
            Assert.Null(api.Find<T_BS_PLAN_SET>(plan));
            Assert.Null(api.Find<T_BS_PLAN_SET_DEP_OBJECT>(first));
        }
    }
}

/*
 * Exercises the confirm-and-replace flow of an approved safety check through the BSSafeCheck API
 * on a shared ApiFactory. Each test first brings a new plan to the approved state with
 * SafeCheckPlan.Approved. Checkers then confirm through sendCheck, each one quoting the ID of
 * their own BS032_SHOWPRINT to-do. Once the last checker has confirmed, UpdateChecker may swap one
 * checker for another. After each call the tests read the stored rows straight back through
 * ApiFactory to see what changed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Migrations;
using static NORNEZA.BS.WebApi.Tests.SafeCheckPlan;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J12: an approved check is confirmed by its checkers, and the planner changes a checker.
    /// </summary>
    public class BSSafeCheckSendTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSSafeCheckSendTests(ApiFactory api)
        {
            this.api = api;
            // xUnit builds a new instance for every test, so SafeCheckPlan.Ensure runs against the
            // shared factory before each test.
            Ensure(api);
        }

        /// <summary>The checker confirms with their BS032_SHOWPRINT to-do.</summary>
        private Task<JObject> Confirm(Guid plan, Guid checker) =>
            api.Post("BSSafeCheck/sendCheck", new { Keyword = plan.ToString(), Parameter1 = ToDos(api, plan).Where(e => e.SOURCE_FORMCODE == "BS032_SHOWPRINT").Single(e => e.USER_ID == checker).ID.ToString() }, checker);

        /// <summary>
        /// When by is null the default caller of Post is used; the third test shows that this
        /// caller is accepted as the planner, while Checker1 is refused.
        /// </summary>
        private Task<JObject> Change(Guid plan, Guid old, Guid now, Guid? by = null) => api.Post("BSSafeCheck/UpdateChecker", new { ID = plan, USERID_OLD = old, USERID = now }, by);

        private static object ById(Guid id) => new { OrgId = ApiFactory.OrgId, FilterGroup = new { Rules = new[] { new { Field = "ID", Value = id.ToString() } } } };

        /// <summary>
        /// Names are sorted ordinally so the comparison does not depend on the order the API
        /// returns them in.
        /// </summary>
        private async Task<string[]> Changeable(Guid plan) => (await api.Post("BSSafeCheck/ListChangeUsers", ById(plan)))["Data"].Select(u => (string)u["NAME"]).Order(StringComparer.Ordinal).ToArray();

        [Fact]
        public async Task TheCheckersConfirmAndThePlannerChangesOne()
        {
            var plan = Guid.NewGuid();
            await Approved(api, plan);
            foreach (var checker in new[] { Checker1, Checker2, Checker3 })
                Assert.True((bool)(await Confirm(plan, checker))["Data"]);
            Assert.Equal(STATECHECK.Checking, api.Find<T_BS_SAFE_CHECK>(plan).STATECHECK);

            var change = (await api.Post("BSSafeCheck/GetUserChange", ById(plan)))["Data"];
            Assert.Equal((plan, ApiFactory.OrgId), ((Guid)change["ID"], (Guid)change["ORG_ID"]));
            // Before the swap the three original checkers can be replaced.
            Assert.Equal(new[] { "检查员丙", "检查员乙", "检查员甲" }, await Changeable(plan));
            Assert.True((bool)(await Change(plan, Checker3, Checker4))["Data"]);

            // Checker1 holds two detail rows. After the swap Checker3's row belongs to Checker4,
            // so every row of the old checker is expected to move to the new one.
            Assert.Equal(new[] { Checker1, Checker1, Checker2, Checker4 }, api.Rows<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == plan).Select(e => e.USER_ID).Order());
            Assert.Equal("检查员丁", ToDos(api, plan).Where(e => e.SOURCE_FORMCODE == "BS032_SHOWPRINT").Single(e => e.USER_ID == Checker4).USER_NAME);
            // CheckUsers is a comma-joined name list; it is split and sorted because its stored
            // order is not fixed.
            Assert.Equal("检查员丁,检查员乙,检查员甲", string.Join(",", api.Find<T_BS_SAFE_CHECK>(plan).CheckUsers.Split(',').Order(StringComparer.Ordinal)));
            Assert.Single(api.Rows<T_PF_SYS_LOG>(e => e.LOG_TITLE == "检查记录人员替换" && e.LOG_DATA.Contains(plan.ToString())));
            Assert.Equal(new[] { "检查员丁", "检查员乙", "检查员甲" }, await Changeable(plan));
        }

        [Fact]
        public async Task TheCheckStartsOnlyWhenItsLastCheckerHasConfirmed()
        {
            var plan = Guid.NewGuid();
            await Approved(api, plan);
            // Without Parameter1 (the to-do ID) the request is refused before any state changes.
            Assert.Equal("获取传参有误，请刷新后再确认！", (string)(await api.Post("BSSafeCheck/sendCheck", new { Keyword = plan.ToString() }, Checker1))["ErrorMessage"]);
            foreach (var checker in new[] { Checker1, Checker2 })
            {
                Assert.True((bool)(await Confirm(plan, checker))["Data"]);
                Assert.Equal(STATECHECK.DRAFT, api.Find<T_BS_SAFE_CHECK>(plan).STATECHECK);
                // A confirmed checker's to-do is marked 1 at once, but the check itself stays
                // DRAFT until everyone has confirmed.
                Assert.Equal(1, ToDos(api, plan).Where(e => e.SOURCE_FORMCODE == "BS032_SHOWPRINT").Single(e => e.USER_ID == checker).NOTICE_STATUS);
            }
            Assert.Equal(0, ToDos(api, plan).Where(e => e.SOURCE_FORMCODE == "BS032_SHOWPRINT").Single(e => e.USER_ID == Checker3).NOTICE_STATUS);
            // Rows of confirmed checkers reach SAFECHECKSTATE 60, and Checker3's row is left out
            // because Checker3 has not confirmed yet.
            Assert.All(api.Rows<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == plan && e.USER_ID != Checker3), e => Assert.Equal(60, e.SAFECHECKSTATE));

            await Confirm(plan, Checker3);
            Assert.Equal(STATECHECK.Checking, api.Find<T_BS_SAFE_CHECK>(plan).STATECHECK);
            var logs = api.Rows<T_BS_OPERATE_LOG>(e => e.DATA_ID == plan && e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_BEGIN);
            // The start of the check writes one SAFECHECK_BEGIN log per checker, not just one for
            // the last checker to confirm.
            Assert.Equal(new[] { Checker1, Checker2, Checker3 }, logs.Select(e => e.CREATER_ID.Value).Order());
        }

        [Fact]
        public async Task ACheckerIsChangedOnlyWhileTheCheckRunsByThePlannerAndNotOnceFinished()
        {
            var plan = Guid.NewGuid();
            await Approved(api, plan);
            // While the plan is only approved and nobody has confirmed, no checker can be changed.
            Assert.Equal("该检查记录不能修改检查人员！", (string)(await Change(plan, Checker3, Checker4))["ErrorMessage"]);
            foreach (var checker in new[] { Checker1, Checker2, Checker3 })
                await Confirm(plan, checker);
            Assert.Equal("检查人员和新检查人员不能同一个人！", (string)(await Change(plan, Checker3, Checker3))["ErrorMessage"]);
            Assert.Equal("只有制表人和超管才能修改检查人！", (string)(await Change(plan, Checker3, Checker4, Checker1))["ErrorMessage"]);
            Assert.Equal("新检查人不能是本次的检查人员！", (string)(await Change(plan, Checker3, Checker2))["ErrorMessage"]);
            Assert.Equal("获取信息失败！", (string)(await api.Post("BSSafeCheck/GetUserChange", new { FilterGroup = new { Rules = new object[0] } }))["ErrorMessage"]);

            // The record and its BS034 to-do belong to Checker3, so the swap below must carry both
            // over to Checker4, name included.
            var record = new T_BS_SAFE_CHECK_RECORD { ID = Guid.NewGuid(), SAFE_CHECK_ID = plan, USER_ID = Checker3, ORG_ID = ApiFactory.OrgId };
            var recordToDo = new T_FM_NOTIFICATION_TASK { ID = Guid.NewGuid(), USER_ID = Checker3, SOURCE_DATA_ID = record.ID, SOURCE_FORMCODE = "BS034", TASK_ENDDT = DateTime.Now.AddDays(1), ORG_ID = ApiFactory.OrgId };
            api.Insert(record, recordToDo);
            Assert.True((bool)(await Change(plan, Checker3, Checker4))["Data"]);
            Assert.Equal(Checker4, api.Find<T_BS_SAFE_CHECK_RECORD>(record.ID).USER_ID);
            Assert.Equal((Checker4, "检查员丁"), (api.Find<T_FM_NOTIFICATION_TASK>(recordToDo.ID).USER_ID, api.Find<T_FM_NOTIFICATION_TASK>(recordToDo.ID).USER_NAME));

            // State 80 is written straight into the database, bypassing the API, to mimic a
            // checker who has already finished their check.
            using (var scope = api.Services.CreateScope())
                scope.ServiceProvider.GetRequiredService<MigrationContext>().Set<T_BS_SAFE_CHECK_DETAIL_USER>()
                    .Where(e => e.SAFE_CHECK_ID == plan && e.USER_ID == Checker2).ExecuteUpdate(s => s.SetProperty(e => e.SAFECHECKSTATE, 80));
            Assert.Equal("操作失败，该检查人员已经做过检查确认！", (string)(await Change(plan, Checker2, Checker3))["ErrorMessage"]);
            // Checker2, now at state 80, is no longer offered for change, so the list holds only
            // the two checkers still open.
            Assert.Equal(new[] { "检查员丁", "检查员甲" }, await Changeable(plan));
        }
    }
}

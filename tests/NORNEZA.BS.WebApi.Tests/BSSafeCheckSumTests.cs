/*
 * Checks the summary endpoints of BSSafeCheck against rows inserted directly through ApiFactory.
 * These endpoints are the paged sum by planner and discipline, the GetSum print view keyed by a
 * check ID and a report ID, the department list that merges checks with hazard reports, and the
 * area list filtered by mine type. Each test builds its own users, departments and checks, and
 * gives them codes or names unique to that test so that filters on CODE or NAME keep other data
 * out of the results. Several tests send the caller's user ID so that department and admin
 * visibility are exercised.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J16: sums and statistics of checks and hazard reports.
    /// </summary>
    public class BSSafeCheckSumTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSSafeCheckSumTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// The deleted flag lets a test add a row that the sums must skip.
        /// </summary>
        private static T_BS_SAFE_CHECK_DETAIL Detail(Guid check, int row, int? result, bool deleted = false) =>
            new T_BS_SAFE_CHECK_DETAIL { ID = Guid.NewGuid(), SAFE_CHECK_ID = check, ROW_NO = row, CHECKRESULT = result, IS_DELETED = deleted };

        /// <summary>
        /// Users go into the factory's default department unless another is given, which decides
        /// which department lists they can see.
        /// </summary>
        private T_FM_USER NewUser(string name, Guid? department = null)
        {
            var user = new T_FM_USER { ID = Guid.NewGuid(), NAME = name, DEPARTMENT_ID = department ?? api.Department.ID, ORG_ID = ApiFactory.OrgId };
            api.Insert(user);
            return user;
        }

        /// <summary>
        /// Results are ordered by CODE ascending, so codes such as J16-A and J16-B come back in
        /// that order.
        /// </summary>
        private Task<JObject> Sum(params object[] queryFilter) =>
            api.Post("BSSafeCheck/OrderPagedSum", new { PageIndex = 1, Limit = 10, Orders = new[] { new { Field = "CODE", Order = 0 } }, QueryFilter = queryFilter });

        [Fact]
        public async Task ChecksOfAPlannerAreSummedByDetailResult()
        {
            var planner = NewUser("计划人");
            var a = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), CODE = "J16-A", CHECKOBJECT = 10, USERID_DOPLAN = planner.ID, STATECHECK = STATECHECK.不符合 };
            var b = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), CODE = "J16-B", CHECKOBJECT = 20, USERID_DOPLAN = planner.ID, STATECHECK = STATECHECK.Checking };
            // Check a has five detail rows: results 10, 20, 30, none, and a deleted 20. Check b
            // has one row with result 10.
            api.Insert(a, b, Detail(a.ID, 1, 10), Detail(a.ID, 2, 20), Detail(a.ID, 3, 30), Detail(a.ID, 4, null), Detail(a.ID, 5, 20, deleted: true), Detail(b.ID, 1, 10));

            // the planner's ID as the API hands it out (lower case), in the JSON list the page sends
            var page = await Sum(new { Name = "USERID", Value = JsonConvert.SerializeObject(new[] { planner.ID.ToString() }), Operator = 0 });
            Assert.True((bool)page["IsSuccessful"], (string)page["ErrorMessage"]);
            Assert.Equal(new[] { "J16-A", "J16-B" }, page["Data"].Select(e => (string)e["CODE"]));
            // Both checks belong to the planner. Only a, whose state counts as finished, adds to
            // FINISHCONUT; b is still Checking.
            Assert.Equal(new[] { 2, 2, 1 }, new[] { "Total", "COUNTCHECK", "FINISHCONUT" }.Select(e => (int)page[e]));
            var sum = page["Sum"];
            // Traced: 6 counts all six detail rows, including the deleted one, and 5 counts the
            // non-deleted ones. Of those five, 4 have a result and 1 has none. The remaining 2 and
            // 2 match the two rows with 10 and the two live rows with 20 or 30.
            Assert.Equal(new[] { 6, 5, 4, 1, 2, 2 }, new[] { "COUNT_NUCLEUS", "COUNT_NUCLEUS_NORMAL", "COUNT_NUCLEUS_NORMAL_TODO", "COUNT_NUCLEUS_NORMAL_UNTODO", "COUNT_NUCLEUS_NORMAL_FINE", "COUNT_NUCLEUS_NORMAL_DANGER" }.Select(e => (int)sum[e]));

            // Here USERID is a plain ID with Operator 1 and BSZY is a JSON list holding only 20.
            // Only b, whose CHECKOBJECT is 20, matches.
            var discipline = await Sum(new { Name = "USERID", Value = planner.ID.ToString(), Operator = 1 }, new { Name = "BSZY", Value = "[20]", Operator = 0 });
            Assert.Equal("J16-B", (string)discipline["Data"].Single()["CODE"]);
            // The lookup tries the top-level field first and falls back to Sum, since
            // COUNT_NUCLEUS lives under Sum.
            Assert.Equal(new[] { 1, 0, 1 }, new[] { "COUNTCHECK", "FINISHCONUT", "COUNT_NUCLEUS" }.Select(e => (int)(discipline[e] ?? discipline["Sum"][e])));
        }

        [Fact]
        public async Task SeveralChoicesOrNoMatchingCheckGiveAnEmptyPageWithZeroCounts()
        {
            var planner = NewUser("空计划人");
            // Three filters: two discipline values, a comma-joined pair of users, and a JSON list
            // naming a planner who owns no check. The test expects an empty page from each of
            // them.
            foreach (var filter in new object[] {
                new { Name = "BSZY", Value = "[10,20]", Operator = 0 },
                new { Name = "USERID", Value = $"{planner.ID},{api.User.ID}", Operator = 1 },
                new { Name = "USERID", Value = $"[\"{planner.ID}\"]", Operator = 0 } })
            {
                var page = await Sum(filter);
                Assert.True((bool)page["IsSuccessful"], (string)page["ErrorMessage"]);
                // Data may come back null on an empty page, so an empty array stands in for the
                // assertion.
                Assert.Empty(page["Data"] ?? new JArray());
                Assert.Equal(new[] { 0, 0, 0 }, new[] { "TotalCount", "COUNTCHECK", "FINISHCONUT" }.Select(e => (int)page[e]));
                Assert.Equal(0, (int)page["Sum"]["COUNT_NUCLEUS"]);
            }
        }

        [Fact]
        public async Task GetSumPrintsACheckWithItsReportDealsAndApprovalChains()
        {
            var (main, approver, waiting, acceptor) = (NewUser("主查人"), NewUser("审批人"), NewUser("待批人"), NewUser("验收人"));
            var apply = new T_PF_APPROVE { ID = Guid.NewGuid(), STATUS = 20 };
            var audit = new T_PF_APPROVE { ID = Guid.NewGuid(), STATUS = 10 };
            // The check carries two approval chains: apply (status 20) and audit (status 10),
            // which the print view reports separately.
            var check = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), CODE = "J16-SUM", APPROVE_ID = apply.ID, APPROVE_CHECKAUDIT_ID = audit.ID };
            apply.DATA_ID = audit.DATA_ID = check.ID;
            var details = new[] { Detail(check.ID, 1, 10), Detail(check.ID, 2, 20), Detail(check.ID, 3, 30) };
            var submit = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), CHECK_ID = check.ID, SUBMIT_TYPE = 20 };
            var content = new T_BS_RISK_SUBMIT_CONTENT { ID = Guid.NewGuid(), RISK_SUBMIT_ID = submit.ID, SAFE_CHECK_ID = check.ID, SAFE_CHECK_DETAIL_ID = details[1].ID, ADDRESS = "上报地点" };
            api.Insert(new EntityBase[] { apply, audit, check, submit, content }.Concat(details).ToArray());
            // The apply chain's details are inserted with NUM 2 before NUM 1, so the order
            // asserted below must come from NUM and not from insertion order.
            api.Insert(new T_BS_SAFE_CHECK_DETAIL_USER { ID = Guid.NewGuid(), SAFE_CHECK_ID = check.ID, SAFE_CHECK_DETAIL_ID = details[1].ID, USER_ID = main.ID, ISMAINCHECK = true, ISCHECK = true, SAFECHECKSTATE = 80 },
                new T_PF_APPROVE_DETAIL { ID = Guid.NewGuid(), APPROVE_ID = apply.ID, NUM = 2, APPROVE_USER_ID = waiting.ID, NODE_APPROVE_STATUS = 10 },
                new T_PF_APPROVE_DETAIL { ID = Guid.NewGuid(), APPROVE_ID = apply.ID, NUM = 1, APPROVE_USER_ID = approver.ID, NODE_APPROVE_STATUS = 10 },
                new T_PF_APPROVE_DETAIL { ID = Guid.NewGuid(), APPROVE_ID = audit.ID, NUM = 1, APPROVE_USER_ID = waiting.ID, NODE_APPROVE_STATUS = 0 },
                new T_BS_RISK_SUBMIT_CONTENT_DEAL { ID = Guid.NewGuid(), RISK_SUBMIT_ID = submit.ID, RISK_SUBMIT_CONTENT_ID = content.ID, ISCHECKSIGN = true, CHECK_USER_ID = acceptor.ID, ISDEALSIGN = true });

            // The key is the check ID and the report ID joined by an underscore.
            var result = await api.Post("BSSafeCheck/GetSum", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = $"{check.ID}_{submit.ID}" } } } });
            Assert.True((bool)result["IsSuccessful"], (string)result["ErrorMessage"]);
            var data = result["Data"];
            Assert.Equal("J16-SUM", (string)data["Nav_SafeCheck"]["CODE"]);
            // Of the three details, only the rows with results 20 and 30 are listed as risks; the
            // row with 10 is left out.
            Assert.Equal(new[] { 20, 30 }, data["Nav_ListSafeCheckDetailRisk"].Select(e => (int)e["CHECKRESULT"]).OrderBy(e => e));
            // The 20 row is the one the report content points at, so it takes the reported
            // ADDRESS.
            Assert.Equal("上报地点", (string)data["Nav_ListSafeCheckDetailRisk"].Single(e => (int)e["CHECKRESULT"] == 20)["ADDRESS"]);
            // Approvers appear in NUM order: NUM 1's approver first, then NUM 2's.
            Assert.Equal(new[] { "审批人", "待批人" }, data["Nav_ApproveApply"]["Nav_ApproveDetails"].Select(e => (string)e["Nav_ApproveUser"]["NAME"]));
            // The audit chain's single detail has NODE_APPROVE_STATUS 0, and its approver
            // navigation comes back null.
            Assert.Equal(JTokenType.Null, data["Nav_ApproveCheck"]["Nav_ApproveDetails"][0]["Nav_ApproveUser"].Type);
            Assert.Equal(new[] { "主查人" }, data["Nav_ListCheckSign"].Select(e => (string)e["NAME"]));
            Assert.Equal("验收人", (string)data["Nav_ListRiskSubmitContentDeal"].Single()["Nav_UserCheck"]["NAME"]);

            var byHand = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), SUBMIT_TYPE = 10 };
            api.Insert(byHand, new T_BS_RISK_SUBMIT_CONTENT { ID = Guid.NewGuid(), RISK_SUBMIT_ID = byHand.ID, CHECKCONTENT = "照明", ADDRESS = "二层" });
            // With an empty check part the key names only a hand-filed report. The view then has
            // no check, and lists the report's content as one risk row with result 20.
            var reportOnly = (await api.Post("BSSafeCheck/GetSum", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = $"_{byHand.ID}" } } } }))["Data"];
            Assert.Equal(JTokenType.Null, reportOnly["Nav_SafeCheck"].Type);
            Assert.Equal(("照明", 20), reportOnly["Nav_ListSafeCheckDetailRisk"].Select(e => ((string)e["CHECKCONTENT"], (int)e["CHECKRESULT"])).Single());
        }

        [Fact]
        public async Task GetSumRefusesAKeyThatIsNotTwoGuidsJoinedByAnUnderscore()
        {
            // An empty key and a three-part key get one message. A two-part key whose check part
            // is not a Guid gets a second, different message.
            foreach (var (key, message) in new[] { ("", "获取参数有误！"), ("a_b_c", "获取参数有误！"), ("not-a-guid_", "获取传参有误！") })
            {
                var result = await api.Post("BSSafeCheck/GetSum", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = key } } } });
                Assert.False((bool)result["IsSuccessful"]);
                Assert.Equal(message, (string)result["ErrorMessage"]);
            }
        }

        [Fact]
        public async Task GetSumPagedListJoinsTheDepartmentsChecksWithTheirReportsAndLabelsEachStage()
        {
            var department = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "汇总部门", ORG_ID = ApiFactory.OrgId };
            api.Insert(department);
            var user = NewUser("汇总人", department.ID);
            // Checks default to the test's department and STATUSPLAN 20. L4 is given plan 0, and
            // L5 is placed in the factory's department.
            T_BS_SAFE_CHECK Check(string code, STATECHECK state, int plan = 20, Guid? dep = null) => new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), CODE = code, STATECHECK = state, STATUSPLAN = plan, DEPARTMENTID = dep ?? department.ID };
            var reported = Check("J16-L1", STATECHECK.不符合);
            api.Insert(reported, Check("J16-L2", STATECHECK.不符合), Check("J16-L3", STATECHECK.符合), Check("J16-L4", STATECHECK.DRAFT, plan: 0), Check("J16-L5", STATECHECK.符合, dep: api.Department.ID),
                new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), CODE = "J16-R1", CHECK_ID = reported.ID, SUBMIT_TYPE = 20, SUBMIT_STATUS = 20, DEPARTMENT_ID = department.ID },
                new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), CODE = "J16-H1", SUBMIT_TYPE = 10, SUBMIT_STATUS = 10, DEPARTMENT_ID = department.ID },
                new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), CODE = "J16-H2", SUBMIT_TYPE = 10, SUBMIT_STATUS = 10 });
            var caller = user.ID;

            // The endpoint takes a GET with a JSON body. The local function captures caller, so
            // reassigning caller below changes who the later calls run as.
            async Task<JObject> List(Guid? orgId, params object[] rules)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/BS/BSSafeCheck/GetSumPagedList")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(new { PageIndex = 1, Limit = 10, OrgId = orgId, FilterGroup = new { Rules = rules } }), Encoding.UTF8, "application/json"),
                };
                var response = await api.Client(caller).SendAsync(request);
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
            // Each row is flattened to code and the three stage labels and then sorted, so the
            // assertions ignore server order.
            string[] Rows(JObject page) => page["Data"].Select(e => $"{e["CODE"]}|{e["stateMake"]}|{e["stateCheck"]}|{e["stateSubmit"]}").OrderBy(e => e).ToArray();

            // The list leaves out L4 (plan 0), L5 (another department) and H2 (no department). R1
            // does not get a row of its own; its stage appears on L1's row, while L2 has no report
            // and an empty submit label.
            Assert.Equal(new[] { "J16-H1|手动上报|手动上报|草稿", "J16-L1|已归档|不符合|处理中", "J16-L2|已归档|不符合|", "J16-L3|已归档|符合|无需整改" }, Rows(await List(ApiFactory.OrgId)));
            // Each code is six characters long, so the first six characters of a row are its code.
            Assert.Equal(new[] { "J16-L2", "J16-L3" }, Rows(await List(ApiFactory.OrgId, new { Field = "stateSubmit", Value = "10" })).Select(e => e[..6]));
            Assert.Equal(new[] { "J16-H1" }, Rows(await List(ApiFactory.OrgId, new { Field = "stateCheck", Value = "50" })).Select(e => e[..6]));

            // Only the account named exactly "admin" sees every department, hand-filed reports without one included.
            caller = NewUser("admin2", department.ID).ID;
            // A user named admin2 sees the same four rows as an ordinary member of the department.
            Assert.Equal(4, Rows(await List(ApiFactory.OrgId)).Length);
            caller = NewUser("admin", department.ID).ID;
            Assert.Contains("J16-H2|手动上报|手动上报|草稿", Rows(await List(ApiFactory.OrgId, new { Field = "CODE", Value = "J16-" })));
            caller = user.ID;

            // Without OrgId the call fails and reports a total of zero.
            var noOrg = await List(null);
            Assert.False((bool)noOrg["IsSuccessful"]);
            Assert.Equal(0, (int)noOrg["TotalCount"]);
        }

        [Fact]
        public async Task AreasOfTheRequestedMineTypeOrElseOfTheUsersMineTypeAreListed()
        {
            // The mine-type enum has value 71. Only the mine department is linked to it through a
            // production unit, and the other department carries type 72.
            var kind = new T_FM_ENUMS { ID = Guid.NewGuid(), NAME = "矿种", VALUE = 71 };
            var mine = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "本矿", MineType = "71" };
            var other = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "他矿", MineType = "72" };
            T_HM_RISK_AREA Area(string name, Guid? department) => new T_HM_RISK_AREA { ID = Guid.NewGuid(), NAME = name, DEPARTMENT_ID = department };
            api.Insert(kind, mine, other, new T_FM_DEPARTMENT_PRODUCTION_UNIT { ID = Guid.NewGuid(), DEPARTMENT_ID = mine.ID, ENUMS_ID = kind.ID },
                Area("矿区本矿", mine.ID), Area("矿区他矿", other.ID), Area("矿区公共", null));
            var miner = NewUser("矿工", mine.ID);

            async Task<string[]> Areas(Guid user, params object[] rules)
            {
                // Each query appends a NAME rule with Operate 3 and the name part shared by this
                // test's three areas, which keeps areas from other tests out.
                var page = await api.Post("BSSafeCheck/OrderPagedAreaMineType", new { PageIndex = 1, Limit = 10, FilterGroup = new { Rules = rules.Append(new { Field = "NAME", Operate = 3, Value = "矿区" }) } }, user);
                Assert.True((bool)page["IsSuccessful"], (string)page["ErrorMessage"]);
                return page["Data"].Select(e => (string)e["NAME"]).OrderBy(e => e).ToArray();
            }
            // An explicit CHECKOBJECT of 71 returns the area of the type-71 mine plus the area
            // with no department.
            Assert.Equal(new[] { "矿区公共", "矿区本矿" }, await Areas(api.User.ID, new { Field = "CHECKOBJECT", Operate = 1, Value = "71" }));
            // Without a CHECKOBJECT rule, the miner's own department supplies the mine type and
            // the same two areas result.
            Assert.Equal(new[] { "矿区公共", "矿区本矿" }, await Areas(miner.ID));
            // The default user without a rule gets all three areas.
            Assert.Equal(3, (await Areas(api.User.ID)).Length);
        }
    }
}

/*
 * Drives the safety-check plan endpoints of the BSSafeCheck API end to end through ApiFactory.
 * SafeCheckPlan seeds the shared reference rows once and builds FullUpdate requests.
 * BSSafeCheckPlanTests takes a plan through draft, submission, two-step approval, return and
 * resubmission, voiding and deletion. Each test works on a fresh random plan id, so tests sharing
 * the class fixture's database do not see each other's plans, while the seeded users, approval
 * template and lookup rows are inserted only by whichever caller reaches Ensure first. Assertions
 * read the API's JSON envelope (Data, ErrorMessage, IsSuccessful), then check the stored rows
 * directly through the factory.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using static NORNEZA.BS.WebApi.Tests.SafeCheckPlan;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// A safety-check plan as the planner (the factory's user) fills it in, and the platform rows it needs: four checkers,
    /// the two approvers of the BS032 template, a check type with its level, two risk areas, a project and a category.
    /// </summary>
    public static class SafeCheckPlan
    {
        /// <summary>
        /// Fixed ids let every test, and the guard in Ensure, refer to the same seeded rows no
        /// matter which test seeded them.
        /// </summary>
        public static readonly Guid Checker1 = new("22222222-0000-0000-0000-000000000001"), Checker2 = new("22222222-0000-0000-0000-000000000002"),
            Checker3 = new("22222222-0000-0000-0000-000000000003"), Checker4 = new("22222222-0000-0000-0000-000000000004"),
            Approver1 = new("33333333-0000-0000-0000-000000000001"), Approver2 = new("33333333-0000-0000-0000-000000000002"),
            CheckType = new("66666666-0000-0000-0000-000000000001"), Level = new("66666666-0000-0000-0000-000000000002"),
            Project = new("88888888-0000-0000-0000-000000000001"), Category = new("99999999-0000-0000-0000-000000000001");

        /// <summary>
        /// Save assigns these in turn: detail row i gets Areas[i % 2], so row 0 is in the first
        /// area, row 1 in the second and a third row would go back to the first.
        /// </summary>
        public static readonly Guid[] Areas = { new("77777777-0000-0000-0000-000000000001"), new("77777777-0000-0000-0000-000000000002") };

        /// <summary>甲 with 乙 on the first row, 甲 with 丙 on the second (the first of a row is its main checker).</summary>
        public static readonly Guid[][] TwoRows = { new[] { Checker1, Checker2 }, new[] { Checker1, Checker3 } };

        /// <summary>
        /// Seeds the shared rows at most once per database. Checker1's presence is the marker, so a
        /// later call returns at once. Everything goes in a single Insert call: the users, the two
        /// BS032 approval nodes, the level enum and the lookup rows.
        /// </summary>
        public static void Ensure(ApiFactory api)
        {
            if (api.Find<T_FM_USER>(Checker1) != null)
                return;
            // The enum id can be random because only the check-type level below refers to it,
            // through CheckLevel_ENUMS_ID.
            var levelEnum = Guid.NewGuid();
            // Every user is put in the factory user's department, the same department that Save
            // sends as DEPARTMENTID.
            T_FM_USER User(Guid id, string name) => new() { ID = id, NAME = name, DEPARTMENT_ID = api.Department.ID, ORG_ID = ApiFactory.OrgId };
            // Approval template nodes for flow code BS032. NUM sets their order, so Approver1
            // (node 1) must act before Approver2 (node 2), as the first test asserts.
            T_PF_APPROVE_TEMP_DETAIL Node(int num, Guid user) => new() { ID = Guid.NewGuid(), CODE = "BS032", NAME = "审批" + num, NUM = num, DEFAULT_APPROVE_USER_ID = user, ORG_ID = ApiFactory.OrgId };
            api.Insert(User(Checker1, "检查员甲"), User(Checker2, "检查员乙"), User(Checker3, "检查员丙"), User(Checker4, "检查员丁"),
                User(Approver1, "审批人一"), User(Approver2, "审批人二"), Node(1, Approver1), Node(2, Approver2),
                new T_FM_ENUMS { ID = levelEnum, NAME = "班组级", VALUE = 1 }, new T_BS_CHECK_TYPE { ID = CheckType, NAME = "综合检查" },
                new T_BS_CHECK_TYPE_LEVEL { ID = Level, CHECK_TYPE_ID = CheckType, CheckLevel_ENUMS_ID = levelEnum },
                new T_HM_RISK_AREA { ID = Areas[0], NAME = "采场" }, new T_HM_RISK_AREA { ID = Areas[1], NAME = "选厂" },
                new T_BS_CHECK_PROJECT { ID = Project, NAME = "设备" }, new T_BS_CHECK_PROJECT_CATEGORY { ID = Category, NAME = "机械" });
        }

        /// <summary>Detail row i of a plan.</summary>
        public static Guid Detail(Guid plan, int i)
        {
            // Derives a stable id for row i by XOR-ing i + 1 into the plan id's last byte, so Save
            // and the assertions compute the same row id without storing it. For i = 0 the byte is
            // flipped by 1, for i = 1 by 2. Ids stay distinct from each other and from the plan id
            // for i from 0 to 254.
            var bytes = plan.ToByteArray();
            bytes[15] ^= (byte)(i + 1);
            return new Guid(bytes);
        }

        /// <summary>FullUpdate: one detail row per list of checkers, for tomorrow; STATUSPLAN 0 saves a draft, 10 submits it.</summary>
        public static Task<JObject> Save(ApiFactory api, Guid plan, int status, Guid? taskId, params Guid[][] checkers) => api.Post("BSSafeCheck/FullUpdate", new
        {
            ID = plan, NAME = "安全检查计划", STATUSPLAN = status, CHECK_TYPE_ID = CheckType, CHECK_TYPE_LEVEL_ID = Level, CHECKOBJECT = 0,
            CHECKTIME = DateTime.Today.AddDays(1).AddHours(9), DEPARTMENTID = api.Department.ID, TaskID = taskId ?? Guid.Empty,
            Nav_ListCheckRiskArea = Areas.Select(a => new { RISK_AREA_ID = a }),
            Nav_ListCheckProject = new[] { new { CHECK_PROJECT_ID = Project } },
            Nav_ListCheckProjectCategory = new[] { new { CHECK_PROJECT_CATEGORY_ID = Category } },
            Nav_ListSafeCheckDetail = checkers.Select((users, i) => new
            {
                ID = Detail(plan, i), SAFE_CHECK_ID = plan, ROW_NO = i + 1, RISK_AREA_ID = Areas[i % 2], CHECK_PROJECT_ID = Project,
                CHECK_PROJECT_CATEGORY_ID = Category, CHECKCONTENT = "检查内容" + (i + 1), Nav_ListCheckDetailUser = users.Select(u => new { USER_ID = u }),
            }),
        });

        /// <summary>Submitted with <see cref="TwoRows"/> and agreed by both approvers: each checker then has a BS032_SHOWPRINT to-do.</summary>
        public static async Task Approved(ApiFactory api, Guid plan)
        {
            // Seeds first, so this helper does not depend on a test class constructor having run.
            Ensure(api);
            // Submits straight away with status 10, creating the BS032 approval without a draft
            // step.
            Assert.True((bool)(await Save(api, plan, 10, null, TwoRows))["Data"]);
            // Approver1 agrees first, then Approver2, each identified by the second argument to
            // Get. Every step must return Data true.
            Assert.True((bool)(await api.Get("BSSafeCheck/CheckPlanAuditEnd?id=" + plan, Approver1))["Data"]);
            Assert.True((bool)(await api.Get("BSSafeCheck/CheckPlanAuditEnd?id=" + plan, Approver2))["Data"]);
        }

        /// <summary>
        /// Lists the to-dos whose SOURCE_DATA_ID is the given id: pass an approval id for the
        /// approvers' tasks, or a plan id for tasks on the plan itself.
        /// </summary>
        public static List<T_FM_NOTIFICATION_TASK> ToDos(ApiFactory api, Guid source) => api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == source);
    }

    /// <summary>
    /// J11: a safety-check plan is drafted, submitted, approved by two approvers or returned, voided and deleted.
    /// </summary>
    public class BSSafeCheckPlanTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSSafeCheckPlanTests(ApiFactory api)
        {
            this.api = api;
            // xUnit builds a new instance per test, so this runs before every test; after the
            // first time, Ensure returns early.
            Ensure(api);
        }

        /// <summary>
        /// Query body for GetInfo that filters on ID with Operate 1, sends the id as a string and
        /// asks for no includes.
        /// </summary>
        private static object ById(Guid id) => new { FilterGroup = new { Rules = new[] { new { Field = "ID", Operate = 1, Value = id.ToString() } } }, Include = new string[0] };

        [Fact]
        public async Task APlanIsDraftedSubmittedAndAgreedByBothApprovers()
        {
            // A fresh plan id keeps this test's rows apart from the other tests sharing the
            // fixture.
            var plan = Guid.NewGuid();
            // STATUSPLAN 0 only stores a draft, so no approval row may exist yet.
            Assert.True((bool)(await Save(api, plan, 0, null, TwoRows))["Data"]);
            Assert.Empty(api.Rows<T_PF_APPROVE>(e => e.DATA_ID == plan));
            // GetInfo returns the first row's checkers in the order sent, main checker first, with
            // Nav_User filled in so their names can be read.
            var info = (JObject)(await api.Post("BSSafeCheck/GetInfo", ById(plan)))["Data"];
            Assert.Equal(new[] { "检查员甲", "检查员乙" }, info["Nav_ListSafeCheckDetail"][0]["Nav_ListCheckDetailUser"].Select(u => (string)u["Nav_User"]["NAME"]));

            // Sending the same id again with status 10 turns the draft into a submission. It
            // creates exactly one BS032 approval at status 10, whose id is written to the plan's
            // APPROVE_ID.
            Assert.True((bool)(await Save(api, plan, 10, null, TwoRows))["Data"]);
            var approve = api.Rows<T_PF_APPROVE>(e => e.DATA_ID == plan).Single();
            Assert.Equal(("BS032", 10, approve.ID), (approve.FLOW_CODE, approve.STATUS, api.Find<T_BS_SAFE_CHECK>(plan).APPROVE_ID));
            // Approver2 cannot act while node 1 is still pending; the API answers with an
            // ErrorMessage instead of Data.
            Assert.Equal("当前用户不是该节点的审批人", (string)(await api.Get("BSSafeCheck/CheckPlanAuditEnd?id=" + approve.ID, Approver2))["ErrorMessage"]);

            // After node 1 agrees, Approver1's to-do on the approval is finished (1) and an open
            // one (0) exists for Approver2. Ordering by NOTICE_STATUS puts the open one first.
            Assert.True((bool)(await api.Get("BSSafeCheck/CheckPlanAuditEnd?id=" + approve.ID, Approver1))["Data"]);
            Assert.Equal(new[] { (Approver2, 0), (Approver1, 1) }, ToDos(api, approve.ID).OrderBy(e => e.NOTICE_STATUS).Select(e => (e.USER_ID, e.NOTICE_STATUS)));
            // The plan stays at 10 while a node is still pending.
            Assert.Equal(10, api.Find<T_BS_SAFE_CHECK>(plan).STATUSPLAN);

            // The last node is agreed through CheckPlanAuditEndNew, sending only the approval ID
            // and STATUS 20.
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckPlanAuditEndNew", new { approve.ID, STATUS = 20 }, Approver2))["Data"]);
            var check = api.Find<T_BS_SAFE_CHECK>(plan);
            // Final agreement archives the plan, sets IS_AUDITED and puts the approval at 20.
            Assert.Equal(((int)BSStatusPlanEnum.已归档, true, 20), (check.STATUSPLAN, check.IS_AUDITED, api.Find<T_PF_APPROVE>(approve.ID).STATUS));
            Assert.All(ToDos(api, approve.ID), e => Assert.Equal(1, e.NOTICE_STATUS));
            // Each distinct checker across the rows gets one open BS032_SHOWPRINT to-do. Checker1
            // sits on both rows but appears once, which leaves three users after sorting.
            var showPrint = ToDos(api, plan).Where(e => e.SOURCE_FORMCODE == "BS032_SHOWPRINT" && e.NOTICE_STATUS == 0);
            Assert.Equal(new[] { Checker1, Checker2, Checker3 }, showPrint.Select(e => e.USER_ID).Order());
            // Only Checker1, main checker of both rows, gets the BS057 registration to-do, found
            // by the ending of its title.
            Assert.Equal(Checker1, ToDos(api, plan).Single(e => e.SOURCE_FORMCODE == "BS057" && e.NOTICE_TITLE.EndsWith("-检查登记")).USER_ID);
        }

        [Fact]
        public async Task AReturnedPlanGivesThePlannerAToDoThatTheResubmissionFinishes()
        {
            var plan = Guid.NewGuid();
            // Submitted without a draft; the reply is not checked here.
            await Save(api, plan, 10, null, TwoRows);
            var first = api.Find<T_BS_SAFE_CHECK>(plan).APPROVE_ID.Value;
            // STATUS 0 from Approver1 returns the plan at node 1; both the approval ID and the
            // plan's DATA_ID are sent.
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckPlanAuditEndNew", new { ID = first, DATA_ID = plan, STATUS = 0 }, Approver1))["Data"]);
            // After the return the plan is marked 驳回 and the approval is at 0.
            Assert.Equal(((int)BSStatusPlanEnum.驳回, 0), (api.Find<T_BS_SAFE_CHECK>(plan).STATUSPLAN, api.Find<T_PF_APPROVE>(first).STATUS));
            // In NUM order the node statuses read 20 for node 1, which returned the plan, and 0
            // for node 2, which was never reached.
            Assert.Equal(new[] { 20, 0 }, api.Rows<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == first).OrderBy(e => e.NUM).Select(e => e.NODE_APPROVE_STATUS));
            // The approver's to-do on the approval is closed.
            Assert.Equal(1, ToDos(api, first).Single().NOTICE_STATUS);
            // Exactly one to-do now hangs on the plan: an open BS032 task for the planner (the
            // factory's user), titled with the 驳回 marker.
            var back = ToDos(api, plan).Single();
            Assert.Equal(("(驳回)安全检查计划", "BS032", api.User.ID, 0), (back.NOTICE_TITLE, back.SOURCE_FORMCODE, back.USER_ID, back.NOTICE_STATUS));

            // Passing the returned to-do's id as TaskID lets the resubmission finish that to-do.
            Assert.True((bool)(await Save(api, plan, 10, back.ID, TwoRows))["Data"]);
            // The same to-do row is reread: it is now finished and its form code has become
            // BS032_SHOWPRINT.
            back = api.Find<T_FM_NOTIFICATION_TASK>(back.ID);
            Assert.Equal((1, "BS032_SHOWPRINT"), (back.NOTICE_STATUS, back.SOURCE_FORMCODE));
            var check = api.Find<T_BS_SAFE_CHECK>(plan);
            // The plan is back at 10, and the approval now linked to it is pending at 10.
            Assert.Equal((10, 10), (check.STATUSPLAN, api.Find<T_PF_APPROVE>(check.APPROVE_ID.Value).STATUS));
        }

        [Fact]
        public async Task ASubmissionNeedsDetailsAndTwoCheckersARowAndKeepsOnlyTheCheckersSent()
        {
            var plan = Guid.NewGuid();
            // A body without a detail list is refused with the empty-details message.
            Assert.Equal("检查明细不能为空【选择检查项目分类，系统会自动带出检查明细】!", (string)(await api.Post("BSSafeCheck/FullUpdate", new { ID = plan, STATUSPLAN = 10 }))["ErrorMessage"]);
            // Row 1 has no checkers and row 2 has one. Both rows are reported in one message,
            // numbered from 1, and the plan is not stored.
            var tooFew = await Save(api, plan, 10, null, new Guid[0], new[] { Checker1 });
            Assert.Equal("行【1】检查人员不能为空,行【2】检查人员必须最少2个检查人员！", (string)tooFew["ErrorMessage"]);
            Assert.Null(api.Find<T_BS_SAFE_CHECK>(plan));

            // A draft accepts a row with a single checker; the two-checker minimum is not applied
            // to it.
            Assert.True((bool)(await Save(api, plan, 0, null, new[] { Checker1 }, new[] { Checker1, Checker3 }))["Data"]);
            // The submission replaces row 1's checkers: Checker1 leaves the row and Checker2
            // becomes its first entry.
            Assert.True((bool)(await Save(api, plan, 10, null, new[] { Checker2, Checker3 }, new[] { Checker1, Checker3 }))["Data"]);
            // With IS_DELETED rows filtered out, two checkers remain per row, four in all.
            var users = api.Rows<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == plan && !e.IS_DELETED);
            Assert.Equal(4, users.Count);
            // On row 1, ISMAINCHECK follows list position: Checker2 is true and Checker3 false.
            Assert.Equal(new[] { (Checker2, true), (Checker3, false) }, users.Where(e => e.SAFE_CHECK_DETAIL_ID == Detail(plan, 0)).OrderByDescending(e => e.ISMAINCHECK).Select(e => (e.USER_ID, e.ISMAINCHECK)));
        }

        [Fact]
        public async Task OnlyAReturnedApprovalClearsThePlansAuditedFlag()
        {
            var plan = Guid.NewGuid();
            // Starts from a plan that both approvers have agreed.
            await Approved(api, plan);
            // With STATUS 20 the call returns false and IS_AUDITED stays set.
            Assert.False((bool)(await api.Post("BSSafeCheck/CheckPlanReject", new { STATUS = 20, THIRDBILLID = plan }, Approver1))["Data"]);
            Assert.True(api.Find<T_BS_SAFE_CHECK>(plan).IS_AUDITED);
            // With STATUS 0 the call succeeds and the flag is cleared.
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckPlanReject", new { STATUS = 0, THIRDBILLID = plan }, Approver1))["Data"]);
            Assert.False(api.Find<T_BS_SAFE_CHECK>(plan).IS_AUDITED);
        }

        [Fact]
        public async Task APlanReturnedByTheSecondApproverIsVoidedThenDeletedWithItsRowsAndApproval()
        {
            var plan = Guid.NewGuid();
            await Save(api, plan, 10, null, TwoRows);
            var approve = api.Find<T_BS_SAFE_CHECK>(plan).APPROVE_ID.Value;
            // Approver1 agrees node 1 first, so the return comes from node 2.
            await api.Get("BSSafeCheck/CheckPlanAuditEnd?id=" + plan, Approver1);
            // This return sends no approval ID; the approval is found through DATA_ID, the plan
            // id.
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckPlanAuditEndNew", new { DATA_ID = plan, STATUS = 0 }, Approver2))["Data"]);
            // Node statuses read 10 for node 1, which agreed, and 20 for node 2, which returned:
            // the same 20 the returning node got in the return test above.
            Assert.Equal(new[] { 10, 20 }, api.Rows<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == approve).OrderBy(e => e.NUM).Select(e => e.NODE_APPROVE_STATUS));

            // Cancel without a Keyword fails with an ErrorMessage.
            Assert.Equal("获取信息失败，请重试！", (string)(await api.Post("BSSafeCheck/Cancel", new { }))["ErrorMessage"]);
            // Keyword carries the plan id; cancelling sets the plan's ENABLE_STATUS to 1.
            Assert.True((bool)(await api.Post("BSSafeCheck/Cancel", new { Keyword = plan.ToString() }))["Data"]);
            Assert.Equal(1, api.Find<T_BS_SAFE_CHECK>(plan).ENABLE_STATUS);
            // The planner's returned to-do is closed, flagged ISCANCEL, and its form code is
            // switched to BS032_SHOWPRINT.
            var back = ToDos(api, plan).Single();
            Assert.Equal((true, 1, "BS032_SHOWPRINT"), (back.ISCANCEL, back.NOTICE_STATUS, back.SOURCE_FORMCODE));

            // FullDelete takes the plan id in the query string and removes the plan, its detail
            // users, its approval and the approval's node rows.
            Assert.True((bool)(await api.Get("BSSafeCheck/FullDelete?id=" + plan))["Data"]);
            Assert.Null(api.Find<T_BS_SAFE_CHECK>(plan));
            Assert.Empty(api.Rows<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == plan));
            Assert.Null(api.Find<T_PF_APPROVE>(approve));
            Assert.Empty(api.Rows<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == approve));
        }

        [Fact]
        public async Task AScheduledPlanOpensWithItsDepartmentsChecklistAndAnUnknownPlanOpensEmpty()
        {
            var plan = Guid.NewGuid();
            // A second department whose checklist item must not show up on the plan.
            var other = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "他部门", ORG_ID = ApiFactory.OrgId };
            // Four checklist templates with NUM 0 to 3. Three belong to the plan's department, two
            // of them with the same content in the same area; the fourth belongs to the other
            // department.
            var mains = new[] { ("护栏完好", 0, api.Department), ("皮带防护", 1, api.Department), ("护栏完好", 0, api.Department), ("他部门项", 1, other) }
                .Select((m, i) => new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), NUM = i, CHECKCONTENT = m.Item1, RISK_AREA_ID = Areas[m.Item2], CHECK_TYPE_ID = CheckType, CHECK_TYPE_LEVEL_ID = Level,
                    CHECK_PROJECT_ID = Project, CHECK_PROJECT_CATEGORY_ID = Category, CHECK_QUESTION_ID = new Guid("55555555-5555-5555-5555-555555555555"),
                    Nav_ListMainDep = new[] { new T_BS_CHECK_CONTENT_MAIN_DEPARTMENT { ID = Guid.NewGuid(), DEPARTMENT_ID = m.Item3.ID } } }).ToArray();
            // The department row goes in before the templates that refer to it.
            api.Insert(other);
            api.Insert(mains);
            // A plan made by the scheduler, stored with no detail rows, so any rows GetInfo
            // returns are built from the templates.
            api.Insert(new T_BS_SAFE_CHECK { ID = plan, CREACTTYPE = CREACTTYPEEnum.计划任务创建, CHECKOBJECT = 0, CHECK_TYPE_ID = CheckType, CHECK_TYPE_LEVEL_ID = Level, DEPARTMENTID = api.Department.ID, ORG_ID = ApiFactory.OrgId });

            var info = (JObject)(await api.Post("BSSafeCheck/GetInfo", ById(plan)))["Data"];
            // Two rows numbered 1 and 2 come back: the repeated 护栏完好 appears once and the other
            // department's item is left out.
            Assert.Equal(new[] { (1, "护栏完好"), (2, "皮带防护") }, info["Nav_ListSafeCheckDetail"].Select(d => ((int)d["ROW_NO"], (string)d["CHECKCONTENT"])));
            // Both areas used by the kept templates are listed.
            Assert.Equal(2, info["Nav_ListCheckRiskArea"].Count());

            // An unknown id still reports success and returns an object whose ID is Guid.Empty.
            var unknown = await api.Post("BSSafeCheck/GetInfo", ById(Guid.NewGuid()));
            Assert.Equal((true, Guid.Empty), ((bool)unknown["IsSuccessful"], (Guid)unknown["Data"]["ID"]));
        }
    }
}

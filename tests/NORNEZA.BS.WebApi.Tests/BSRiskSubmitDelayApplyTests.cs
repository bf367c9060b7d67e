/*
 * Tests delay applications on hazards under rectification. DelayScene seeds a workshop, four
 * users, a report with two notice persons and three EXAMINE hazards, and builds payloads that are
 * posted as the applicant. Saving with OPERARTETYPE 0 keeps a draft. Saving with 10 moves the
 * hazards to Delay and opens an approval whose steps name the dealer, then the head. After the
 * last step, the hazards return to EXAMINE with the new deadline and the checker gets a
 * BS046_CHECK to-do that CheckDetail closes. DealBack returns an application, and DeleteFull or
 * BatchDeleteFull remove it. Each test builds its own scene so that rows never mix in the shared
 * store.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// Hazards in rectification (state 30) whose implementer applies for a delay; the responsible
    /// person and the workshop head approve it (BS046), the checker confirms.
    /// </summary>
    public class DelayScene
    {
        /// <summary>
        /// A fixed ID lets the guard in the constructor insert the role only once per shared
        /// factory. Head holds it, and the approval's second step resolves to Head.
        /// </summary>
        public static readonly Guid HeadRole = new("A4000000-0000-0000-0000-000000000001");
        /// <summary>
        /// The deadline is the last second of the fifth day: today + 5 days + 1 day − 1 second, for
        /// example 23:59:59 five days from now.
        /// </summary>
        public static readonly DateTime Deadline = DateTime.Today.AddDays(5).AddDays(1).AddSeconds(-1);

        private readonly ApiFactory api;

        /// <summary>
        /// Its DEPARTMENT_TYPE matches HeadRole's. User places every scene user in this department.
        /// </summary>
        public T_FM_DEPARTMENT Workshop { get; } = new() { ID = Guid.NewGuid(), NAME = "一车间", DEPARTMENT_TYPE = (int)FMDepartmentTypeEnum.Position, ORG_ID = ApiFactory.OrgId };
        public T_FM_USER Applicant { get; }
        public T_FM_USER Dealer { get; }
        public T_FM_USER Head { get; }
        public T_FM_USER Checker { get; }
        /// <summary>
        /// Its CODE YH001 is the prefix of the notice-person and hazard codes below.
        /// </summary>
        public T_BS_RISK_SUBMIT Submit { get; } = new() { ID = Guid.NewGuid(), CODE = "YH001", NAME = "一车间隐患上报", SUBMIT_TYPE = 10, ORG_ID = ApiFactory.OrgId };
        public T_BS_RISK_SUBMIT_NOTICE_PERSON[] Persons { get; }
        public T_BS_RISK_SUBMIT_CONTENT[] Items { get; }

        public DelayScene(ApiFactory api)
        {
            this.api = api;
            if (api.Find<T_PF_APPROVAL_ROLE>(HeadRole) == null)
                api.Insert(new T_PF_APPROVAL_ROLE { ID = HeadRole, NAME = "车间负责人", DEPARTMENT_TYPE = (int)FMDepartmentTypeEnum.Position });
            Applicant = User("落实人");
            Dealer = User("责任人");
            Head = User("车间主任");
            // Set before the users are inserted, so Head is stored with the role.
            Head.APPROVE_ROLE_ID = HeadRole;
            Checker = User("验收人");
            // Two notice persons, YH001_1 and YH001_2, both for the dealer at level 30.
            Persons = new[] { "YH001_1", "YH001_2" }.Select(code => new T_BS_RISK_SUBMIT_NOTICE_PERSON
                { ID = Guid.NewGuid(), CODE = code, NAME = "隐患整改通知：" + Submit.NAME, RISK_SUBMIT_ID = Submit.ID, USER_ID = Dealer.ID, QUESTION_LEVEL = 30, ORG_ID = ApiFactory.OrgId }).ToArray();
            var question = new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DESCREPTION = "护栏缺失", DEMAND = "补齐护栏", ORG_ID = ApiFactory.OrgId };
            // The person indexes {0,0,1} tie the first two hazards to Persons[0] and the third to
            // Persons[1]. CREATE_TIME is today plus i hours, so YH001_3 is the newest. The
            // applicant is the implementer of all three.
            Items = new[] { 0, 0, 1 }.Select((person, i) => new T_BS_RISK_SUBMIT_CONTENT
            {
                ID = Guid.NewGuid(), CODE = "YH001_" + (i + 1), NAME = "护栏缺失" + (i + 1), RISK_SUBMIT_ID = Submit.ID, RISK_SUBMIT_NOTICE_PERSON_ID = Persons[person].ID,
                CHECK_QUESTION_ID = question.ID, QUESTION_LEVEL = 30, USER_ID = Dealer.ID, DEAL_USER_ID = Dealer.ID, DEAL_DEPARTMENT_ID = Workshop.ID, ACTUAL_DEAL_USER_ID = Applicant.ID,
                CHECK_USER_ID = Checker.ID, LastDateUser = Deadline, RiskContentState = (int)RiskContentState.EXAMINE, CREATE_TIME = DateTime.Today.AddHours(i), ORG_ID = ApiFactory.OrgId,
            }).ToArray();
            // The inserts follow the references: the department before its users, the report and
            // question before the notice persons and hazards.
            api.Insert(Workshop);
            api.Insert(Applicant, Dealer, Head, Checker);
            api.Insert(Submit, question);
            api.Insert(Persons);
            api.Insert(Items);
        }

        /// <summary>
        /// The user is only built here. The constructor inserts it.
        /// </summary>
        private T_FM_USER User(string name) => new() { ID = Guid.NewGuid(), NAME = name, DEPARTMENT_ID = Workshop.ID, ORG_ID = ApiFactory.OrgId };

        /// <summary>An application (operate type 0 draft, 10 submit) for the given items, each delayed to the given day with the given reason.</summary>
        public object Apply(Guid id, int operateType, DateTime? day, string reason, params T_BS_RISK_SUBMIT_CONTENT[] items) => new
        {
            ID = id, CODE = "YQ" + id.ToString()[..4], NAME = "隐患整改通知：" + Submit.NAME, OPERARTETYPE = operateType, QUESTION_LEVEL = 30, RISK_SUBMIT_ID = Submit.ID, ORG_ID = ApiFactory.OrgId,
            Nav_ListApplyDetail = items.Select(e => new
            {
                ID = Detail(id, e), RISK_SUBMIT_CONTENT_ID = e.ID, RISK_SUBMIT_NOTICE_PERSON_ID = e.RISK_SUBMIT_NOTICE_PERSON_ID, CHECK_QUESTION_ID = e.CHECK_QUESTION_ID,
                QUESTION_LEVEL = 30, REASON = reason, LastDate = Deadline, LastDateApply = day, IS_DELETED = false,
            }).ToList(),
        };

        /// <summary>A detail ID fixed by the application and the item, so a second save updates the same row.</summary>
        public static Guid Detail(Guid apply, T_BS_RISK_SUBMIT_CONTENT item) => new(apply.ToString()[..24] + item.ID.ToString()[24..]);

        /// <summary>
        /// Every scene save is made as the applicant.
        /// </summary>
        public async Task<JObject> Save(object apply) => await api.Post("BSRiskSubmitDelayApply/FullUpdate", apply, Applicant.ID);

        /// <summary>
        /// Re-reads the hazard from the store, so assertions see the server's changes and not the
        /// seeded object.
        /// </summary>
        public T_BS_RISK_SUBMIT_CONTENT Stored(T_BS_RISK_SUBMIT_CONTENT item) => api.Find<T_BS_RISK_SUBMIT_CONTENT>(item.ID);
    }

    /// <summary>
    /// J23: a delay is applied for on hazards in rectification, saved as a draft, submitted and approved
    /// through its callbacks, or returned; drafts and unapproved applications are deleted.
    /// </summary>
    public class BSRiskSubmitDelayApplyTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSRiskSubmitDelayApplyTests(ApiFactory api)
        {
            this.api = api;
        }

        private static string Message(JObject result) => (string)result["ErrorMessage"];

        private T_BS_RISK_SUBMIT_DELAY_APPLY Application(Guid id) => api.Find<T_BS_RISK_SUBMIT_DELAY_APPLY>(id);

        [Fact]
        public async Task ADelayDraftedSubmittedAndApprovedGivesTheHazardsTheNewDeadlineAndTheCheckerConfirmsIt()
        {
            // A fresh scene, so the three hazards start in EXAMINE with no application.
            var scene = new DelayScene(api);
            var id = Guid.NewGuid();
            var day = DateTime.Today.AddDays(10);
            // The draft covers the first two hazards. The stored NAME is rewritten to 延期申请：…
            // although 隐患整改通知：… was posted, and the hazards stay in EXAMINE.
            Assert.True((bool)(await scene.Save(scene.Apply(id, 0, day, "材料未到", scene.Items[0], scene.Items[1])))["Data"]);
            Assert.Equal((0, "延期申请：一车间隐患上报"), (Application(id).OPERARTETYPE, Application(id).NAME));
            Assert.Equal((int)RiskContentState.EXAMINE, scene.Stored(scene.Items[0]).RiskContentState);

            // Resubmitting the same ID as 10 reuses the same detail IDs, so the draft's rows are
            // updated. The hazards move to Delay and an approval is opened.
            Assert.True((bool)(await scene.Save(scene.Apply(id, 10, day, "材料未到", scene.Items[0], scene.Items[1])))["Data"]);
            Assert.Equal((int)RiskContentState.Delay, scene.Stored(scene.Items[0]).RiskContentState);
            var approve = api.Find<T_PF_APPROVE>(Application(id).APPROVE_ID.Value);
            // Ordered by NUM, the steps name the dealer first and the workshop head second.
            var approvers = api.Rows<T_PF_APPROVE_DETAIL>(e => e.APPROVE_ID == approve.ID).OrderBy(e => e.NUM).Select(e => e.APPROVE_USER_ID.Value);
            Assert.Equal(new[] { scene.Dealer.ID, scene.Head.ID }, approvers);

            // The head is refused while the dealer's step is still open.
            Assert.Equal("当前用户不是该节点的审批人", Message(await api.Get("BSRiskSubmitDelayApply/DealEnd?id=" + id, scene.Head.ID)));
            Assert.True((bool)(await api.Get("BSRiskSubmitDelayApply/DealEnd?id=" + id, scene.Dealer.ID))["Data"]);
            // The last step goes through the POST callback with the approval's ID, its DATA_ID and
            // STATUS 10.
            Assert.True((bool)(await api.Post("BSRiskSubmitDelayApply/DealEndNew", new { approve.ID, approve.DATA_ID, STATUS = 10 }, scene.Head.ID))["Data"]);

            Assert.Equal((int)WOPerateTypeEnum.Delay, Application(id).OPERARTETYPE);
            // Only the two applied hazards are checked. Their LastDateUser becomes the last second
            // of the requested day: day + 1 day − 1 second.
            Assert.All(scene.Items.Take(2).Select(scene.Stored), e => Assert.Equal(((int?)RiskContentState.EXAMINE, day.AddDays(1).AddSeconds(-1)), (e.RiskContentState, e.LastDateUser)));
            var details = api.Rows<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => e.RISK_SUBMIT_DELAY_APPLY_ID == id);
            // Each detail takes its hazard's checker as CHCEKUSERID.
            Assert.All(details, e => Assert.Equal(scene.Checker.ID, e.CHCEKUSERID));
            // Exactly one BS046_CHECK to-do exists for this application.
            var task = api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == id && e.SOURCE_FORMCODE == "BS046_CHECK").Single();
            Assert.Equal(scene.Checker.ID, task.USER_ID);

            var view = await api.Post("BSRiskSubmitDelayApply/GetAll", SafeCheckScene.Filter(id, "Nav_ListApplyDetail.Nav_SubmitContent"), scene.Checker.ID);
            Assert.Equal(2, view["Data"]["Nav_ListApplyDetail"].Count());
            // Keyword carries the application ID, Parameter1 the to-do, and Parameter2 the detail
            // IDs joined with commas.
            var check = new { Keyword = id.ToString(), Parameter1 = task.ID.ToString(), Parameter2 = string.Join(",", details.Select(e => e.ID)), OrgId = ApiFactory.OrgId };
            Assert.True((bool)(await api.Post("BSRiskSubmitDelayApply/CheckDetail", check, scene.Checker.ID))["Data"]);
            Assert.All(api.Rows<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => e.RISK_SUBMIT_DELAY_APPLY_ID == id), e => Assert.NotNull(e.CHCEKTIME));
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(task.ID).NOTICE_STATUS);

            // The delay confirmations belong to the report, so the item's timeline shows them.
            var timeline = await api.Post("BSOperateLog/OrderEntities", new { Keyword = scene.Items[0].ID.ToString() });
            // The timeline groups are flattened before the search for a BSRISKSUMBITDELAY2 entry
            // with a non-empty ID.
            Assert.Contains(timeline["Data"].SelectMany(g => g), e => (int)e["OPERATEPOINT"] == (int)OPERATEPOINT_Enums.BSRISKSUMBITDELAY2 && (Guid)e["ID"] != Guid.Empty);
        }

        [Fact]
        public async Task AReturnedDelayIsKeptAsReturnedAndItsResubmissionClosesTheReturnToDo()
        {
            var scene = new DelayScene(api);
            var id = Guid.NewGuid();
            // Only the third hazard, which belongs to the second notice person.
            await scene.Save(scene.Apply(id, 10, DateTime.Today.AddDays(8), "设备未到", scene.Items[2]));
            var approve = api.Find<T_PF_APPROVE>(Application(id).APPROVE_ID.Value);

            // The dealer returns the application with STATUS 0 at the first step.
            Assert.True((bool)(await api.Post("BSRiskSubmitDelayApply/DealBack", new { approve.ID, approve.DATA_ID, ORG_ID = ApiFactory.OrgId, STATUS = 0 }, scene.Dealer.ID))["Data"]);
            Assert.Equal((int)WOPerateTypeEnum.Back, Application(id).OPERARTETYPE);
            Assert.Equal(0, api.Find<T_PF_APPROVE>(approve.ID).STATUS);
            // The only open to-do for the application is the return notice, and it goes to the
            // applicant.
            var back = api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == id && e.NOTICE_STATUS == 0).Single();
            Assert.Equal(("延期整改申请驳回", scene.Applicant.ID), (back.NOTICE_TITLE, back.USER_ID));
            // A returned application counts as already approved and cannot be deleted.
            Assert.Equal("该延期申请已经审批过，操作失败！", Message(await api.Get("BSRiskSubmitDelayApply/DeleteFull?id=" + id, scene.Applicant.ID)));

            var again = JObject.FromObject(scene.Apply(id, 10, DateTime.Today.AddDays(9), "设备未到，已催货", scene.Items[2]));
            // Passing the return to-do as TaskID lets the resubmission close it.
            again["TaskID"] = back.ID;
            Assert.True((bool)(await scene.Save(again))["Data"]);
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(back.ID).NOTICE_STATUS);
            // APPROVE_ID now points at a new approval, which starts at STATUS 10.
            var second = api.Find<T_PF_APPROVE>(Application(id).APPROVE_ID.Value);
            Assert.Equal(10, second.STATUS);

            // A return through the approval's own callback reaches DealBack too.
            Assert.True((bool)(await api.Post("BSRiskSubmitDelayApply/DealEndNew", new { second.ID, second.DATA_ID, STATUS = 0 }, scene.Dealer.ID))["Data"]);
            Assert.Equal(((int)WOPerateTypeEnum.Back, 0), (Application(id).OPERARTETYPE, api.Find<T_PF_APPROVE>(second.ID).STATUS));
        }

        [Fact]
        public async Task ASubmissionNeedsAReasonAndADateAfterTheDeadlineWhileADraftIsSavedWholeOrNotAtAll()
        {
            var scene = new DelayScene(api);
            var id = Guid.NewGuid();
            // A missing reason fails on row 1 before anything is stored.
            Assert.Equal("行【1】延期理由不能为空!", Message(await scene.Save(scene.Apply(id, 10, DateTime.Today.AddDays(8), null, scene.Items[0]))));
            // A date of yesterday is earlier than the hazard's deadline, so it is rejected.
            Assert.Equal("行【1】申请延期整改期限不能小于整改期限!", Message(await scene.Save(scene.Apply(id, 10, DateTime.Today.AddDays(-1), "材料未到", scene.Items[0]))));
            // Neither failed submission left an application.
            Assert.Null(Application(id));

            // A draft may leave the date open.
            Assert.True((bool)(await scene.Save(scene.Apply(id, 0, null, "材料未到", scene.Items[0], scene.Items[1])))["Data"]);
            // Both draft details are stored with no requested date.
            Assert.Equal(2, api.Rows<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => e.RISK_SUBMIT_DELAY_APPLY_ID == id && e.LastDateApply == null).Count);

            // A row the user removed from a saved draft is kept as deleted.
            var edited = JObject.FromObject(scene.Apply(id, 0, DateTime.Today.AddDays(8), "材料未到", scene.Items[0], scene.Items[1]));
            // The flag is set on the second detail with its application ID. The row stays in the
            // store and is only marked deleted.
            edited["Nav_ListApplyDetail"][1]["IS_DELETED"] = true;
            edited["Nav_ListApplyDetail"][1]["RISK_SUBMIT_DELAY_APPLY_ID"] = id;
            Assert.True((bool)(await scene.Save(edited))["Data"]);
            Assert.True(api.Find<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(DelayScene.Detail(id, scene.Items[1])).IS_DELETED);

            // Another user's draft takes neither this application nor the applicant's hazards.
            var own = new T_BS_RISK_SUBMIT_CONTENT { ID = Guid.NewGuid(), RISK_SUBMIT_ID = scene.Submit.ID, RISK_SUBMIT_NOTICE_PERSON_ID = scene.Persons[0].ID, CHECK_QUESTION_ID = scene.Items[0].CHECK_QUESTION_ID,
                QUESTION_LEVEL = 30, ACTUAL_DEAL_USER_ID = scene.Dealer.ID, LastDateUser = DelayScene.Deadline, RiskContentState = (int)RiskContentState.EXAMINE, ORG_ID = ApiFactory.OrgId };
            api.Insert(own);
            // One payload edits the applicant's application with the dealer's hazard. The other is
            // a new application for the applicant's hazard. Both are refused.
            foreach (var other in new[] { scene.Apply(id, 0, null, "改理由", own), scene.Apply(Guid.NewGuid(), 0, null, "改理由", scene.Items[0]) })
                Assert.Equal("操作失败，不允许操作他人的延期申请!", Message(await api.Post("BSRiskSubmitDelayApply/FullUpdate", other, scene.Dealer.ID)));
            // The application still belongs to the applicant and keeps its original reason.
            Assert.Equal((scene.Applicant.ID, "材料未到"), (Application(id).USER_ID, api.Find<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(DelayScene.Detail(id, scene.Items[0])).REASON));

            // A draft whose rows cannot be saved leaves no application behind.
            var broken = Guid.NewGuid();
            // This hazard is never stored and points at an unknown notice person and question, so
            // its row cannot be saved.
            var row = new T_BS_RISK_SUBMIT_CONTENT { ID = Guid.NewGuid(), RISK_SUBMIT_NOTICE_PERSON_ID = Guid.NewGuid(), CHECK_QUESTION_ID = Guid.NewGuid() };
            Assert.False((bool)(await scene.Save(scene.Apply(broken, 0, null, "材料未到", row)))["IsSuccessful"]);
            // The draft is kept whole or not at all, so the failed row leaves no application
            // header.
            Assert.Null(Application(broken));
        }

        [Fact]
        public async Task DraftsAndUnapprovedApplicationsAreDeletedByTheirAuthorAndTheirHazardsGoBackToRectification()
        {
            var scene = new DelayScene(api);
            // The same two hazards each end up in a draft and in a submitted application.
            var (draft1, draft2, submitted1, submitted2) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            var day = DateTime.Today.AddDays(8);
            await scene.Save(scene.Apply(draft1, 0, day, "材料未到", scene.Items[0]));
            await scene.Save(scene.Apply(draft2, 0, day, "材料未到", scene.Items[1]));
            await scene.Save(scene.Apply(submitted1, 10, day, "材料未到", scene.Items[0]));
            await scene.Save(scene.Apply(submitted2, 10, day, "材料未到", scene.Items[1]));
            // APPROVE_ID is read before deletion, so the removal of the approvals and their to-dos
            // can be checked afterwards.
            var approvals = new[] { submitted1, submitted2 }.Select(e => Application(e).APPROVE_ID.Value).ToList();

            // Only the author may delete an application.
            Assert.Equal("只能删除自己的延期申请！", Message(await api.Get("BSRiskSubmitDelayApply/DeleteFull?id=" + draft1, scene.Dealer.ID)));
            Assert.True((bool)(await api.Get("BSRiskSubmitDelayApply/DeleteFull?id=" + draft1, scene.Applicant.ID))["Data"]);
            // A submitted but not yet approved application can be deleted, unlike a returned one.
            Assert.True((bool)(await api.Get("BSRiskSubmitDelayApply/DeleteFull?id=" + submitted1, scene.Applicant.ID))["Data"]);
            // IDs are passed comma-separated in one query parameter.
            Assert.True((bool)(await api.Get($"BSRiskSubmitDelayApply/BatchDeleteFull?ids={draft2},{submitted2}", scene.Applicant.ID))["Data"]);

            Assert.All(new[] { draft1, draft2, submitted1, submitted2 }, e => Assert.Null(Application(e)));
            // The details are found through their hazards' report, so rows from all four
            // applications are covered.
            Assert.Empty(api.Rows<T_BS_RISK_SUBMIT_DELAY_APPLY_DETAIL>(e => e.Nav_SubmitContent.RISK_SUBMIT_ID == scene.Submit.ID));
            Assert.Empty(api.Rows<T_PF_APPROVE>(e => approvals.Contains(e.ID)));
            Assert.Empty(api.Rows<T_FM_NOTIFICATION_TASK>(e => approvals.Contains(e.SOURCE_DATA_ID.Value)));
            // All three hazards are back in EXAMINE, including the two that submission had moved
            // to Delay.
            Assert.All(scene.Items.Select(scene.Stored), e => Assert.Equal((int)RiskContentState.EXAMINE, e.RiskContentState));
        }

        [Fact]
        public async Task TheImplementersListsAreSortedBeforeTheyArePagedAndCountTheirRows()
        {
            var scene = new DelayScene(api);
            // Posts a page of 2 as the given user and returns the CODE column in order.
            async Task<List<string>> Codes(string route, int page, Guid user) =>
                (await api.Post("BSRiskSubmitDelayApply/" + route, new { PageIndex = page, Limit = 2 }, user))["Data"].Select(e => (string)e["CODE"]).ToList();

            // The three hazards are newest first by CREATE_TIME: page 1 has YH001_3 (today + 2 h)
            // and YH001_2 (today + 1 h), and page 2 has YH001_1.
            Assert.Equal(new[] { "YH001_3", "YH001_2" }, await Codes("OrderPagedSubContent", 1, scene.Applicant.ID));
            Assert.Equal(new[] { "YH001_1" }, await Codes("OrderPagedSubContent", 2, scene.Applicant.ID));
            // The dealer implements none of the scene's hazards, so his list is empty.
            Assert.Empty(await Codes("OrderPagedSubContent", 1, scene.Dealer.ID));
            var persons = await api.Post("BSRiskSubmitDelayApply/OrderPagedNoticePerson", new { PageIndex = 1, Limit = 1 }, scene.Applicant.ID);
            // With Limit 1 the first notice person is YH001_2, and level 30 is shown as S级.
            Assert.Equal(("YH001_2", "S级"), ((string)persons["Data"][0]["CODE"], (string)persons["Data"][0]["QUESTION_LEVEL_SHOW"]));

            var candidates = await api.Post("BSRiskSubmitDelayApply/GetNoticePersonCanDelayContent", new { Keyword = scene.Persons[0].ID.ToString() }, scene.Applicant.ID);
            // TotalCount matches the rows returned: the two hazards of the first notice person.
            Assert.Equal((2, 2), ((int)candidates["TotalCount"], candidates["Data"].Count()));

            var id = Guid.NewGuid();
            // A draft already claims its hazard.
            await scene.Save(scene.Apply(id, 0, null, "材料未到", scene.Items[0]));
            candidates = await api.Post("BSRiskSubmitDelayApply/GetNoticePersonCanDelayContent", new { Keyword = scene.Persons[0].ID.ToString() }, scene.Applicant.ID);
            // Only the second hazard of that person is still offered.
            Assert.Equal(scene.Items[1].ID, (Guid)candidates["Data"].Single()["RISK_SUBMIT_CONTENT_ID"]);
            // The applicant's own list includes the draft.
            var mine = await api.Post("BSRiskSubmitDelayApply/OrderPaged", new { PageIndex = 1, Limit = 10, OrgId = ApiFactory.OrgId }, scene.Applicant.ID);
            Assert.Contains(mine["Data"], e => (Guid)e["ID"] == id);
        }
    }
}

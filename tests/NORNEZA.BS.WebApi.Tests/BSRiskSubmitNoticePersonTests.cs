/*
 * Drives the responsible-person stage of an approved hazard report through the web API and checks
 * what that stage stores. Each test builds a RiskReportScene and looks up the report's notice
 * persons and their content rows. It then posts as chosen users: Notice reads a person's notice
 * and fills in the deal user, checkers and deadline, Send submits it, and Confirm calls the
 * confirmation routes. Results are checked on rows read back from the store and on the to-dos each
 * step opens or closes, so the order of the posts within a test matters.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J19: the responsible people of an approved report are notified; each sets deadlines, the person in charge and the
    /// checker, who both confirm (or reject with a reason).
    /// </summary>
    public class BSRiskSubmitNoticePersonTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// Sent as the task id when a confirmation is made without a to-do.
        /// </summary>
        private static readonly Guid NoTask = Guid.Empty;

        private readonly ApiFactory api;

        public BSRiskSubmitNoticePersonTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// Notice persons of a report ordered by QUESTION_LEVEL, so index 0 is the person with the
        /// lowest level value; the tests pick people by that index.
        /// </summary>
        private List<T_BS_RISK_SUBMIT_NOTICE_PERSON> People(Guid report) => api.Rows<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.RISK_SUBMIT_ID == report).OrderBy(e => e.QUESTION_LEVEL).ToList();

        /// <summary>
        /// Content rows of one person ordered by ADDRESS, the same order Notice uses when it hands
        /// out checkers, so row i here is row i there.
        /// </summary>
        private List<T_BS_RISK_SUBMIT_CONTENT> Rows(Guid person) => api.Rows<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_NOTICE_PERSON_ID == person).OrderBy(e => e.ADDRESS).ToList();

        /// <summary>The person's notice as GetNoticePerson shows it, with the person in charge, checkers (one per row, the last repeated) and deadline filled in.</summary>
        private async Task<JObject> Notice(RiskReportScene scene, T_BS_RISK_SUBMIT_NOTICE_PERSON person, int operate, Guid deal, params Guid[] checkers)
        {
            // Reads the notice as the person's own user, with its content rows included.
            var notice = (JObject)(await api.Post("BSRiskSubmit/GetNoticePerson", RiskReportScene.Filter(person.ID, "Nav_ListRiskSubmitContent"), person.USER_ID))["Data"];
            var rows = notice["Nav_ListRiskSubmitContent"].OrderBy(e => (string)e["ADDRESS"]).ToList();
            for (var i = 0; i < rows.Count; i++)
            {
                rows[i]["DEAL_USER_ID"] = deal;
                // Row i gets checkers[i], and once the list runs out the last checker repeats. For
                // example, one checker covers both rows, while two checkers split rows 0 and 1. At
                // least one checker must be passed, or the index becomes -1.
                rows[i]["CHECK_USER_ID"] = checkers[Math.Min(i, checkers.Length - 1)];
                // Two days out is inside the allowed deadline; the first test shows that thirty
                // days is refused.
                rows[i]["LastDateUser"] = DateTime.Today.AddDays(2);
            }
            // operate is passed through as given: the tests use 0 to store the choices, 10 to send
            // and 20 for the rectification update.
            notice["OPERATETYPE"] = operate;
            // The person must have exactly one BS042 to-do in the scene, or Single throws.
            notice["TaskID"] = scene.ToDos(person.ID).Single(e => e.SOURCE_FORMCODE == "BS042").ID;
            return notice;
        }

        /// <summary>
        /// Sends the filled notice with operate 10 as the person's user and asserts that the call
        /// answers true.
        /// </summary>
        private async Task Send(RiskReportScene scene, T_BS_RISK_SUBMIT_NOTICE_PERSON person, Guid deal, params Guid[] checkers) =>
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdateNoticePerson", await Notice(scene, person, 10, deal, checkers), person.USER_ID))["Data"]);

        private Task<JObject> Confirm(string route, Guid person, Guid user, Guid task, string decision, string reason = null) =>
            api.Post("BSRiskSubmit/" + route, new { Keyword = person, Parameter1 = task, Parameter2 = decision, Parameter4 = decision == "10" ? "1" : decision, Parameter3 = reason, OrgId = ApiFactory.OrgId }, user);

        /// <summary>
        /// The single open (NOTICE_STATUS 0) to-do of that user on that source; it throws if there
        /// is none or more than one.
        /// </summary>
        private T_FM_NOTIFICATION_TASK Open(RiskReportScene scene, Guid source, Guid user) => scene.ToDos(source).Single(e => e.USER_ID == user && e.NOTICE_STATUS == 0);

        /// <summary>The checker's to-do that the person in charge's confirmation sends.</summary>
        private T_FM_NOTIFICATION_TASK Confirmation(RiskReportScene scene, Guid person) => scene.ToDos(person).Single(e => e.NOTICE_TITLE.StartsWith("验收人确认："));

        [Fact]
        public async Task TheResponsiblePersonSetsDeadlinesAndPeopleWhoBothConfirm()
        {
            var scene = new RiskReportScene(api);
            var report = await scene.Approved();
            var person = People(report)[0];
            var notice = scene.Contents(report)[0].RISK_SUBMIT_NOTICE_ID.Value;

            var read = (await api.Post("BSRiskSubmitNotice/GetNotice", RiskReportScene.Filter(notice), scene.Heads[0].ID))["Data"];
            // Before anything is sent, this notice holds one content row at state 15.
            Assert.Equal(("重大隐患", 15), ((string)read["Nav_ListRiskSubmitContent"].Single()["QUESTION_LEVEL_SHOW"], (int)read["RiskContentState"]));
            var detail = (await api.Post("BSRiskSubmitNoticePerson/GetDetailCheck", RiskReportScene.Filter(person.ID), scene.Heads[0].ID))["Data"];
            Assert.Equal(("重大隐患", Rows(person.ID).Single().ID), ((string)detail["QUESTION_LEVEL_SHOW"], (Guid)detail["Nav_ListRiskSubmitContent"].Single()["ID"]));
            Assert.Equal(Rows(person.ID).Single().ID, (Guid)(await api.Post("BSRiskSubmit/GetNoticePerson", RiskReportScene.Filter(person.ID), person.USER_ID))["Data"]["Nav_ListRiskSubmitContent"].Single()["ID"]);
            Assert.Equal("隐患整改通知：" + api.Find<T_BS_RISK_SUBMIT_NOTICE>(notice).NAME, (string)(await api.Post("BSRiskSubmitNoticePerson/GetNoticePeson", RiskReportScene.Filter(person.ID), scene.Heads[0].ID))["Data"]["NAME"]);
            var page = await api.Post("BSRiskSubmitNoticePerson/OrderPaged", new { PageIndex = 1, Limit = 10, OrgId = ApiFactory.OrgId, FilterGroup = new { Rules = new[] { new { Field = "RISK_SUBMIT_ID", Operate = 1, Value = report } } } }, scene.Heads[0].ID);
            // Both notice persons of the report are listed and both still show "暂存".
            Assert.Equal(new[] { "暂存", "暂存" }, page["Data"].Select(e => (string)e["OPERATETYPE_SHOW"]));

            // Operate 0 stores the deal user and checker on the row but leaves its state at 15, as
            // the next assertion shows.
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdateNoticePerson", await Notice(scene, person, 0, scene.Heads[0].ID, scene.Officer.ID), scene.Heads[0].ID))["Data"]);
            Assert.Equal((scene.Heads[0].ID, scene.Officer.ID, 15), Rows(person.ID).Select(e => (e.DEAL_USER_ID.Value, e.CHECK_USER_ID.Value, e.RiskContentState.Value)).Single());
            // A 30-day deadline must be refused with an error beginning "整改期限【", while the 2 days
            // that Notice sets pass.
            var late = await Notice(scene, person, 10, scene.Heads[0].ID, scene.Officer.ID);
            late["Nav_ListRiskSubmitContent"][0]["LastDateUser"] = DateTime.Today.AddDays(30);
            Assert.StartsWith("整改期限【", (string)(await api.Post("BSRiskSubmit/FullUpdateNoticePerson", late, scene.Heads[0].ID))["ErrorMessage"]);
            // Taken before Send because sending adds to-dos on the same person, after which Single
            // would fail.
            var own = scene.ToDos(person.ID).Single();
            await Send(scene, person, scene.Heads[0].ID, scene.Officer.ID);
            // Sending closes the person's own to-do and records the sender as its modifier.
            Assert.Equal((1, scene.Heads[0].ID), (api.Find<T_FM_NOTIFICATION_TASK>(own.ID).NOTICE_STATUS, api.Find<T_FM_NOTIFICATION_TASK>(own.ID).MODIFIER_ID.Value));
            // The checker receives a BS042_SHOWPRINT to-do on the person.
            Assert.Equal("BS042_SHOWPRINT", Open(scene, person.ID, scene.Officer.ID).SOURCE_FORMCODE);

            // The checker may not make the responsible person's confirmation.
            Assert.Equal("只有整改责任人才能确认！", (string)(await Confirm("UserCheckAndSend", person.ID, scene.Officer.ID, NoTask, "1"))["ErrorMessage"]);
            Assert.True((bool)(await Confirm("UserCheckAndSend", person.ID, scene.Heads[0].ID, NoTask, "1"))["Data"]);
            // The responsible person's confirmation moves the row from 15 to 17 and sets
            // ISDEALUSERCHECK; the checker's to-do comes next.
            Assert.Equal((17, true), Rows(person.ID).Select(e => (e.RiskContentState.Value, e.ISDEALUSERCHECK)).Single());
            var confirm = Confirmation(scene, person.ID);
            // Decision "10" goes out with Parameter4 "1", and the checker closes the to-do that
            // the previous confirmation created.
            Assert.True((bool)(await Confirm("CheckerCheck", person.ID, scene.Officer.ID, confirm.ID, "10"))["Data"]);

            var row = Rows(person.ID).Single();
            // With both confirmations the row reaches 22, gets one deal row at 整改未落实, and the head
            // receives a BS049 to-do on the content row itself.
            Assert.Equal((22, true, true), (row.RiskContentState.Value, row.ISDEALUSERCHECK, row.ISCHECKERCHECK));
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(confirm.ID).NOTICE_STATUS);
            Assert.Equal((int)DealSituation.整改未落实, api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL>(e => e.RISK_SUBMIT_CONTENT_ID == row.ID).Single().DEALSITUATION);
            Assert.Equal("BS049", Open(scene, row.ID, scene.Heads[0].ID).SOURCE_FORMCODE);
        }

        [Fact]
        public async Task APersonInChargeAndACheckerWhoRejectKeepTheirReasons()
        {
            var scene = new RiskReportScene(api);
            // Index 1 is the second person by QUESTION_LEVEL; the second head acts as person in
            // charge and the worker as checker.
            var person = People(await scene.Approved())[1];
            await Send(scene, person, scene.Heads[1].ID, scene.Worker.ID);

            // A rejection ("0") without a reason is refused.
            Assert.Equal("请填写驳回意见！", (string)(await Confirm("UserCheckAndSend", person.ID, scene.Heads[1].ID, NoTask, "0"))["ErrorMessage"]);
            Assert.True((bool)(await Confirm("UserCheckAndSend", person.ID, scene.Heads[1].ID, NoTask, "0", "期限太短，需停产检修"))["Data"]);
            var row = Rows(person.ID).Single();
            // The reason is kept on DEAL_USER_REFUSED_REASON and the row stays at 15.
            Assert.Equal(("期限太短，需停产检修", 15), (row.DEAL_USER_REFUSED_REASON, row.RiskContentState.Value));
            // The rejection reopens a BS042 to-do for the head, now on the content row rather than
            // on the person.
            Assert.Equal("BS042", Open(scene, row.ID, scene.Heads[1].ID).SOURCE_FORMCODE);

            // The same person can still confirm after rejecting once.
            Assert.True((bool)(await Confirm("UserCheckAndSend", person.ID, scene.Heads[1].ID, NoTask, "1"))["Data"]);
            var confirm = Confirmation(scene, person.ID);
            Assert.True((bool)(await Confirm("CheckerCheck", person.ID, scene.Worker.ID, confirm.ID, "0", "整改人不对，应由仓库班组整改"))["Data"]);
            row = Rows(person.ID).Single();
            // The checker's reason goes to CHECK_USER_REFUSED_REASON, the row stays at 15 and
            // ISCHECKERCHECK stays false.
            Assert.Equal(("整改人不对，应由仓库班组整改", 15, false), (row.CHECK_USER_REFUSED_REASON, row.RiskContentState.Value, row.ISCHECKERCHECK));
            // The checker's rejection sends the BS042 to-do to the reporter, not to the head.
            Assert.Equal("BS042", Open(scene, row.ID, scene.Reporter.ID).SOURCE_FORMCODE);
        }

        [Fact]
        public async Task ARectificationWithTwoCheckersGivesEachCheckerOneToDoAndOneLog()
        {
            // With these scene arguments the report has one notice person holding two content
            // rows, which indexes 0 and 1 below rely on.
            var scene = new RiskReportScene(api, (20, 0), (20, 0));
            var report = await scene.Save(10);
            var approve = scene.Approvals(report).Single();
            // The approver agrees (STATUS 10) directly through NoticeBack.
            Assert.True((bool)(await api.Post("BSRiskSubmit/NoticeBack", new { approve.ID, approve.DATA_ID, STATUS = 10 }, RiskReportScene.Approver))["Data"]);
            var person = People(report).Single();
            // With two checkers, row 0 gets the officer and row 1 gets the worker.
            await Send(scene, person, scene.Heads[0].ID, scene.Officer.ID, scene.Worker.ID);

            var rectify = await Notice(scene, person, 20, scene.Heads[0].ID, scene.Officer.ID, scene.Worker.ID);
            // The rectification update is posted without a to-do id.
            rectify["TaskID"] = NoTask;
            rectify["Nav_ListRiskSubmitContent"][1]["ACTUAL_DEAL_USER_ID"] = scene.Reporter.ID;
            // Row 0's implementer is set to its own checker. The error names the row as 【1】, so
            // row numbers in messages start at 1.
            rectify["Nav_ListRiskSubmitContent"][0]["ACTUAL_DEAL_USER_ID"] = rectify["Nav_ListRiskSubmitContent"][0]["CHECK_USER_ID"];
            Assert.Equal("行【1】的整改落实人与验收人不能相同！", (string)(await api.Post("BSRiskSubmitNoticePerson/FullUpdate", rectify, person.USER_ID))["ErrorMessage"]);
            // With the reporter as implementer on both rows, the update goes through.
            rectify["Nav_ListRiskSubmitContent"][0]["ACTUAL_DEAL_USER_ID"] = scene.Reporter.ID;
            Assert.True((bool)(await api.Post("BSRiskSubmitNoticePerson/FullUpdate", rectify, person.USER_ID))["Data"]);

            // Operate 20 confirms every row at once: all rows reach 17 with ISDEALUSERCHECK set
            // and keep the named implementer.
            Assert.All(Rows(person.ID), e => Assert.Equal((17, true, scene.Reporter.ID), (e.RiskContentState.Value, e.ISDEALUSERCHECK, e.ACTUAL_DEAL_USER_ID.Value)));
            var toDos = scene.ToDos(person.ID).Where(e => e.NOTICE_TITLE.StartsWith("验收人确认：")).Select(e => e.USER_ID).OrderBy(e => e);
            // Each checker gets exactly one confirmation to-do, although both rows belong to one
            // person.
            Assert.Equal(new[] { scene.Officer.ID, scene.Worker.ID }.OrderBy(e => e), toDos);
            var logs = api.Rows<T_BS_OPERATE_LOG>(e => e.DATA_ID == report && e.OPERATEPOINT == OPERATEPOINT_Enums.PendingCheck);
            // Each PendingCheck log pairs a content row (DATA_ID_SUB) with that row's checker, one
            // log per row.
            Assert.Equal(Rows(person.ID).Select(e => e.ID + ":" + e.CHECK_USER_ID).OrderBy(e => e), logs.Select(e => e.DATA_ID_SUB + ":" + e.USER_ID).OrderBy(e => e));
        }

        [Fact]
        public async Task WhenTheCheckerConfirmsFirstThePersonInChargeConfirmsThroughTheOldForm()
        {
            // Again one person with two rows, this time with different scene arguments.
            var scene = new RiskReportScene(api, (20, 1), (20, 1));
            var person = People(await scene.Approved()).Single();
            await Send(scene, person, scene.Heads[1].ID, scene.Officer.ID, scene.Worker.ID);
            // The officer confirms first, from his own open to-do.
            Assert.True((bool)(await Confirm("CheckerCheck", person.ID, scene.Officer.ID, Open(scene, person.ID, scene.Officer.ID).ID, "10"))["Data"]);
            // Only row 0, the officer's row, records the checker's confirmation; both rows stay at
            // 15 because the person in charge has not confirmed yet.
            Assert.Equal(new[] { (15, false, true), (15, false, false) }, Rows(person.ID).Select(e => (e.RiskContentState.Value, e.ISDEALUSERCHECK, e.ISCHECKERCHECK)));

            Assert.Equal("请填写驳回意见！", (string)(await Confirm("UserCheckAndSendOld", person.ID, scene.Heads[1].ID, NoTask, "0"))["ErrorMessage"]);
            // Like UserCheckAndSend, the old route needs a reason for "0".
            Assert.True((bool)(await Confirm("UserCheckAndSendOld", person.ID, scene.Heads[1].ID, NoTask, "1"))["Data"]);
            // Only the row its checker has confirmed as well starts its rectification.
            var rows = Rows(person.ID);
            Assert.Equal(new[] { (22, 1), (15, 0) }, rows.Select(row => (row.RiskContentState.Value, api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL>(e => e.RISK_SUBMIT_CONTENT_ID == row.ID).Count)));
            // The person in charge is stored as implementer of the row that moved on.
            Assert.Equal(scene.Heads[1].ID, rows[0].ACTUAL_DEAL_USER_ID.Value);
            // That row's BS049 to-do goes to the person in charge.
            Assert.Equal("BS049", Open(scene, rows[0].ID, scene.Heads[1].ID).SOURCE_FORMCODE);
        }
    }
}

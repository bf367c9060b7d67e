/*
 * Integration tests for the BSRiskSubmit hazard-report endpoints. Each test writes rows straight
 * into the database through the shared ApiFactory fixture, calls the endpoints as a chosen user,
 * and reads the stored rows back to check them. RiskReportScene sets up one audited, failed safety
 * check with its departments, users, questions and rows. Its helpers build on each other: Draft
 * reads Get and GetSubmitContent, Save posts that draft to FullUpdate, and Approved saves with
 * status 10 and then agrees every approval as Approver. Every scene uses new Guids, and the
 * lookups filter by report, check or source ID, so rows left by other tests in the same database
 * do not mix in.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// A safety check after its audit (STATECHECK 不符合): one problem row per (question level, workshop) given, each with
    /// its question and cause, and a row without problem. A company with two workshops under it, each with a head (the
    /// first also holds the 负责人 role), a 安全员 in the company, a reporter, and the report approval BS006 with one approver.
    /// </summary>
    public class RiskReportScene
    {
        /// <summary>
        /// This fixed ID is shared by every scene. The constructor uses it to insert the approver,
        /// the BS006 template and the delay days only once per database.
        /// </summary>
        public static readonly Guid Approver = new("A6000000-0000-0000-0000-000000000001");

        /// <summary>
        /// The third argument of its Post and Get calls is the user the request acts as. That is
        /// why the approval endpoints answer the reporter with an error and the Approver with
        /// success.
        /// </summary>
        private readonly ApiFactory api;

        /// <summary>
        /// The parent department of both workshops. Officer and Worker belong directly to it.
        /// </summary>
        public T_FM_DEPARTMENT Company { get; } = new() { ID = Guid.NewGuid(), NAME = "公司", ORG_ID = ApiFactory.OrgId };
        public T_FM_DEPARTMENT[] Workshops { get; }
        public T_FM_USER Reporter { get; }
        public T_FM_USER[] Heads { get; }
        public T_FM_USER Officer { get; }
        public T_FM_USER Worker { get; }
        public T_BS_SAFE_CHECK Check { get; }
        /// <summary>
        /// The problem rows come first, in the order of the problems, numbered 1 to n. They are
        /// followed by one no-problem row numbered n+1.
        /// </summary>
        public T_BS_SAFE_CHECK_DETAIL[] Rows { get; }
        public T_HM_RISK_AREA Area { get; } = new() { ID = Guid.NewGuid(), NAME = "配电室", ORG_ID = ApiFactory.OrgId };
        public T_BS_CHECK_PROJECT Project { get; } = new() { ID = Guid.NewGuid(), NAME = "用电安全", ORG_ID = ApiFactory.OrgId };
        public T_BS_CHECK_PROJECT_CATEGORY Category { get; } = new() { ID = Guid.NewGuid(), NAME = "过程管理", ORG_ID = ApiFactory.OrgId };
        public T_BS_CHECK_TYPE_LEVEL TypeLevel { get; }
        /// <summary>
        /// This one cause is linked to every row, including the no-problem row.
        /// </summary>
        public T_BS_RISK_REASON Reason { get; } = new() { ID = Guid.NewGuid(), ORG_ID = ApiFactory.OrgId };
        public T_PF_IMG_FILE Image { get; }

        /// <summary>
        /// Each problem is a question level (10 or 20 in these tests) and an index into Workshops.
        /// An index other than 0 or 1 throws. With no problems given, the scene uses level 10 in
        /// the first workshop and level 20 in the second.
        /// </summary>
        public RiskReportScene(ApiFactory api, params (int Level, int Workshop)[] problems)
        {
            this.api = api;
            if (problems.Length == 0)
                problems = new[] { (10, 0), (20, 1) };
            // Only the first scene in a database inserts these rows. Later scenes reuse the
            // approver, the one-step BS006 template and the deadlines: 3 days for level 10 and 7
            // days for level 20.
            if (api.Find<T_FM_USER>(Approver) == null)
            {
                api.Insert(User(Approver, "审批人", null));
                api.Insert(new T_PF_APPROVE_TEMP_DETAIL { ID = Guid.NewGuid(), CODE = "BS006", NAME = "隐患上报审批", NUM = 1, DEFAULT_APPROVE_USER_ID = Approver },
                    new T_BS_RISK_LEVEL_DELAY_DAYS { ID = Guid.NewGuid(), QUESTION_LEVEL = 10, MAX_DELAY_DAYS = 3 }, new T_BS_RISK_LEVEL_DELAY_DAYS { ID = Guid.NewGuid(), QUESTION_LEVEL = 20, MAX_DELAY_DAYS = 7 });
            }
            // These roles have no ORG_ID. The 安全员 role goes to Officer, and a later test reuses it
            // for a workshop officer.
            var safety = new T_PF_APPROVAL_ROLE { ID = Guid.NewGuid(), NAME = "安全员" };
            var master = new T_PF_APPROVAL_ROLE { ID = Guid.NewGuid(), NAME = "负责人" };
            Workshops = new[] { "一车间", "二车间" }.Select(name => new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = name, PARENT_ID = Company.ID, ORG_ID = ApiFactory.OrgId }).ToArray();
            Reporter = User(Guid.NewGuid(), "张三", Workshops[0].ID);
            // Heads[0] heads the first workshop and also holds the 负责人 role. Heads[1] heads the
            // second workshop and has no role.
            Heads = new[] { User(Guid.NewGuid(), "李四", Workshops[0].ID, master.ID), User(Guid.NewGuid(), "王五", Workshops[1].ID) };
            Officer = User(Guid.NewGuid(), "赵六", Company.ID, safety.ID);
            Worker = User(Guid.NewGuid(), "孙七", Company.ID);
            // Roles and the company are inserted before the workshops and users that point at
            // them.
            api.Insert(safety, master, Company);
            api.Insert(Workshops);
            api.Insert(Reporter, Heads[0], Heads[1], Officer, Worker);
            // Workshop i gets Heads[i] as its head. This happens as an update, because the heads
            // are built with the workshop IDs and so are inserted after the workshops.
            Update(Workshops.Select((e, i) => { e.USER_ID = Heads[i].ID; return e; }).ToArray());

            // The check level 公司级, with VALUE 1, joined to the check type through TypeLevel.
            var level = new T_FM_ENUMS { ID = Guid.NewGuid(), NAME = "公司级", VALUE = 1 };
            var type = new T_BS_CHECK_TYPE { ID = Guid.NewGuid(), NAME = "综合检查", ORG_ID = ApiFactory.OrgId };
            TypeLevel = new T_BS_CHECK_TYPE_LEVEL { ID = Guid.NewGuid(), CHECK_TYPE_ID = type.ID, CheckLevel_ENUMS_ID = level.ID, ORG_ID = ApiFactory.OrgId };
            // The image is the attachment used by hand reports and by the content files in the
            // delete test.
            var file = new T_PF_FILE { ID = Guid.NewGuid() };
            Image = new T_PF_IMG_FILE { ID = Guid.NewGuid(), FILE_ID = file.ID };
            api.Insert(level, type, Area, Project, Category, Reason, file);
            api.Insert(TypeLevel, Image);

            // The check is audited, marked 不符合 and left 未处理, with Reporter as the one who carried
            // it out. The tests expect RISKSTATE to turn 已处理 once a report is saved and to return
            // to 未处理 when the report is deleted.
            Check = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), NAME = "公司级综合检查记录表", CODE = "JC20250601", CHECK_TYPE_ID = type.ID, CHECK_TYPE_LEVEL_ID = TypeLevel.ID, CHECKTIME = DateTime.Now,
                STATUSPLAN = 20, IS_AUDITED = true, STATECHECK = STATECHECK.不符合, RISKSTATE = (int)RiskStateENUM.未处理, USERID_DOPLAN = Reporter.ID, ORG_ID = ApiFactory.OrgId };
            // One question per problem, tagged with its level. For example, level 20 gives "问题20"
            // and "整改20".
            var questions = problems.Select(p => new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DESCREPTION = "问题" + p.Level, DEMAND = "整改" + p.Level, QUESTION_LEVEL = (BSQuestionLevelEnum)p.Level, ORG_ID = ApiFactory.OrgId }).ToArray();
            var mains = questions.Select(q => new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), CHECKCONTENT = "配电箱", CHECK_QUESTION_ID = q.ID, QUESTION_LEVEL = (int)q.QUESTION_LEVEL,
                CHECK_PROJECT_ID = Project.ID, CHECK_PROJECT_CATEGORY_ID = Category.ID, ORG_ID = ApiFactory.OrgId }).ToArray();
            // Row reads Check.ID, so this must run after Check is assigned. With the default
            // problems, the rows are 1 (level 10, first workshop), 2 (level 20, second workshop)
            // and 3 (no problem, level null, first workshop, reusing mains[0]).
            Rows = problems.Select((p, i) => Row(i + 1, mains[i], Workshops[p.Workshop], (int)CHECKRESULTEnum.问题, p.Level))
                .Append(Row(problems.Length + 1, mains[0], Workshops[0], (int)CHECKRESULTEnum.未发现问题, null)).ToArray();
            api.Insert(questions);
            api.Insert(mains);
            api.Insert(Check);
            api.Insert(Rows);
            // questions[i] lines up with row i because the problem rows come first. The no-problem
            // row, at index problems.Length, takes SafeCheckScene.NoProblem instead, so it never
            // indexes past the end of questions.
            api.Insert(Rows.Select((row, i) => new T_BS_SAFE_CHECK_DETAIL_QUESTION { ID = Guid.NewGuid(), SAFE_CHECK_ID = Check.ID, SAFE_CHECK_DETAIL_ID = row.ID,
                SAFE_CHECK_QUESTION_ID = row.CHECKRESULT == (int)CHECKRESULTEnum.问题 ? questions[i].ID : SafeCheckScene.NoProblem }).ToArray());
            api.Insert(Rows.Select(row => new T_BS_SAFE_CHECK_DETAIL_REASON { ID = Guid.NewGuid(), CHECK_DETAIL_ID = row.ID, RISK_REASON_ID = Reason.ID }).ToArray());
        }

        /// <summary>
        /// Copies the check item, its question and its content from main. Area, project and
        /// category are the same for every row, and the address is numbered by n, for example
        /// "配电室2".
        /// </summary>
        private T_BS_SAFE_CHECK_DETAIL Row(int n, T_BS_CHECK_MAIN main, T_FM_DEPARTMENT workshop, int result, int? level) => new()
        {
            ID = Guid.NewGuid(), SAFE_CHECK_ID = Check.ID, ROW_NO = n, CHECK_MAIN_ID = main.ID, CHECK_QUESTION_ID = main.CHECK_QUESTION_ID, CHECKCONTENT = main.CHECKCONTENT, CHECKRESULT = result,
            QUESTION_LEVEL = level, RISK_AREA_ID = Area.ID, CHECK_PROJECT_ID = Project.ID, CHECK_PROJECT_CATEGORY_ID = Category.ID, DEPARTMENT_ID = workshop.ID, ADDRESS = "配电室" + n, ORG_ID = ApiFactory.OrgId,
        };

        private static T_FM_USER User(Guid id, string name, Guid? department, Guid? role = null) => new() { ID = id, NAME = name, DEPARTMENT_ID = department, APPROVE_ROLE_ID = role, ORG_ID = ApiFactory.OrgId };

        /// <summary>
        /// Opens a new DI scope and MigrationContext for each call. UpdateRange marks every given
        /// entity as modified, so each whole row is written back from the objects held here, all in
        /// one SaveChanges.
        /// </summary>
        public void Update(params EntityBase[] rows)
        {
            using var scope = api.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<MigrationContext>();
            db.UpdateRange(rows);
            db.SaveChanges();
        }

        /// <summary>
        /// The id is a check ID when passed to Get and a report or notice ID for GetBS006 and
        /// GetBack.
        /// </summary>
        public static object Filter(Guid id, params string[] include) => SafeCheckScene.Filter(id, include);

        /// <summary>The reporter's draft: the report built from the check (Get) with its rows (GetSubmitContent), deadlines as the system allows.</summary>
        public async Task<JObject> Draft()
        {
            // Get with the check's filter gives a new report built from the check. Once a report
            // has been saved, it gives that stored report, as the first test checks by ID and
            // status.
            var report = (JObject)(await api.Post("BSRiskSubmit/Get", Filter(Check.ID), Reporter.ID))["Data"];
            // Keyword carries the report ID and Parameter1 the check. A page of 10 holds every row
            // a scene makes.
            var rows = (JArray)(await api.Post("BSRiskSubmit/GetSubmitContent", new { Keyword = report["ID"], Parameter1 = Check.ID, PageIndex = 1, Limit = 10 }, Reporter.ID))["Data"];
            foreach (var row in rows)
                row["LastDateUser"] = row["LastDateSystem"];
            report["Nav_ListRiskSubmitContent"] = rows;
            return report;
        }

        /// <summary>The draft saved (15) or submitted (10) by the reporter; the report's ID.</summary>
        public async Task<Guid> Save(int status)
        {
            // Fails the test on any ErrorMessage. The ID returned is the one the draft carried,
            // which the server stores.
            var report = await Draft();
            report["SUBMIT_STATUS"] = status;
            Assert.Null((string)(await api.Post("BSRiskSubmit/FullUpdate", report, Reporter.ID))["ErrorMessage"]);
            return (Guid)report["ID"];
        }

        /// <summary>
        /// Sorted by NAME so that callers get a stable order.
        /// </summary>
        public List<T_PF_APPROVE> Approvals(Guid report) => api.Rows<T_PF_APPROVE>(e => e.THIRDBILLID == report).OrderBy(e => e.NAME).ToList();

        /// <summary>Submitted and every report approval agreed: the report's ID.</summary>
        public async Task<Guid> Approved()
        {
            // Submits with status 10 and then agrees each approval through Notice as the
            // template's single approver.
            var report = await Save(10);
            foreach (var approve in Approvals(report))
                Assert.True((bool)(await api.Get("BSRiskSubmit/Notice?id=" + approve.ID, Approver))["Data"]);
            return report;
        }

        /// <summary>
        /// Sorted by level, then address. With the default scene, the level 10 row comes first.
        /// </summary>
        public List<T_BS_RISK_SUBMIT_CONTENT> Contents(Guid report) => api.Rows<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == report).OrderBy(e => e.QUESTION_LEVEL).ThenBy(e => e.ADDRESS).ToList();

        /// <summary>
        /// SOURCE_DATA_ID may be an approval, notice, notice person, content or report ID,
        /// depending on which to-do is looked up.
        /// </summary>
        public List<T_FM_NOTIFICATION_TASK> ToDos(Guid source) => api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == source);
    }

    /// <summary>
    /// J18: hazards are reported from a finished check or by hand, and the report is approved (BS006) or returned.
    /// </summary>
    public class BSRiskSubmitReportTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        /// <summary>
        /// xUnit gives every test in this class the same ApiFactory, so each test builds its own
        /// scene.
        /// </summary>
        public BSRiskSubmitReportTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// The body for NoticeNew and GetSubNoticeRejectedData. In these tests, status 10 agrees
        /// and 0 returns.
        /// </summary>
        private static object Decision(T_PF_APPROVE approve, int status) => new { approve.ID, approve.DATA_ID, STATUS = status };

        [Fact]
        public async Task AReportFromACheckIsSavedSubmittedAndOneNoticeAgreedAnotherReturnedAndResubmitted()
        {
            var scene = new RiskReportScene(api);
            // Saving alone, with status 15, already marks the check as 已处理.
            var report = await scene.Save(15);
            Assert.Equal((int)RiskStateENUM.已处理, api.Find<T_BS_SAFE_CHECK>(scene.Check.ID).RISKSTATE);
            // Only the two problem rows reach the report. The no-problem row is left out.
            Assert.Equal(2, ((JArray)(await api.Post("BSRiskSubmit/GetBS006", RiskReportScene.Filter(report), scene.Reporter.ID))["Data"]["Nav_ListRiskSubmitContent"]).Count);
            var stored = (JObject)(await api.Post("BSRiskSubmit/Get", RiskReportScene.Filter(scene.Check.ID), scene.Reporter.ID))["Data"];
            Assert.Equal((report, 15), ((Guid)stored["ID"], (int)stored["SUBMIT_STATUS"]));

            // Resubmitting with status 10 makes one approval per notice. They are sorted by their
            // notice's level, so [0] is level 10 and [1] is level 20.
            stored["SUBMIT_STATUS"] = 10;
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdate", stored, scene.Reporter.ID))["Data"]);
            var approvals = scene.Approvals(report).OrderBy(e => api.Find<T_BS_RISK_SUBMIT_NOTICE>(e.DATA_ID).QUESTION_LEVEL).ToList();
            Assert.Equal(new[] { "BS006_VIEW", "BS006_VIEW" }, approvals.Select(e => scene.ToDos(e.ID).Single(t => t.USER_ID == RiskReportScene.Approver).SOURCE_FORMCODE));
            // The reporter is not the node's approver, so Notice refuses.
            Assert.Equal("当前用户不是该节点的审批人", (string)(await api.Get("BSRiskSubmit/Notice?id=" + approvals[0].ID, scene.Reporter.ID))["ErrorMessage"]);
            // Notice also accepts the notice ID (DATA_ID) instead of the approval ID. This agrees
            // the level 10 notice.
            Assert.True((bool)(await api.Get("BSRiskSubmit/Notice?id=" + approvals[0].DATA_ID, RiskReportScene.Approver))["Data"]);
            // Status 0 returns the level 20 notice.
            Assert.True((bool)(await api.Post("BSRiskSubmit/NoticeNew", Decision(approvals[1], 0), RiskReportScene.Approver))["Data"]);

            var rows = scene.Contents(report);
            // Agreed rows and notices move to state 15, and returned ones to 12.
            Assert.Equal(new int?[] { 15, 12 }, rows.Select(e => e.RiskContentState));
            Assert.Equal(new[] { 15, 12 }, rows.Select(e => api.Find<T_BS_RISK_SUBMIT_NOTICE>(e.RISK_SUBMIT_NOTICE_ID.Value).RiskContentState));
            Assert.All(approvals, e => Assert.Equal(1, scene.ToDos(e.ID).Single().NOTICE_STATUS));
            // Only the agreed level 10 row, which lies in the first workshop, makes a notice
            // person: Heads[0], with a BS042 to-do. The returned row makes none.
            var person = api.Rows<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.RISK_SUBMIT_ID == report).Single();
            Assert.Equal((scene.Heads[0].ID, "BS042"), (person.USER_ID.Value, scene.ToDos(person.ID).Single().SOURCE_FORMCODE));
            // The return gives the reporter a BS062 to-do on the notice, titled "(驳回)" followed by
            // the approval's name.
            var back = scene.ToDos(approvals[1].DATA_ID).Single();
            Assert.Equal(("(驳回)" + approvals[1].NAME, scene.Reporter.ID, "BS062"), (back.NOTICE_TITLE, back.USER_ID, back.SOURCE_FORMCODE));

            // The reporter reopens the returned notice and submits it again from its to-do; that approval is agreed.
            var returned = (JObject)(await api.Post("BSRiskSubmit/GetBack", RiskReportScene.Filter(approvals[1].DATA_ID), scene.Reporter.ID))["Data"];
            // GetBack holds only the returned row, with its stored ID.
            Assert.Equal(rows[1].ID, (Guid)returned["Nav_ListRiskSubmitContent"].Single()["ID"]);
            returned["SUBMIT_STATUS"] = 10;
            // TaskID ties the resubmission to the return to-do, which is then closed
            // (NOTICE_STATUS 1).
            returned["TaskID"] = back.ID;
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdate", returned, scene.Reporter.ID))["Data"]);
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(back.ID).NOTICE_STATUS);
            // Picks the one approval still at STATUS 10, which is expected to be the one the
            // resubmission made.
            var again = scene.Approvals(report).Single(e => e.STATUS == 10);
            Assert.True((bool)(await api.Post("BSRiskSubmit/NoticeNew", Decision(again, 10), RiskReportScene.Approver))["Data"]);
            Assert.All(scene.Contents(report), e => Assert.Equal(15, e.RiskContentState));
            // Once every row is agreed, exactly one RISKSUBMIT_END log is written for the report.
            Assert.Single(api.Rows<T_BS_OPERATE_LOG>(e => e.DATA_ID == report && e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_END));
        }

        [Fact]
        public async Task TheDraftTakesEveryProblemRowWithItsHeadTheCompanySafetyOfficerItsDeadlineAndCause()
        {
            var scene = new RiskReportScene(api);
            // The Keyword is a fresh ID with no stored report, so the rows are built from the
            // check alone.
            var page = await api.Post("BSRiskSubmit/GetSubmitContent", new { Keyword = Guid.NewGuid(), Parameter1 = scene.Check.ID, PageIndex = 1, Limit = 10 }, scene.Reporter.ID);
            var rows = page["Data"].OrderBy(e => (int)e["QUESTION_LEVEL"]).ToList();

            // TotalCount is 2 because the no-problem row is not counted.
            Assert.Equal(2, (int)page["TotalCount"]);
            // Each row's deal user is its workshop's head: level 10 gets Heads[0] and level 20
            // gets Heads[1].
            Assert.Equal(scene.Heads.Select(e => e.ID), rows.Select(e => (Guid)e["DEAL_USER_ID"]));
            Assert.All(rows, e => Assert.Equal(scene.Officer.ID, (Guid)e["CHECK_USER_ID"]));
            // For level 10, with 3 allowed days, today + 4 days − 1 second is 23:59:59 on the
            // third day from today. Level 20, with 7 days, gives today + 8 days − 1 second.
            Assert.Equal(new[] { DateTime.Today.AddDays(4).AddSeconds(-1), DateTime.Today.AddDays(8).AddSeconds(-1) }, rows.Select(e => (DateTime)e["LastDateSystem"]));
            // Each row's cause points at that row's own new ID, and the two IDs differ.
            Assert.All(rows, e => Assert.Equal((Guid)e["ID"], (Guid)e["Nav_ListRiskQuestionReason"].Single()["RISK_SUBMIT_CONTENT_ID"]));
            Assert.NotEqual((Guid)rows[0]["ID"], (Guid)rows[1]["ID"]);

            var report = await scene.Draft();
            report["SUBMIT_STATUS"] = 10;
            // Giving the first row the same person for deal and check is refused, and the message
            // names row 【1】.
            report["Nav_ListRiskSubmitContent"][0]["CHECK_USER_ID"] = report["Nav_ListRiskSubmitContent"][0]["DEAL_USER_ID"];
            Assert.Equal("行【1】整改责任人和验收人不能同一个人！", (string)(await api.Post("BSRiskSubmit/FullUpdate", report, scene.Reporter.ID))["ErrorMessage"]);

            // Saved without a check project and without one row, the report is rebuilt from the check (GetBS006): the missing row comes back
            // with its own ID and cause, and the rebuilt report saves.
            scene.Update(scene.Rows.Select(e => { e.CHECK_PROJECT_ID = null; e.CHECK_PROJECT_CATEGORY_ID = null; return e; }).ToArray());
            // The rows in the database now have no project or category, and the draft is read
            // again from them.
            report = await scene.Draft();
            ((JArray)report["Nav_ListRiskSubmitContent"]).RemoveAt(1);
            report["SUBMIT_STATUS"] = 15;
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdate", report, scene.Reporter.ID))["Data"]);
            var rebuilt = (JObject)(await api.Post("BSRiskSubmit/GetBS006", RiskReportScene.Filter((Guid)report["ID"]), scene.Reporter.ID))["Data"];
            // The rebuilt report has both rows again, with two distinct non-empty IDs, including
            // the row left out when saving.
            Assert.Equal(2, rebuilt["Nav_ListRiskSubmitContent"].Select(e => (Guid)e["ID"]).Where(e => e != Guid.Empty).Distinct().Count());
            Assert.All(rebuilt["Nav_ListRiskSubmitContent"], e => Assert.Equal((Guid)e["ID"], (Guid)e["Nav_ListRiskQuestionReason"].Single()["RISK_SUBMIT_CONTENT_ID"]));
            rebuilt["SUBMIT_STATUS"] = 15;
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdate", rebuilt, scene.Reporter.ID))["Data"]);
            // Saving the rebuilt report stores both rows.
            Assert.Equal(2, scene.Contents((Guid)report["ID"]).Count);

            // A workshop without a head hands its rows to its own 安全员, in the draft and in the rebuilt report.
            var workshopOfficer = new T_FM_USER { ID = Guid.NewGuid(), NAME = "周八", DEPARTMENT_ID = scene.Workshops[1].ID, APPROVE_ROLE_ID = scene.Officer.APPROVE_ROLE_ID, ORG_ID = ApiFactory.OrgId };
            api.Insert(workshopOfficer);
            scene.Workshops[1].USER_ID = null;
            scene.Update(scene.Workshops[1]);
            page = await api.Post("BSRiskSubmit/GetSubmitContent", new { Keyword = Guid.NewGuid(), Parameter1 = scene.Check.ID, PageIndex = 1, Limit = 10 }, scene.Reporter.ID);
            rebuilt = (JObject)(await api.Post("BSRiskSubmit/GetBS006", RiskReportScene.Filter((Guid)report["ID"]), scene.Reporter.ID))["Data"];
            // The level 20 row, from the headless second workshop, goes to that workshop's own 安全员
            // in both the fresh rows and the rebuilt report.
            Assert.Equal(new[] { workshopOfficer.ID, workshopOfficer.ID }, new[] { page["Data"], rebuilt["Nav_ListRiskSubmitContent"] }.Select(list => (Guid)list.Single(e => (int)e["QUESTION_LEVEL"] == 20)["DEAL_USER_ID"]));

            // The row read first names a department that no longer exists and is left out; the other, without risk area, check item
            // and level, comes with level 0 under the reporter.
            var pair = scene.Rows.Take(2).OrderBy(e => e.ID.ToString().ToUpperInvariant(), StringComparer.Ordinal).ToArray();
            var (gone, loose) = (pair[0], pair[1]);
            // A random department ID that matches no stored department.
            gone.DEPARTMENT_ID = Guid.NewGuid();
            (loose.RISK_AREA_ID, loose.CHECK_MAIN_ID, loose.QUESTION_LEVEL) = (null, null, null);
            scene.Update(gone, loose);
            page = await api.Post("BSRiskSubmit/GetSubmitContent", new { Keyword = Guid.NewGuid(), Parameter1 = scene.Check.ID, PageIndex = 1, Limit = 10 }, scene.Reporter.ID);
            rebuilt = (JObject)(await api.Post("BSRiskSubmit/GetBS006", RiskReportScene.Filter((Guid)report["ID"]), scene.Reporter.ID))["Data"];
            // The fresh page holds a single row, so gone is left out. In both the page and the
            // rebuilt report, loose has level 0 and the reporter as USER_ID.
            foreach (var row in new[] { page["Data"].Single(), rebuilt["Nav_ListRiskSubmitContent"].Single(e => (Guid)e["SAFE_CHECK_DETAIL_ID"] == loose.ID) })
                Assert.Equal((0, scene.Reporter.ID), ((int)row["QUESTION_LEVEL"], (Guid)row["USER_ID"]));
        }

        /// <summary>
        /// One hand-reported content row with an ID chosen by the caller, the given state and
        /// description, the scene's area, and one image file attached to the row's ID.
        /// </summary>
        private object HandRow(RiskReportScene scene, Guid id, int state, string describe) => new
        {
            ID = id, ORG_ID = ApiFactory.OrgId, RiskContentState = state, DESCRIBE = describe, RISK_AREA_ID = scene.Area.ID, ADDRESS = "一号配电室后门",
            Nav_Files = new[] { new { ID = Guid.NewGuid(), RISK_SUBMIT_CONTENT_ID = id, IMG_FILE_ID = scene.Image.ID } },
        };

        [Fact]
        public async Task AHandReportIsCompletedByTheWorkshopMasterOrWithdrawn()
        {
            var scene = new RiskReportScene(api);
            // An empty description is refused before anything is stored.
            Assert.Equal("请填写上报描述！", (string)(await api.Post("BSRiskSubmit/FullUpdateUserNew", HandRow(scene, Guid.NewGuid(), 15, ""), scene.Reporter.ID))["ErrorMessage"]);
            var (kept, withdrawn) = (Guid.NewGuid(), Guid.NewGuid());
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdateUserNew", HandRow(scene, kept, 15, "叉车通道有积水"), scene.Reporter.ID))["Data"]);
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdateUserNew", HandRow(scene, withdrawn, 15, "楼梯扶手松动"), scene.Reporter.ID))["Data"]);
            var content = api.Find<T_BS_RISK_SUBMIT_CONTENT>(kept);
            // The content creates a parent report with status 15 and type 手动上报.
            var submit = api.Find<T_BS_RISK_SUBMIT>(content.RISK_SUBMIT_ID.Value);
            Assert.Equal((15, (int)SUBMIT_TYPE.手动上报), (submit.SUBMIT_STATUS.Value, submit.SUBMIT_TYPE));
            var task = scene.ToDos(kept).Single();
            // The completion to-do, BS073, goes to Heads[0]. Heads[0] heads the reporter's
            // workshop and holds the 负责人 role.
            Assert.Equal(("手动隐患上报-信息完善", scene.Heads[0].ID, "BS073"), (task.NOTICE_TITLE, task.USER_ID, task.SOURCE_FORMCODE));
            Assert.Single(api.Rows<T_BS_OPERATE_LOG>(e => e.DATA_ID == submit.ID && e.OPERATEPOINT == OPERATEPOINT_Enums.手动上报隐患));

            // The check content item that the completion refers to.
            var contents = new T_BS_CHECK_CONTENTS { ID = Guid.NewGuid(), CHECKCONTENT = "配电箱" };
            api.Insert(contents);
            var full = JObject.FromObject(HandRow(scene, kept, 15, "叉车通道有积水"));
            // Merges the completion fields onto the same hand row: status 10, check type, project,
            // question, deadlines, cause, deal and check users, and the to-do's TaskID.
            full.Merge(JObject.FromObject(new
            {
                content.RISK_SUBMIT_ID, content.CODE, SUBMIT_STATUS = 10, CHECK_TYPE_ID = scene.TypeLevel.CHECK_TYPE_ID, CHECK_TYPE_LEVEL_ID = scene.TypeLevel.ID, CHECKOBJECT = 10,
                CHECK_PROJECT_ID = scene.Project.ID, CHECK_PROJECT_CATEGORY_ID = scene.Category.ID, CHECK_CONTENTS_ID = contents.ID, CHECK_QUESTION_ID = scene.Rows[0].CHECK_QUESTION_ID,
                DESCREPTION = "配电箱未上锁", QUESTION_LEVEL = 20, DEMAND = "配电箱应上锁", LastDateUser = DateTime.Today.AddDays(2), LastDateSystem = DateTime.Today.AddDays(7),
                Nav_ListRiskQuestionReason = new[] { new { ID = Guid.NewGuid(), RISK_SUBMIT_CONTENT_ID = kept, RISK_REASON_ID = scene.Reason.ID } },
                DEAL_DEPARTMENT_ID = scene.Workshops[0].ID, DEAL_USER_ID = scene.Heads[0].ID, CHECK_USER_ID = scene.Heads[0].ID, TaskID = task.ID,
            }));
            // The same person as deal and check user is refused here too, without a row number.
            Assert.Equal("整改责任人和验收人不能同一个人！", (string)(await api.Post("BSRiskSubmit/FullUpdateNew", full, scene.Heads[0].ID))["ErrorMessage"]);
            full["CHECK_USER_ID"] = scene.Officer.ID;
            // With Officer as the check user, completion as Heads[0] succeeds.
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdateNew", full, scene.Heads[0].ID))["Data"]);

            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(task.ID).NOTICE_STATUS);
            var approve = scene.Approvals(submit.ID).Single();
            // Completing the row closes the to-do and makes one approval. Its to-do is
            // BS073_SHOWPRINT, and its DATA_ID is the content's notice.
            Assert.Equal(("BS073_SHOWPRINT", api.Find<T_BS_RISK_SUBMIT_CONTENT>(kept).RISK_SUBMIT_NOTICE_ID), (scene.ToDos(approve.ID).Single().SOURCE_FORMCODE, (Guid?)approve.DATA_ID));
            Assert.True((bool)(await api.Get("BSRiskSubmit/Notice?id=" + approve.ID, RiskReportScene.Approver))["Data"]);
            // Agreeing that approval moves the content to state 15.
            Assert.Equal(15, api.Find<T_BS_RISK_SUBMIT_CONTENT>(kept).RiskContentState);

            // Only the completion person can withdraw. The reporter is refused.
            Assert.Equal("您不是该单的信息完善人员，操作失败！", (string)(await api.Get("BSRiskSubmit/RiskDel?ID=" + withdrawn, scene.Reporter.ID))["ErrorMessage"]);
            Assert.True((bool)(await api.Get("BSRiskSubmit/RiskDel?ID=" + withdrawn, scene.Heads[0].ID))["Data"]);
            var ended = api.Find<T_BS_RISK_SUBMIT_CONTENT>(withdrawn);
            // Withdrawing sets the content to 110 and appends the user's name and ":终止上报信息完善" to
            // the description. It also sets the report to status 40.
            Assert.Equal((110, "楼梯扶手松动李四:终止上报信息完善", 40), (ended.RiskContentState.Value, ended.DESCRIBE, api.Find<T_BS_RISK_SUBMIT>(ended.RISK_SUBMIT_ID.Value).SUBMIT_STATUS.Value));
            // The completion to-do is closed with NOTICE_STATUS 9.
            Assert.Equal(9, scene.ToDos(withdrawn).Single().NOTICE_STATUS);
            // A second withdrawal reports that the bill is already deleted.
            Assert.Equal("该单已删除，点击右上角[X]按钮关闭该页面！", (string)(await api.Get("BSRiskSubmit/RiskDel?ID=" + withdrawn, scene.Heads[0].ID))["ErrorMessage"]);
        }

        [Fact]
        public async Task AOneRowHandReportIsCompletedFromItsToDoAndAnOldFormReportIsReturnedThroughTheReturnRoute()
        {
            var scene = new RiskReportScene(api);
            // Builds a report with one content row per description. Row i is assigned Heads[i] and
            // Workshops[i], so it takes at most two rows.
            JObject Report(int status, params string[] rows)
            {
                var id = Guid.NewGuid();
                return JObject.FromObject(new
                {
                    ID = id, ORG_ID = ApiFactory.OrgId, NAME = "手动隐患上报", SUBMIT_STATUS = status, CHECK_TYPE_ID = scene.TypeLevel.CHECK_TYPE_ID, CHECK_TYPE_LEVEL_ID = scene.TypeLevel.ID,
                    Nav_Files = new[] { new { ID = Guid.NewGuid(), RISK_SUBMIT_ID = id, IMG_FILE_ID = scene.Image.ID } },
                    Nav_ListRiskSubmitContent = rows.Select((row, i) => new { ID = Guid.NewGuid(), RISK_SUBMIT_ID = id, ORG_ID = ApiFactory.OrgId, RISK_AREA_ID = scene.Area.ID, ADDRESS = "仓库" + i,
                        CHECKCONTENT = "消防", DESCREPTION = row, DEMAND = "整改" + row, QUESTION_LEVEL = 20, USER_ID = scene.Heads[i].ID, DEPARTMENT_ID = scene.Workshops[i].ID }),
                });
            }
            // FullUpdateUser refuses more than one hazard per hand report.
            Assert.Equal("手动隐患上报每次只能上报一个隐患！", (string)(await api.Post("BSRiskSubmit/FullUpdateUser", Report(15, "灭火器过期", "电缆裸露"), scene.Reporter.ID))["ErrorMessage"]);
            var user = Report(15, "灭火器过期");
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdateUser", user, scene.Reporter.ID))["Data"]);
            var submit = (Guid)user["ID"];
            var task = scene.ToDos(submit).Single();
            // The single row's user, Heads[0], gets the BS061 completion to-do.
            Assert.Equal(("手动隐患上报-信息完善", scene.Heads[0].ID, "BS061"), (task.NOTICE_TITLE, task.USER_ID, task.SOURCE_FORMCODE));
            // The image attached at report level is stored with the row's content ID.
            Assert.Equal((Guid)user["Nav_ListRiskSubmitContent"][0]["ID"], api.Rows<T_BS_RISK_SUBMIT_CONTENT_FILE>(e => e.RISK_SUBMIT_ID == submit).Single().RISK_SUBMIT_CONTENT_ID);

            user["SUBMIT_STATUS"] = 10;
            user["TaskID"] = task.ID;
            // Replaces the row with its completed fields and keeps its ID. The deal is moved to
            // the second workshop's head, with Officer checking.
            user["Nav_ListRiskSubmitContent"][0].Replace(JObject.FromObject(new { ID = (Guid)user["Nav_ListRiskSubmitContent"][0]["ID"], RISK_SUBMIT_ID = submit, ORG_ID = ApiFactory.OrgId, DESCREPTION = "灭火器过期",
                QUESTION_LEVEL = 20, DEMAND = "更换灭火器", ADDRESS = "仓库", LastDateUser = DateTime.Today.AddDays(3), DEAL_DEPARTMENT_ID = scene.Workshops[1].ID, DEAL_USER_ID = scene.Heads[1].ID,
                CHECK_USER_ID = scene.Officer.ID, CHECK_PROJECT_ID = scene.Project.ID, CHECK_PROJECT_CATEGORY_ID = scene.Category.ID }));
            // Posted by Heads[0] through FullUpdate with TaskID. This closes the to-do and leaves
            // one approval at status 10.
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdate", user, scene.Heads[0].ID))["Data"]);
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(task.ID).NOTICE_STATUS);
            Assert.Equal(10, scene.Approvals(submit).Single().STATUS);

            var old = Report(10, "电缆裸露", "安全帽破损");
            old["Nav_ListRiskSubmitContent"][1]["ADDRESS"] = "";
            // FullUpdateOld checks every row and names row 【2】 for its empty address.
            Assert.Equal("行【2】隐患地点不能为空！", (string)(await api.Post("BSRiskSubmit/FullUpdateOld", old, scene.Worker.ID))["ErrorMessage"]);
            old["Nav_ListRiskSubmitContent"][1]["ADDRESS"] = "三号车间";
            Assert.True((bool)(await api.Post("BSRiskSubmit/FullUpdateOld", old, scene.Worker.ID))["Data"]);
            // The old-form report gets a single notice for all its rows, at state 15, with its
            // approval at status 10.
            var notice = api.Rows<T_BS_RISK_SUBMIT_NOTICE>(e => e.RISK_SUBMIT_ID == (Guid)old["ID"]).Single();
            var approve = api.Rows<T_PF_APPROVE>(e => e.DATA_ID == notice.ID).Single();
            Assert.Equal((15, 10), (notice.RiskContentState, approve.STATUS));

            // The approval engine's own return arrives at GetSubNoticeRejectedData with the approval in the body.
            Assert.Equal("当前用户不是该节点的审批人", (string)(await api.Post("BSRiskSubmit/GetSubNoticeRejectedData", Decision(approve, 0), scene.Worker.ID))["ErrorMessage"]);
            Assert.True((bool)(await api.Post("BSRiskSubmit/GetSubNoticeRejectedData", Decision(approve, 0), RiskReportScene.Approver))["Data"]);
            // The return sets the approval to 0, every row to state 12, and gives Worker a BS062
            // to-do on the notice.
            Assert.Equal(0, api.Find<T_PF_APPROVE>(approve.ID).STATUS);
            Assert.All(scene.Contents((Guid)old["ID"]), e => Assert.Equal(12, e.RiskContentState));
            Assert.Equal((scene.Worker.ID, "BS062"), scene.ToDos(approve.DATA_ID).Select(e => (e.USER_ID, e.SOURCE_FORMCODE)).Single());
        }

        [Fact]
        public async Task DeletingAnApprovedReportRemovesItsNoticesPeopleRowsAndFilesAndReopensTheCheck()
        {
            var scene = new RiskReportScene(api);
            var report = await scene.Approved();
            var rows = scene.Contents(report);
            // Attaches one file per content row, so the delete also has files to remove.
            api.Insert(rows.Select(e => new T_BS_RISK_SUBMIT_CONTENT_FILE { ID = Guid.NewGuid(), RISK_SUBMIT_ID = report, RISK_SUBMIT_CONTENT_ID = e.ID, IMG_FILE_ID = scene.Image.ID }).ToArray());
            // After full approval there are two notice people, one per agreed row.
            Assert.Equal(2, api.Rows<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.RISK_SUBMIT_ID == report).Count);

            Assert.True((bool)(await api.Get("BSRiskSubmit/FullDelete?id=" + report, scene.Reporter.ID))["Data"]);
            Assert.Null(api.Find<T_BS_RISK_SUBMIT>(report));
            Assert.Empty(api.Rows<T_BS_RISK_SUBMIT_CONTENT>(e => e.RISK_SUBMIT_ID == report));
            Assert.Empty(api.Rows<T_BS_RISK_SUBMIT_NOTICE_PERSON>(e => e.RISK_SUBMIT_ID == report));
            Assert.Empty(api.Rows<T_BS_RISK_SUBMIT_CONTENT_FILE>(e => e.RISK_SUBMIT_ID == report));
            // Causes are found by the content IDs captured before the delete.
            Assert.Empty(api.Rows<T_BS_RISK_SUBMIT_CONTENT_REASON>(e => rows.Select(r => r.ID).Contains(e.RISK_SUBMIT_CONTENT_ID)));
            // Deleting the report sets the check back to 未处理.
            Assert.Equal((int)RiskStateENUM.未处理, api.Find<T_BS_SAFE_CHECK>(scene.Check.ID).RISKSTATE);
        }
    }
}

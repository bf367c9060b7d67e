/*
 * Exercises the result-entry step of a safety check. SafeCheckScene stores a check already in its
 * checking state: two detail rows with two checkers each, their signature images, the main
 * checker's BS057 to-do and a two-node BS034 approval template. It then drives the main checker's
 * answer form and the confirmer's confirmation through SaveLevelModeCheckResult. The main checker
 * must submit (state 80) before ConfirmerRecord can find the confirmer's record, and Confirm
 * depends on that record, so the helpers run in that order. Each scene gets new ids, while the
 * approvers and the BS034 template are shared across scenes.
 */
using System.Linq.Expressions;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// A safety check as J11/J12 leave it (plan archived, checkers confirmed, STATECHECK Checking): two rows, each with
    /// the main checker and a confirmer, who both keep a signature file; the main checker's registration to-do (BS057);
    /// the audit flow BS034 with two approvers. Used by the J13, J14 and J17 tests.
    /// </summary>
    public class SafeCheckScene
    {
        /// <summary>
        /// Answer treats this question id as the no-problem answer, clearing the row's
        /// QUESTION_LEVEL instead of setting an address. The grid test also uses it as the
        /// templates' CHECK_QUESTION_ID.
        /// </summary>
        public static readonly Guid NoProblem = new("55555555-5555-5555-5555-555555555555");
        /// <summary>
        /// Fixed approver ids, inserted once, together with the BS034 template, by the first scene
        /// built.
        /// </summary>
        public static readonly Guid Approver1 = new("A1000000-0000-0000-0000-000000000001");
        public static readonly Guid Approver2 = new("A1000000-0000-0000-0000-000000000002");

        private readonly ApiFactory api;

        /// <summary>
        /// Checkers are new for each scene, so scenes in tests sharing the fixture never mix users.
        /// </summary>
        public T_FM_USER Main { get; } = User(Guid.NewGuid(), "张三");
        public T_FM_USER Confirmer { get; } = User(Guid.NewGuid(), "李四");
        public T_BS_SAFE_CHECK Check { get; }
        public T_BS_SAFE_CHECK_DETAIL[] Rows { get; }
        /// <summary>
        /// A General-level question. A row answered with it gets result 20, and its DEMAND shows as
        /// that row's result description in the confirmer's view.
        /// </summary>
        public T_BS_CHECK_QUESTION Problem { get; } = new() { ID = Guid.NewGuid(), DESCREPTION = "配电箱未上锁", DEMAND = "配电箱应上锁", QUESTION_LEVEL = BSQuestionLevelEnum.General, ORG_ID = ApiFactory.OrgId };
        /// <summary>
        /// The main checker's registration to-do. Answer sends its id as TaskID, and submitting
        /// switches its form code to BS034_VIEW.
        /// </summary>
        public T_FM_NOTIFICATION_TASK MainTask { get; }

        public SafeCheckScene(ApiFactory api, string name = "公司级综合检查任务表")
        {
            this.api = api;
            // Approver1 doubles as the marker that the shared users and template already exist.
            if (api.Find<T_FM_USER>(Approver1) == null)
            {
                api.Insert(User(Approver1, "王五"), User(Approver2, "赵六"));
                // One template node per approver, NUM 1 and 2 in that order.
                api.Insert(new[] { Approver1, Approver2 }.Select((user, i) => new T_PF_APPROVE_TEMP_DETAIL { ID = Guid.NewGuid(), CODE = "BS034", NAME = "审核" + i, NUM = i + 1, DEFAULT_APPROVE_USER_ID = user }).ToArray());
            }
            // Each scene makes its own level enum and check-type level.
            var level = new T_FM_ENUMS { ID = Guid.NewGuid(), NAME = "公司级", VALUE = 1 };
            var typeLevel = new T_BS_CHECK_TYPE_LEVEL { ID = Guid.NewGuid(), CheckLevel_ENUMS_ID = level.ID, ORG_ID = ApiFactory.OrgId };
            // Starts where planning leaves a check: STATUSPLAN 20, audited, STATECHECK Checking.
            // CODE uses the name's length, so the default ten-character name gives JC10.
            Check = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), NAME = name, CODE = "JC" + name.Length, CHECK_TYPE_LEVEL_ID = typeLevel.ID, CHECKTIME = DateTime.Now, LIMITDATETIME = DateTime.Today.AddDays(3),
                STATUSPLAN = 20, IS_AUDITED = true, STATECHECK = STATECHECK.Checking, USERID_DOPLAN = api.User.ID, ORG_ID = ApiFactory.OrgId };
            // Two rows, ROW_NO 1 and 2, both at QUESTION_LEVEL 20.
            Rows = new[] { 1, 2 }.Select(n => new T_BS_SAFE_CHECK_DETAIL { ID = Guid.NewGuid(), SAFE_CHECK_ID = Check.ID, ROW_NO = n, CHECKCONTENT = "配电箱检查", QUESTION_LEVEL = 20, ORG_ID = ApiFactory.OrgId }).ToArray();
            // The title swaps 任务表 for 记录表 and appends -检查登记, so the default name gives
            // 公司级综合检查记录表-检查登记.
            MainTask = new T_FM_NOTIFICATION_TASK { ID = Guid.NewGuid(), NOTICE_TITLE = name.Replace("任务表", "记录表") + "-检查登记", USER_ID = Main.ID, USER_NAME = Main.NAME, SOURCE_DATA_ID = Check.ID,
                SOURCE_FORMCODE = "BS057", TASK_STARTDT = DateTime.Today, TASK_DT = DateTime.Today, TASK_ENDDT = DateTime.Today.AddDays(3), ORG_ID = ApiFactory.OrgId };
            // Inserts go in this order: users, enum and question first, then the type level, check
            // and to-do, then the rows and their users.
            api.Insert(Main, Confirmer, level, Problem);
            api.Insert(typeLevel, Check, MainTask);
            api.Insert(Rows);
            // Each row gets both users, four entries in all. Only Main is flagged ISMAINCHECK, by
            // reference comparison, and every entry starts at SAFECHECKSTATE 60.
            api.Insert(Rows.SelectMany(row => new[] { Main, Confirmer }.Select(user => new T_BS_SAFE_CHECK_DETAIL_USER
                { ID = Guid.NewGuid(), SAFE_CHECK_ID = Check.ID, SAFE_CHECK_DETAIL_ID = row.ID, USER_ID = user.ID, ISMAINCHECK = user == Main, SAFECHECKSTATE = 60, ORG_ID = ApiFactory.OrgId })).ToArray());
            // Each checker gets a file, an image on it and a signature record pointing at that
            // image; the audit test counts the two signatures that carry an image.
            foreach (var user in new[] { Main, Confirmer })
            {
                var file = new T_PF_FILE { ID = Guid.NewGuid() };
                var image = new T_PF_IMG_FILE { ID = Guid.NewGuid(), FILE_ID = file.ID };
                api.Insert(file);
                api.Insert(image);
                api.Insert(new T_FM_USER_SIGN_FILE { ID = Guid.NewGuid(), USER_ID = user.ID, IMG_FILE_ID = image.ID });
            }
        }

        private static T_FM_USER User(Guid id, string name) => new() { ID = id, NAME = name, ORG_ID = ApiFactory.OrgId };

        /// <summary>
        /// Unlike ById in the plan tests, this filter sends no Operate and passes the Guid itself;
        /// include names the navigation paths to load.
        /// </summary>
        public static object Filter(Guid id, params string[] include) => new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = id } } }, Include = include };

        /// <summary>
        /// Reads straight from MigrationContext in a new scope without tracking, so each call sees
        /// what the API committed rather than a cached entity.
        /// </summary>
        public List<T> Stored<T>(Expression<Func<T, bool>> where) where T : EntityBase
        {
            using var scope = api.Services.CreateScope();
            return scope.ServiceProvider.GetRequiredService<MigrationContext>().Set<T>().AsNoTracking().Where(where).ToList();
        }

        /// <summary>SaveLevelModeCheckResult answers with a bare "true", or fails with its refusal (it has no SafeExecute).</summary>
        public async Task<string> Save(JObject check, Guid user)
        {
            // Attachments are always sent as an empty list.
            check["Nav_Files"] = new JArray();
            var content = new StringContent(JsonConvert.SerializeObject(check), Encoding.UTF8, "application/json");
            // Posts through a client acting as the given user rather than through api.Post,
            // because this endpoint answers with bare text instead of the JSON envelope.
            var response = await api.Client(user).PostAsync("api/BS/BSSafeCheck/SaveLevelModeCheckResult", content);
            var text = await response.Content.ReadAsStringAsync();
            // On failure only the body's first line is kept, the exception type and message, which
            // is what the refusal test compares.
            return response.IsSuccessStatusCode ? text : text.Split('\n')[0];
        }

        /// <summary>The main checker's form (BS057) with one answer per row (a question; problem rows get the address), saved with state 70 or submitted with 80.</summary>
        public async Task<string> Answer(int state, Guid row1, Guid row2, string address = "一号车间")
        {
            // Loads the main checker's BS057 view with rows and their questions, so the edited
            // object still carries every field the save reads.
            var check = (JObject)(await api.Post("BSSafeCheck/GetUserCheckInfoBS057", Filter(Check.ID, "Nav_ListSafeCheckDetail", "Nav_ListSafeCheckDetail.Nav_ListCheckDetailQuestion"), Main.ID))["Data"];
            // TaskID ties the save to the registration to-do.
            check["TaskID"] = MainTask.ID;
            foreach (var row in check["Nav_ListSafeCheckDetail"])
            {
                // Answers are matched to rows by ROW_NO, not by position in the array.
                var answer = (int)row["ROW_NO"] == 1 ? row1 : row2;
                // Replaces whatever questions the row had with the single answer given.
                row["Nav_ListCheckDetailQuestion"] = JArray.FromObject(new[] { new { SAFE_CHECK_ID = Check.ID, SAFE_CHECK_DETAIL_ID = (Guid)row["ID"], SAFE_CHECK_QUESTION_ID = answer } });
                // A no-problem answer nulls QUESTION_LEVEL; any other answer writes the address,
                // which may be null so that a test can provoke the missing-address refusal.
                row[answer == NoProblem ? "QUESTION_LEVEL" : "ADDRESS"] = answer == NoProblem ? null : address;
                // Only the first user entry of each row changes; the form lists the main checker
                // first, as the first test asserts.
                row["Nav_ListCheckDetailUser"][0]["SAFECHECKSTATE"] = state;
            }
            return await Save(check, Main.ID);
        }

        /// <summary>The confirmer's record and its to-do, made when the main checker submitted.</summary>
        public (Guid Record, Guid Task) ConfirmerRecord()
        {
            // Single throws if the submission made no record for the confirmer, or more than one.
            var record = Stored<T_BS_SAFE_CHECK_RECORD>(e => e.SAFE_CHECK_ID == Check.ID && e.USER_ID == Confirmer.ID).Single().ID;
            return (record, Stored<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == record).Single().ID);
        }

        /// <summary>The confirmer opens the record (BS034), agrees with every row shown and submits.</summary>
        public async Task<string> Confirm()
        {
            // Needs an earlier submitted Answer; otherwise ConfirmerRecord finds nothing.
            var (record, task) = ConfirmerRecord();
            var check = (JObject)(await api.Post("BSSafeCheck/GetUserCheckInfoBS034", Filter(record), Confirmer.ID))["Data"];
            check["TaskID"] = task;
            // Takes each row's first user entry as the confirmer's own, then marks it checked,
            // agreeing with the main checker, and submitted (80).
            foreach (var own in check["Nav_ListSafeCheckDetail"].Select(row => row["Nav_ListCheckDetailUser"][0]))
            {
                own["ISCHECK"] = true;
                own["ISSAMEMAINCHECKOK"] = true;
                own["SAFECHECKSTATE"] = 80;
            }
            return await Save(check, Confirmer.ID);
        }

        /// <summary>Both checkers submit: the check goes to audit.</summary>
        public async Task ToAudit(Guid row1, Guid row2)
        {
            // The main checker submits first, because the confirmer's record only exists after
            // that.
            Assert.Equal("true", await Answer(80, row1, row2));
            Assert.Equal("true", await Confirm());
        }

        public T_BS_SAFE_CHECK Stored() => api.Find<T_BS_SAFE_CHECK>(Check.ID);
    }

    /// <summary>
    /// J13: a main checker and a confirmer enter results, sign and submit; the check then goes to audit (BS034).
    /// </summary>
    public class BSSafeCheckResultTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSSafeCheckResultTests(ApiFactory api)
        {
            this.api = api;
        }

        [Fact]
        public async Task BothCheckersEnterSignAndSubmitAndTheCheckGoesToAudit()
        {
            var scene = new SafeCheckScene(api);
            // An open BS032_SHOWPRINT to-do for the main checker, like the one plan approval
            // leaves.
            api.Insert(new T_FM_NOTIFICATION_TASK { ID = Guid.NewGuid(), USER_ID = scene.Main.ID, SOURCE_DATA_ID = scene.Check.ID, SOURCE_FORMCODE = "BS032_SHOWPRINT", TASK_ENDDT = DateTime.Today.AddDays(3), ORG_ID = ApiFactory.OrgId });
            // UpdateUserSafeCheckState moves the caller's entries on both rows from 60 to 70.
            Assert.True((bool)(await api.Post("BSSafeCheck/UpdateUserSafeCheckState", SafeCheckScene.Filter(scene.Check.ID), scene.Main.ID))["Data"]);
            Assert.All(scene.Stored<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.USER_ID == scene.Main.ID && e.SAFE_CHECK_ID == scene.Check.ID), e => Assert.Equal(70, e.SAFECHECKSTATE));

            // The main checker's form lists both checkers per row, main first, but carries only
            // the caller's own signature.
            var form = (await api.Post("BSSafeCheck/GetUserCheckInfo", SafeCheckScene.Filter(scene.Check.ID), scene.Main.ID))["Data"];
            Assert.Equal(new[] { scene.Main.ID, scene.Confirmer.ID }, form["Nav_ListSafeCheckDetail"][0]["Nav_ListCheckDetailUser"].Select(e => (Guid)e["USER_ID"]));
            Assert.Equal(scene.Main.ID, (Guid)form["Nav_ListCheckUserSign"].Single()["SUSER_ID"]);

            // Row 1 is answered with no problem and row 2 with the problem, then submitted.
            Assert.Equal("true", await scene.Answer(80, SafeCheckScene.NoProblem, scene.Problem.ID));
            // Results follow the answers: 10 for row 1, 20 for row 2.
            Assert.Equal(new int?[] { 10, 20 }, scene.Stored<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == scene.Check.ID).OrderBy(e => e.ROW_NO).Select(e => e.CHECKRESULT));
            // Each logged point prints its OPERATEPOINT, plus a dash when its ID is empty, so
            // 25,30,40- means three points in that order with only the last lacking an id.
            Assert.Equal("25,30,40-", string.Join(",", (await api.Post("BSOperateLog/OrderEntities", new { Keyword = scene.Check.ID.ToString() }))["Data"][0].Select(e => (int)e["OPERATEPOINT"] + ((Guid)e["ID"] == Guid.Empty ? "-" : ""))));
            // Submission keeps the main checker's to-do row but switches its form code to
            // BS034_VIEW.
            Assert.Equal("BS034_VIEW", api.Find<T_FM_NOTIFICATION_TASK>(scene.MainTask.ID).SOURCE_FORMCODE);
            var (record, task) = scene.ConfirmerRecord();
            // The confirmer's to-do title is built from the check name like the main one, but ends
            // in -检查确认.
            Assert.Equal("公司级综合检查记录表-检查确认", api.Find<T_FM_NOTIFICATION_TASK>(task).NOTICE_TITLE);

            var confirm = (await api.Post("BSSafeCheck/GetUserCheckInfoBS034", SafeCheckScene.Filter(record), scene.Confirmer.ID))["Data"];
            // Row 1 has an empty description, and row 2 carries the problem's DEMAND.
            Assert.Equal(new[] { "", "配电箱应上锁" }, confirm["Nav_ListSafeCheckDetail"].Select(e => (string)e["CHECKRESULT_DESCRIPTION"]));
            Assert.Equal(scene.Confirmer.ID, (Guid)confirm["Nav_ListCheckUserSign"].Single()["SUSER_ID"]);
            // The confirmer's submission is the second and last step of checking.
            Assert.Equal("true", await scene.Confirm());

            var check = scene.Stored();
            // With both checkers done, the check moves to Checkaudit and a BS034 approval at 10 is
            // linked through APPROVE_CHECKAUDIT_ID.
            Assert.Equal(STATECHECK.Checkaudit, check.STATECHECK);
            var approve = api.Find<T_PF_APPROVE>(check.APPROVE_CHECKAUDIT_ID.Value);
            Assert.Equal(("BS034", 10), (approve.FLOW_CODE, approve.STATUS));
            // Approver1, on node 1, has an open to-do whose title uses 记录表 and ends in -审批.
            Assert.Equal("公司级综合检查记录表-审批", scene.Stored<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == approve.ID && e.NOTICE_STATUS == 0).Single(e => e.USER_ID == SafeCheckScene.Approver1).NOTICE_TITLE);
            var signs = scene.Stored<T_BS_SAFE_CHECK_USERSIGN>(e => e.SAFE_CHECK_ID == check.ID);
            // Both checkers' signatures are stored on the check with their image ids.
            Assert.Equal(2, signs.Count(e => e.IMG_FILE_ID != null));
        }

        [Fact]
        public async Task ASaveKeepsResultsOpenAndASubmissionMissingAnAddressIsRefused()
        {
            var scene = new SafeCheckScene(api);
            // State 70 saves without submitting.
            Assert.Equal("true", await scene.Answer(70, SafeCheckScene.NoProblem, scene.Problem.ID));
            // Results are written even on a plain save.
            Assert.Equal(new int?[] { 10, 20 }, scene.Stored<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == scene.Check.ID).OrderBy(e => e.ROW_NO).Select(e => e.CHECKRESULT));
            // ISCHECK stays false and no confirmer record exists until submission.
            Assert.All(scene.Stored<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.USER_ID == scene.Main.ID && e.SAFE_CHECK_ID == scene.Check.ID), e => Assert.False(e.ISCHECK));
            Assert.Empty(scene.Stored<T_BS_SAFE_CHECK_RECORD>(e => e.SAFE_CHECK_ID == scene.Check.ID));

            // Submitting a problem row without an address fails, with the exception text naming
            // row 2.
            Assert.Equal("System.Exception: 请填写子项【2】的隐患地点！", await scene.Answer(80, SafeCheckScene.NoProblem, scene.Problem.ID, address: null));
            // The refused submission makes no record and leaves the main to-do open.
            Assert.Empty(scene.Stored<T_BS_SAFE_CHECK_RECORD>(e => e.SAFE_CHECK_ID == scene.Check.ID));
            Assert.Equal(0, api.Find<T_FM_NOTIFICATION_TASK>(scene.MainTask.ID).NOTICE_STATUS);
        }

        [Fact]
        public async Task AConfirmerSeesOnlyRowsTheMainCheckerHasCheckedAndCannotConfirmARecordTwice()
        {
            var scene = new SafeCheckScene(api);
            // Posts the given view as the confirmer.
            async Task<JObject> View(string route, Guid id) => await api.Post("BSSafeCheck/" + route, SafeCheckScene.Filter(id), scene.Confirmer.ID);
            // Before the main checker submits, neither view shows the confirmer any rows.
            Assert.Empty((await View("GetUserCheckInfo", scene.Check.ID))["Data"]["Nav_ListSafeCheckDetail"]);
            Assert.Empty((await View("GetUserCheckInfoBS034", scene.Check.ID))["Data"]["Nav_ListSafeCheckDetail"]);

            // Even with no problem on either row, submission still creates a record for the
            // confirmer.
            Assert.Equal("true", await scene.Answer(80, SafeCheckScene.NoProblem, SafeCheckScene.NoProblem));
            var (record, _) = scene.ConfirmerRecord();
            // Opened by record id, the BS034 view now shows both rows.
            Assert.Equal(2, (await View("GetUserCheckInfoBS034", record))["Data"]["Nav_ListSafeCheckDetail"].Count());
            Assert.Equal("true", await scene.Confirm());
            // Opening a record that is already confirmed is refused with an ErrorMessage.
            Assert.Equal("该检查确认单已经确认！", (string)(await View("GetUserCheckInfoBS034", record))["ErrorMessage"]);
        }

        [Fact]
        public async Task ResultOptionsAndTheDetailGridMergeSavedRowsWithTemplates()
        {
            // The filter sent still yields three options, each printed as CODE followed by NAME:
            // 10, 20 and 30.
            var options = await api.Post("BSSafeCheck/GetCheckResult", new { FilterGroup = new { Rules = new[] { new { Field = "DESCREPTION", Value = "隐患" } } } });
            Assert.Equal(new[] { "10未发现问题", "20隐患", "30其他" }, options["Data"].Select(e => (int)e["CODE"] + (string)e["NAME"]));

            // Lookup rows and a check with no other details; the level is inserted after the type
            // it refers to.
            var area = new T_HM_RISK_AREA { ID = Guid.NewGuid(), NAME = "一号车间" };
            var project = new T_BS_CHECK_PROJECT { ID = Guid.NewGuid(), NAME = "用电安全" };
            var category = new T_BS_CHECK_PROJECT_CATEGORY { ID = Guid.NewGuid(), NAME = "配电箱" };
            var type = new T_BS_CHECK_TYPE { ID = Guid.NewGuid() };
            var level = new T_BS_CHECK_TYPE_LEVEL { ID = Guid.NewGuid(), CHECK_TYPE_ID = type.ID };
            var check = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), NAME = "检查任务表" };
            api.Insert(area, project, category, type, check);
            api.Insert(level);
            // Two templates that differ only in CHECKPROOF, with NUM 0 and 1.
            var templates = new[] { "上锁", "接地" }.Select((proof, i) => new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), CHECK_TYPE_ID = type.ID, CHECK_TYPE_LEVEL_ID = level.ID, RISK_AREA_ID = area.ID,
                CHECK_PROJECT_ID = project.ID, CHECK_PROJECT_CATEGORY_ID = category.ID, CHECK_QUESTION_ID = SafeCheckScene.NoProblem, CHECKCONTENT = "配电箱", CHECKPROOF = proof, NUM = i }).ToArray();
            api.Insert(templates);
            // A saved detail for the first template, with result 20.
            api.Insert(new T_BS_SAFE_CHECK_DETAIL { ID = Guid.NewGuid(), SAFE_CHECK_ID = check.ID, ROW_NO = 1, CHECK_MAIN_ID = templates[0].ID, RISK_AREA_ID = area.ID, CHECK_PROJECT_ID = project.ID,
                CHECK_PROJECT_CATEGORY_ID = category.ID, CHECKCONTENT = "配电箱", CHECKPROOF = "上锁", CHECKRESULT = 20 });

            // Parameter1, 2, 4, 5 and 6 carry category, type, level, area and project, and Keyword
            // carries the check id.
            var grid = await api.Post("BSSafeCheck/OrderPagedSafeCheckDetail", new { FilterGroup = new { Rules = new object[] {
                new { Field = "Parameter1", Value = category.ID.ToString() }, new { Field = "Parameter2", Value = type.ID.ToString() }, new { Field = "Parameter4", Value = level.ID.ToString() },
                new { Field = "Parameter5", Value = area.ID.ToString() }, new { Field = "Parameter6", Value = project.ID.ToString() }, new { Field = "Keyword", Value = check.ID.ToString() } } } });
            // The saved row shows its result (上锁20), while the template without a saved row has a
            // null result that prints as nothing (接地).
            Assert.Equal(new[] { "上锁20", "接地" }, grid["Data"].Select(e => (string)e["CHECKPROOF"] + (int?)e["CHECKRESULT"]));
        }

        [Fact]
        public async Task ContractorRecordsAreAddedForEveryCheckerAndAnEmptyListIsRefused()
        {
            var scene = new SafeCheckScene(api);
            var area = new T_HM_RISK_AREA { ID = Guid.NewGuid(), NAME = "二号车间" };
            var project = new T_BS_CHECK_PROJECT { ID = Guid.NewGuid(), NAME = "用电安全" };
            var category = new T_BS_CHECK_PROJECT_CATEGORY { ID = Guid.NewGuid(), NAME = "电缆" };
            api.Insert(area, project, category);
            // Each record row has a question level, a description, a demand and an address.
            object Row(int level, string text) => new { CHECK_PROJECT_ID = project.ID, CHECK_PROJECT_CATEGORY_ID = category.ID, QUESTION_LEVEL = level, DESCREPTION = text, DEMAND = "整改", ADDRESS = "北侧" };
            // ROW_NO 2 is sent even though the scene already holds rows 1 and 2.
            var body = new { SAFE_CHECK_ID = scene.Check.ID, ORG_ID = ApiFactory.OrgId, CHECKCONTENT = "外聘专家检查", CHECKOBJECT = 10, RISK_AREA_ID = area.ID, ROW_NO = 2,
                Nav_ListCheckDetail = new[] { Row(10, "电缆破损"), Row(20, "标识缺失") },
                Nav_ListUserCheck = new[] { new { USER_ID = scene.Main.ID, ISMAINCHECK = true }, new { USER_ID = scene.Confirmer.ID, ISMAINCHECK = false } } };
            Assert.True((bool)(await api.Post("BSSafeCheck/AddCheckRecord", body))["Data"]);

            // The two records become rows 3 and 4 after the scene's two, both with result 20.
            // SERIOUS_RISK is Yes for the level-10 row and No for the level-20 row.
            var added = scene.Stored<T_BS_SAFE_CHECK_DETAIL>(e => e.SAFE_CHECK_ID == scene.Check.ID && e.CHECKCONTENT == "外聘专家检查").OrderBy(e => e.ROW_NO).ToList();
            Assert.Equal(new[] { "3:20:Yes", "4:20:No" }, added.Select(e => $"{e.ROW_NO}:{e.CHECKRESULT}:{e.SERIOUS_RISK}"));
            var ids = added.Select(e => e.ID).ToList();
            // Each added row gets both checkers: 2 rows times 2 users makes 4.
            Assert.Equal(4, scene.Stored<T_BS_SAFE_CHECK_DETAIL_USER>(e => ids.Contains(e.SAFE_CHECK_DETAIL_ID) && e.SAFE_CHECK_ID == scene.Check.ID).Count);
            // Templates made from the records are stored as NotEnabled.
            Assert.All(scene.Stored<T_BS_CHECK_MAIN>(e => e.CHECKCONTENT == "外聘专家检查"), e => Assert.Equal((int)BSEnableStatusEnum.NotEnabled, e.ENABLE_STATUS));
            // The new area is attached to the check exactly once.
            Assert.Single(scene.Stored<T_BS_SAFE_CHECK_RISK_AREA>(e => e.SAFE_CHECK_ID == scene.Check.ID && e.RISK_AREA_ID == area.ID));

            // An empty record list is refused with an ErrorMessage.
            var empty = await api.Post("BSSafeCheck/AddCheckRecord", new { SAFE_CHECK_ID = scene.Check.ID, Nav_ListCheckDetail = new object[0] });
            Assert.Equal("请添加检查记录后再提交！", (string)empty["ErrorMessage"]);
        }
    }
}

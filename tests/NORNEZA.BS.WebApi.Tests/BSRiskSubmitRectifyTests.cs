/*
 * Covers a hazard from the point where the checker's confirmation is due, through rectification
 * and two-stage acceptance, to its BS043 approval. RectifyScene writes the starting records
 * straight into the store and wraps each API step (Accept, Assign, Record, Check), so a test can
 * call the steps in process order. ToApproval runs that whole path for both hazards. Deals finds
 * deal rows only once a confirmation step has created them, and Record needs the implementer that
 * Assign names. Each test builds its own scene with fresh IDs on the shared ApiFactory and checks
 * stored states, logs and to-dos after each call.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Migrations;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// Two hazards of one report as J19 leaves them: the responsible person has confirmed the notice (state 17,
    /// ISDEALUSERCHECK) and the checker has a confirmation to-do. The responsible person and the checker keep a
    /// signature file; the rectification approval BS043 has one approver. Used by the J20 and J21 tests.
    /// </summary>
    public class RectifyScene
    {
        /// <summary>
        /// A fixed id, so every scene on one factory shares the same BS043 approver.
        /// </summary>
        public static readonly Guid Approver = new("A4300000-0000-0000-0000-000000000001");

        private readonly ApiFactory api;

        public T_FM_DEPARTMENT Department { get; } = new() { ID = Guid.NewGuid(), NAME = "生产部", ORG_ID = ApiFactory.OrgId };
        public T_FM_USER Reporter { get; }
        public T_FM_USER Deal { get; }
        public T_FM_USER Actual { get; }
        public T_FM_USER Checker { get; }
        public T_BS_RISK_SUBMIT Submit { get; }
        public T_BS_RISK_SUBMIT_NOTICE_PERSON Person { get; }
        public T_BS_RISK_SUBMIT_CONTENT[] Items { get; }
        public T_FM_NOTIFICATION_TASK CheckerTask { get; }
        public T_BS_RISK_REASON Reason { get; } = new() { ID = Guid.NewGuid(), ORG_ID = ApiFactory.OrgId };
        public T_PF_IMG_FILE Before { get; }
        public T_PF_IMG_FILE After { get; }

        /// <param name="withActual">the notice already names the implementer (Actual), as NoticePerson FullUpdate does</param>
        public RectifyScene(ApiFactory api, string name, bool withActual = false)
        {
            this.api = api;
            // Only the first scene on a factory inserts the approver and its one-step BS043
            // template; later scenes find the user and skip both inserts.
            if (api.Find<T_FM_USER>(Approver) == null)
            {
                api.Insert(User(Approver, "审批人", null));
                api.Insert(new T_PF_APPROVE_TEMP_DETAIL { ID = Guid.NewGuid(), CODE = "BS043", NAME = "安全员审核", NUM = 1, DEFAULT_APPROVE_USER_ID = Approver });
            }
            Reporter = User(Guid.NewGuid(), "上报人", Department.ID);
            Deal = User(Guid.NewGuid(), "责任人", Department.ID);
            Actual = User(Guid.NewGuid(), "落实人", Department.ID);
            Checker = User(Guid.NewGuid(), "验收人", Department.ID);
            api.Insert(Department, Reporter, Deal, Actual, Checker, Reason);
            // Four files with one image each: images 0 and 1 become the before and after photos,
            // and images 2 and 3 become the signatures of Deal and Checker.
            var files = new[] { 1, 2, 3, 4 }.Select(_ => new T_PF_FILE { ID = Guid.NewGuid() }).ToArray();
            var images = files.Select(e => new T_PF_IMG_FILE { ID = Guid.NewGuid(), FILE_ID = e.ID }).ToArray();
            api.Insert(files);
            api.Insert(images);
            (Before, After) = (images[0], images[1]);
            api.Insert(new T_FM_USER_SIGN_FILE { ID = Guid.NewGuid(), USER_ID = Deal.ID, IMG_FILE_ID = images[2].ID },
                new T_FM_USER_SIGN_FILE { ID = Guid.NewGuid(), USER_ID = Checker.ID, IMG_FILE_ID = images[3].ID });
            // CODE is built from the name's length; for example, "配电柜未接地" has 6 characters and
            // gives "YHSB6". The submit starts at 处理中, which the first test expects to stay until
            // both hazards end.
            Submit = new() { ID = Guid.NewGuid(), CODE = "YHSB" + name.Length, NAME = name + "上报", SUBMIT_STATUS = (int)BS_RISK_SubmitStatus.处理中, SUBMIT_TYPE = (int)SUBMIT_TYPE.隐患整改,
                USER_ID = Reporter.ID, DEPARTMENT_ID = Department.ID, CREATER_ID = Reporter.ID, ORG_ID = ApiFactory.OrgId };
            // The notice is inserted but not kept in a property; the hazards refer to it through
            // RISK_SUBMIT_NOTICE_ID.
            var notice = new T_BS_RISK_SUBMIT_NOTICE { ID = Guid.NewGuid(), NAME = Submit.NAME, RISK_SUBMIT_ID = Submit.ID, NOTICETIME = DateTime.Now, RiskContentState = (int)RiskContentState.已开启, ORG_ID = ApiFactory.OrgId };
            // The person is already at 提交, as J19 leaves it after sending.
            Person = new() { ID = Guid.NewGuid(), NAME = "隐患整改通知：" + name, RISK_SUBMIT_ID = Submit.ID, USER_ID = Deal.ID, OPERATETYPE = OperateType.提交, ORG_ID = ApiFactory.OrgId };
            // Two hazards named name + "一" and name + "二", with ITEM 1 and 2 and CODE YH0 and YH1.
            // Both sit at AwaitingVerification with ISDEALUSERCHECK set. The deadline is today
            // plus 10 days minus one second, which is 23:59:59 on the ninth day.
            Items = new[] { "一", "二" }.Select((n, i) => new T_BS_RISK_SUBMIT_CONTENT
            {
                ID = Guid.NewGuid(), CODE = "YH" + i, NAME = "隐患整改通知：" + name + n, ITEM = i + 1, RISK_SUBMIT_ID = Submit.ID, RISK_SUBMIT_NOTICE_ID = notice.ID,
                RISK_SUBMIT_NOTICE_PERSON_ID = Person.ID, CHECKCONTENT = "配电设施", DESCREPTION = name + n, QUESTION_LEVEL = 20, USER_ID = Reporter.ID, DEPARTMENT_ID = Department.ID,
                DEAL_USER_ID = Deal.ID, ACTUAL_DEAL_USER_ID = withActual ? Actual.ID : null, CHECK_USER_ID = Checker.ID, LastDateUser = DateTime.Today.AddDays(10).AddSeconds(-1),
                ISDEALUSERCHECK = true, RiskContentState = (int)RiskContentState.AwaitingVerification, CREATER_ID = Reporter.ID, ORG_ID = ApiFactory.OrgId,
            }).ToArray();
            // The checker's open confirmation to-do on the person; Accept and the CheckerCheck
            // calls pass its ID as Parameter1.
            CheckerTask = new() { ID = Guid.NewGuid(), NOTICE_TITLE = "验收人确认：" + name, USER_ID = Checker.ID, USER_NAME = Checker.NAME, SOURCE_DATA_ID = Person.ID, SOURCE_FORMCODE = "BS042_SHOWPRINT",
                TASK_STARTDT = DateTime.Today, TASK_DT = DateTime.Today, TASK_ENDDT = DateTime.Today.AddDays(3), ORG_ID = ApiFactory.OrgId };
            // The hazards go in after the submit, notice and person whose IDs they carry.
            api.Insert(Submit, notice, Person, CheckerTask);
            api.Insert(Items);
        }

        private static T_FM_USER User(Guid id, string name, Guid? department) => new() { ID = id, NAME = name, DEPARTMENT_ID = department, ORG_ID = ApiFactory.OrgId };

        public static bool Ok(JObject answer) => (bool)answer["IsSuccessful"];

        public static string Error(JObject answer) => (string)answer["ErrorMessage"];

        /// <summary>
        /// Re-reads the hazard from the store, because Items keeps the values as first inserted.
        /// </summary>
        public T_BS_RISK_SUBMIT_CONTENT Item(int i) => api.Find<T_BS_RISK_SUBMIT_CONTENT>(Items[i].ID);

        /// <summary>
        /// One deal row per hazard, in Items order. Single throws until a step has created the deal
        /// rows, or if a hazard has two.
        /// </summary>
        public T_BS_RISK_SUBMIT_CONTENT_DEAL[] Deals() => Items.Select(item => api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL>(e => e.RISK_SUBMIT_CONTENT_ID == item.ID).Single()).ToArray();

        /// <summary>The user's open to-do on a record with that form code.</summary>
        public Guid Task(Guid source, string formCode, Guid user) =>
            api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == source && e.SOURCE_FORMCODE == formCode && e.USER_ID == user && e.NOTICE_STATUS == 0).Single().ID;

        /// <summary>The checker confirms the notice (CheckerCheck, "10"): both have confirmed, each hazard gets its deal row.</summary>
        public Task<JObject> Accept() => api.Post("BSRiskSubmit/CheckerCheck", new { Keyword = Person.ID, Parameter1 = CheckerTask.ID, Parameter2 = "10" }, Checker.ID);

        /// <summary>The responsible person names the implementer of a hazard (UpdateActualDeal) from its "指定整改落实人" to-do, with one hazard reason.</summary>
        public async Task<JObject> Assign(int i, T_FM_USER implementer, Guid? by = null, bool withReason = true, Action<JObject> edit = null)
        {
            // Starts from the hazard as the API returns it and changes only the fields set below.
            var item = (JObject)(await api.Post("RiskSubmitContent/Get", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = Items[i].ID } } } }))["Data"];
            // The responsible person's open BS049 to-do on the hazard; it is looked up even when
            // another user posts.
            item["TaskID"] = Task(Items[i].ID, "BS049", Deal.ID);
            item["ACTUAL_DEAL_USER_ID"] = implementer.ID;
            item["Nav_UserActualDeal"] = JObject.FromObject(new { implementer.ID, implementer.NAME });
            // With withReason false the list is null, which UpdateActualDeal refuses with
            // "请选择隐患原因！".
            item["Nav_ListRiskQuestionReason"] = withReason ? JArray.FromObject(new[] { new { RISK_SUBMIT_CONTENT_ID = Items[i].ID, RISK_REASON_ID = Reason.ID } }) : null;
            // Lets a test change the body just before it is posted.
            edit?.Invoke(item);
            // Posted as Deal unless by names another user.
            return await api.Post("BSRiskSubmit/UpdateActualDeal", item, by ?? Deal.ID);
        }

        /// <summary>The implementer saves (WOPerateTypeEnum.Save) or submits the rectification record (UpdateDeal) from the "隐患整改单" to-do.</summary>
        public async Task<JObject> Record(T_BS_RISK_SUBMIT_CONTENT_DEAL deal, T_FM_USER implementer, WOPerateTypeEnum operate = WOPerateTypeEnum.Submit, bool withEnd = true)
        {
            var record = (JObject)(await api.Post("RiskSubmitContentDeal/Get", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = deal.ID } } } }))["Data"];
            // The open BS044 to-do on the deal row, if any; when there is none, the request
            // carries Guid.Empty as TaskID.
            var task = api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == deal.ID && e.SOURCE_FORMCODE == "BS044" && e.NOTICE_STATUS == 0).SingleOrDefault();
            record["TaskID"] = task?.ID ?? Guid.Empty;
            // Defaults to Submit; the tests use Save to store the record and submit it later.
            record["OPERARTETYPE"] = (int)operate;
            record["DEALDESCRIBE"] = "已整改完毕";
            // With withEnd false no end date is sent, and a submit then fails with "请填写【整改截止时间】!".
            record["ENDDATE"] = withEnd ? DateTime.Today.AddDays(5) : null;
            // Before is sent as a record photo and After as an after photo; after a return, the
            // After image shows up among the record photos.
            record["Nav_Files"] = JArray.FromObject(new[] { new { RISK_SUBMIT_CONTENT_DEAL_ID = deal.ID, IMG_FILE_ID = Before.ID } });
            record["Nav_FilesAfter"] = JArray.FromObject(new[] { new { RISK_SUBMIT_CONTENT_DEAL_ID = deal.ID, IMG_FILE_ID = After.ID } });
            return await api.Post("BSRiskSubmit/UpdateDeal", record, implementer.ID);
        }

        /// <summary>An acceptance stage (CheckDeal) from the user's "确认整改" to-do; situation 7 is complete.</summary>
        public Task<JObject> Check(T_BS_RISK_SUBMIT_CONTENT_DEAL deal, T_FM_USER user, int situation, string opinion = null)
        {
            // The user's open BS044_CHECK to-do on the deal row, or Guid.Empty when there is none,
            // for example when a user who may not accept makes the call.
            var task = api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == deal.ID && e.SOURCE_FORMCODE == "BS044_CHECK" && e.USER_ID == user.ID && e.NOTICE_STATUS == 0).SingleOrDefault();
            // situation is sent as a string, and opinion goes in Parameter3 and may be null.
            return api.Post("BSRiskSubmit/CheckDeal", new { Keyword = deal.ID, Parameter1 = task?.ID ?? Guid.Empty, Parameter2 = situation.ToString(), Parameter3 = opinion }, user.ID);
        }

        /// <summary>Both hazards rectified by the responsible person himself, accepted in both stages: their BS043 approvals run.</summary>
        public async Task<T_BS_RISK_SUBMIT_CONTENT_DEAL[]> ToApproval()
        {
            // Accept comes first, so the deal rows exist before Deals is read.
            await Accept();
            await Assign(0, Deal);
            await Assign(1, Deal);
            // Both stages for each hazard, the responsible person first and the checker second,
            // both with situation 7.
            foreach (var deal in Deals())
            {
                await Record(deal, Deal);
                await Check(deal, Deal, 7);
                await Check(deal, Checker, 7, "合格");
            }
            // Read again, so the returned rows carry the APPROVE_ID set by the acceptance.
            return Deals();
        }
    }

    /// <summary>
    /// J20: a hazard is rectified, signed, accepted in two stages and its approval (BS043) agreed or returned.
    /// </summary>
    public class BSRiskSubmitRectifyTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSRiskSubmitRectifyTests(ApiFactory api)
        {
            this.api = api;
        }

        private static bool Ok(JObject answer) => RectifyScene.Ok(answer);

        private static string Error(JObject answer) => RectifyScene.Error(answer);

        [Fact]
        public async Task RectifiedHazardsAcceptedInTwoStagesAndApprovedArchiveTheReportAndLeaveNoToDoOpen()
        {
            var scene = new RectifyScene(api, "配电柜未接地");
            // The checker's confirmation opens both rectifications.
            Assert.True(Ok(await scene.Accept()));
            // An implementer who is also the checker is refused.
            Assert.Equal("整改落实人和验收人不能是同一个人！", Error(await scene.Assign(0, scene.Checker)));
            Assert.True(Ok(await scene.Assign(0, scene.Actual)));
            // Hazard 0 goes to Actual, and hazard 1 to the responsible person himself.
            Assert.True(Ok(await scene.Assign(1, scene.Deal)));
            // Naming the implementer moves the hazard to YHQR.
            Assert.Equal(RiskContentState.YHQR, (RiskContentState)scene.Item(0).RiskContentState);
            // Actual confirms from his BS042_ACTUALCHECK to-do on the person.
            Assert.True(Ok(await api.Post("BSRiskSubmit/UpdateActualDealRecord", new { Keyword = scene.Person.ID, Parameter1 = scene.Task(scene.Person.ID, "BS042_ACTUALCHECK", scene.Actual.ID) }, scene.Actual.ID)));
            Assert.True(Ok(await api.Get("BSRiskSubmit/Record?id=" + scene.Items[0].ID, scene.Actual.ID)));

            var deals = scene.Deals();
            // Deals keeps Items order, so deal 0 pairs with Actual and deal 1 with Deal, as
            // assigned above.
            foreach (var (deal, implementer) in deals.Zip(new[] { scene.Actual, scene.Deal }))
            {
                // Both hazards reach EXAMINE before their record is submitted.
                Assert.Equal(RiskContentState.EXAMINE, (RiskContentState)api.Find<T_BS_RISK_SUBMIT_CONTENT>(deal.RISK_SUBMIT_CONTENT_ID.Value).RiskContentState);
                Assert.True(Ok(await scene.Record(deal, implementer)));
                Assert.True(Ok(await scene.Check(deal, scene.Deal, 7)));
                // The responsible person's stage moves the hazard to WaittingVerify; the checker's
                // stage follows.
                Assert.Equal(RiskContentState.WaittingVerify, (RiskContentState)api.Find<T_BS_RISK_SUBMIT_CONTENT>(deal.RISK_SUBMIT_CONTENT_ID.Value).RiskContentState);
                Assert.True(Ok(await scene.Check(deal, scene.Checker, 7, "验收合格")));
            }
            Assert.All(new[] { 0, 1 }, i => Assert.Equal(RiskContentState.CheckOver, (RiskContentState)scene.Item(i).RiskContentState));
            var approvals = scene.Deals().Select(e => api.Find<T_PF_APPROVE>(e.APPROVE_ID.Value)).ToArray();
            // With both stages done, each deal has an approval of flow BS043 at status 10.
            Assert.All(approvals, e => Assert.Equal(("BS043", 10), (e.FLOW_CODE, e.STATUS)));

            // DealEnd checks that the caller is the approver of the current node.
            Assert.Equal("当前用户不是该节点的审批人", Error(await api.Get("BSRiskSubmit/DealEnd?id=" + deals[0].ID, scene.Checker.ID)));
            Assert.True(Ok(await api.Get("BSRiskSubmit/DealEnd?id=" + deals[0].ID, RectifyScene.Approver)));
            Assert.Equal(RiskContentState.整改结束, (RiskContentState)scene.Item(0).RiskContentState);
            // With one hazard ended and the other still in approval, the report stays at 处理中.
            Assert.Equal((int)BS_RISK_SubmitStatus.处理中, api.Find<T_BS_RISK_SUBMIT>(scene.Submit.ID).SUBMIT_STATUS);
            // The second approval goes through DealEndNew with STATUS 20.
            Assert.True(Ok(await api.Post("BSRiskSubmit/DealEndNew", new { approvals[1].ID, approvals[1].DATA_ID, STATUS = 20 }, RectifyScene.Approver)));

            Assert.Equal(RiskContentState.整改结束, (RiskContentState)scene.Item(1).RiskContentState);
            var submit = api.Find<T_BS_RISK_SUBMIT>(scene.Submit.ID);
            // With both hazards ended, the report ends and ISORDEREND is set.
            Assert.Equal(((int)BS_RISK_SubmitStatus.END, true), (submit.SUBMIT_STATUS, submit.ISORDEREND));
            // There is one content-end log per hazard.
            Assert.Equal(2, api.Rows<T_BS_OPERATE_LOG>(e => e.DATA_ID == scene.Submit.ID && e.OPERATEPOINT == OPERATEPOINT_Enums.RISKSUBMIT_CONTENT_END).Count);
            var users = new[] { scene.Deal.ID, scene.Actual.ID, scene.Checker.ID };
            var dealIds = deals.Select(e => (Guid?)e.ID).ToArray();
            // No open to-do is left for the three users or on either deal row.
            Assert.Empty(api.Rows<T_FM_NOTIFICATION_TASK>(e => e.NOTICE_STATUS == 0 && (users.Contains(e.USER_ID) || dealIds.Contains(e.MASTER_ID))));

            // Each acceptance stage is signed with the signer's signature image; the record shows the signature files.
            var signs = api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN>(e => e.SUBMIT_CONTENT_DEAL_ID == deals[0].ID);
            // Deal 0 has exactly one sign row each for the responsible person and for the checker.
            Assert.Equal(new[] { scene.Checker.ID, scene.Deal.ID }.OrderBy(e => e), signs.Select(e => e.SUSER_ID).OrderBy(e => e));
            var record = (await api.Post("BSRiskSubmitContentDeal/GetAll", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = deals[0].ID } } },
                Include = new[] { "Nav_UserDeal.Nav_UserSignFiles", "Nav_UserCheck.Nav_UserSignFiles", "Nav_FilesAfter" } }))["Data"];
            // The record shows This_Completed, the checker's opinion, one signature file of the
            // checker and the single after photo.
            Assert.Equal(((int)DealSituation.This_Completed, "验收合格", 1, 1), ((int)record["DEALSITUATION"], (string)record["CHECKOPINION"], record["Nav_UserCheck"]["Nav_UserSignFiles"].Count(), record["Nav_FilesAfter"].Count()));
        }

        [Fact]
        public async Task AReturnedApprovalSendsTheRecordBackToTheImplementerWhoseRedoIsApprovedThroughDealBack()
        {
            var scene = new RectifyScene(api, "灭火器过期");
            // Runs both hazards up to their approvals and takes hazard 0.
            var deal = (await scene.ToApproval())[0];
            var approval = api.Find<T_PF_APPROVE>(deal.APPROVE_ID.Value);

            // A return without DATA_ID fails with "获取驳回信息失败！".
            Assert.Equal("获取驳回信息失败！", Error(await api.Post("BSRiskSubmit/DealEndNew", new { approval.ID, STATUS = 0 }, RectifyScene.Approver)));
            // STATUS 0 returns the approval.
            Assert.True(Ok(await api.Post("BSRiskSubmit/DealEndNew", new { approval.ID, approval.DATA_ID, STATUS = 0 }, RectifyScene.Approver)));

            Assert.Equal(0, api.Find<T_PF_APPROVE>(approval.ID).STATUS);
            var stored = api.Find<T_BS_RISK_SUBMIT_CONTENT_DEAL>(deal.ID);
            // The return sets the deal to Reject, clears both sign flags and clears the check
            // time.
            Assert.Equal(((int)DealSituation.Reject, false, false, (DateTime?)null), (stored.DEALSITUATION, stored.ISDEALSIGN, stored.ISCHECKSIGN, stored.CHCECKTIME));
            Assert.Equal(RiskContentState.ReturnToRectify, (RiskContentState)scene.Item(0).RiskContentState);
            // The approval's own to-dos are closed.
            Assert.Empty(api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == approval.ID && e.NOTICE_STATUS == 0));
            // The redo to-do carries the title of the finished record to-do; the after-photos became record photos.
            var redo = api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == deal.ID && e.NOTICE_STATUS == 0).Single();
            // The redo to-do goes to Deal as BS044 with the prefix "(驳回)", unlike the "【驳回】"
            // prefix that a refused acceptance uses in the next test.
            Assert.Equal(("(驳回)隐患整改单：灭火器过期一", scene.Deal.ID, "BS044"), (redo.NOTICE_TITLE, redo.USER_ID, redo.SOURCE_FORMCODE));
            Assert.Empty(api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == deal.ID));
            Assert.Contains(api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == deal.ID), e => e.IMG_FILE_ID == scene.After.ID);

            // Record picks up the redo to-do as the open BS044 to-do.
            Assert.True(Ok(await scene.Record(deal, scene.Deal)));
            Assert.True(Ok(await scene.Check(deal, scene.Deal, 7)));
            Assert.True(Ok(await scene.Check(deal, scene.Checker, 7)));
            // The redo's acceptance opens a new approval instead of reusing the returned one.
            var again = api.Find<T_BS_RISK_SUBMIT_CONTENT_DEAL>(deal.ID).APPROVE_ID.Value;
            Assert.NotEqual(approval.ID, again);
            // DealBack with STATUS 20 agrees the new approval and ends the hazard.
            Assert.True(Ok(await api.Post("BSRiskSubmit/DealBack", new { ID = again, STATUS = 20 }, RectifyScene.Approver)));
            Assert.Equal(RiskContentState.整改结束, (RiskContentState)scene.Item(0).RiskContentState);
        }

        [Fact]
        public async Task AnAcceptanceStageThatFindsTheWorkUnfinishedSendsItBackWithTheOpinionAndTheRefuserLogged()
        {
            var scene = new RectifyScene(api, "护栏缺失");
            // The responsible person is implementer of both hazards, so he submits both records
            // himself.
            await scene.Accept();
            await scene.Assign(0, scene.Deal);
            await scene.Assign(1, scene.Deal);
            var deals = scene.Deals();
            foreach (var deal in deals)
                await scene.Record(deal, scene.Deal);

            // Situation 5 needs an opinion.
            Assert.Equal("请填写【未完成】验收意见!", Error(await scene.Check(deals[0], scene.Deal, 5)));
            // Situation 4 is not one of the accepted completion choices.
            Assert.Equal("请选择完成情况【未完成、部分完成、已完成】!", Error(await scene.Check(deals[0], scene.Deal, 4)));
            // The checker may not take the first stage.
            Assert.Equal("只有整改责任人才能验收！", Error(await scene.Check(deals[0], scene.Checker, 7)));
            // Hazard 0 is refused in the first stage, with an opinion.
            Assert.True(Ok(await scene.Check(deals[0], scene.Deal, 6, "仍缺两段护栏")));
            // Hazard 1 passes the first stage, so a repeat first-stage call by Deal is refused
            // next.
            Assert.True(Ok(await scene.Check(deals[1], scene.Deal, 7)));
            Assert.Equal("只有验收人才能验收！", Error(await scene.Check(deals[1], scene.Deal, 7)));
            // The checker refuses hazard 1 in the second stage.
            Assert.True(Ok(await scene.Check(deals[1], scene.Checker, 5, "未见整改后照片")));

            var stored = scene.Deals();
            // The first stage's opinion is kept in DEALOPINION and the second stage's in
            // CHECKOPINION.
            Assert.Equal(("仍缺两段护栏", "未见整改后照片"), (stored[0].DEALOPINION, stored[1].CHECKOPINION));
            Assert.All(new[] { 0, 1 }, i => Assert.Equal(RiskContentState.ReturnToRectify, (RiskContentState)scene.Item(i).RiskContentState));
            // The responsible person's refusal and the checker's are logged apart.
            var refusals = api.Rows<T_BS_OPERATE_LOG>(e => e.DATA_ID == scene.Submit.ID && (e.OPERATEPOINT == OPERATEPOINT_Enums.RELEASE_RISK_INSPECT_NO || e.OPERATEPOINT == OPERATEPOINT_Enums.CHECK_REJECT));
            // The expected pairs rely on RELEASE_RISK_INSPECT_NO sorting before CHECK_REJECT,
            // because the logs are ordered by OPERATEPOINT.
            Assert.Equal(new[] { (scene.Items[0].ID, OPERATEPOINT_Enums.RELEASE_RISK_INSPECT_NO), (scene.Items[1].ID, OPERATEPOINT_Enums.CHECK_REJECT) },
                refusals.OrderBy(e => e.OPERATEPOINT).Select(e => (e.DATA_ID_SUB.Value, e.OPERATEPOINT)));
            var redo = api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == deals[0].ID && e.NOTICE_STATUS == 0).Single();
            Assert.Equal(("【驳回】隐患整改单：护栏缺失一", "BS044"), (redo.NOTICE_TITLE, redo.SOURCE_FORMCODE));
            Assert.Empty(api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == deals[0].ID));
            // After the refusal there are two record photos: the original Before and the After
            // image moved over.
            Assert.Equal(2, api.Rows<T_BS_RISK_SUBMIT_CONTENT_DEAL_FILE>(e => e.RISK_SUBMIT_CONTENT_DEAL_ID == deals[0].ID).Count);
            // The record may be saved again from ReturnToRectify.
            Assert.True(Ok(await scene.Record(deals[0], scene.Deal, WOPerateTypeEnum.Save)));
        }

        [Fact]
        public async Task TheImplementerIsNamedByTheResponsiblePersonAndRecordsUntilSigningBegins()
        {
            var scene = new RectifyScene(api, "警示标识缺失");
            await scene.Accept();
            // Only the responsible person may name the implementer; here Actual posts.
            Assert.Equal("只有整改责任人才可以指定整改落实人！", Error(await scene.Assign(0, scene.Actual, scene.Actual.ID)));
            // At least one hazard reason is required.
            Assert.Equal("请选择隐患原因！", Error(await scene.Assign(0, scene.Actual, withReason: false)));
            // Captured while the to-do is open, because the successful Assign below closes it.
            var named = scene.Task(scene.Items[0].ID, "BS049", scene.Deal.ID);
            // The stored state decides the step; other fields of the body are not saved.
            Assert.True(Ok(await scene.Assign(0, scene.Actual, edit: e => { e["RiskContentState"] = (int)RiskContentState.EXAMINE; e["DESCREPTION"] = "已改"; })));
            // Items[0] still holds the inserted DESCREPTION, so equality shows that the stored
            // value was not changed.
            Assert.Equal((RiskContentState.YHQR, scene.Items[0].DESCREPTION), ((RiskContentState)scene.Item(0).RiskContentState, scene.Item(0).DESCREPTION));
            var task = api.Find<T_FM_NOTIFICATION_TASK>(named);
            // The BS049 to-do is closed, switched to BS049_SHOWPRINT, and marks Deal as its
            // modifier.
            Assert.Equal((1, "BS049_SHOWPRINT", (Guid?)scene.Deal.ID), (task.NOTICE_STATUS, task.SOURCE_FORMCODE, task.MODIFIER_ID));
            // One reason row is stored for hazard 0.
            Assert.Single(api.Rows<T_BS_RISK_SUBMIT_CONTENT_REASON>(e => e.RISK_SUBMIT_CONTENT_ID == scene.Items[0].ID));

            var deal = scene.Deals()[0];
            // The record belongs to the named implementer, so Deal is refused.
            Assert.Equal("只有整改落实人才有权限操整改记录单！", Error(await scene.Record(deal, scene.Deal)));
            // Actual confirms from his BS042_ACTUALCHECK to-do; the BS044 to-do read next is his.
            Assert.True(Ok(await api.Post("BSRiskSubmit/UpdateActualDealRecord", new { Keyword = scene.Person.ID, Parameter1 = scene.Task(scene.Person.ID, "BS042_ACTUALCHECK", scene.Actual.ID) }, scene.Actual.ID)));
            // Captured before the submit, which changes its form code so that Task would no longer
            // find it.
            var recordTask = scene.Task(deal.ID, "BS044", scene.Actual.ID);
            Assert.True(Ok(await scene.Record(deal, scene.Actual, WOPerateTypeEnum.Save)));
            // Saving moves the hazard to WAITWARNINGSIGN and marks the deal Dealed.
            Assert.Equal((RiskContentState.WAITWARNINGSIGN, (int)DealSituation.Dealed), ((RiskContentState)scene.Item(0).RiskContentState, scene.Deals()[0].DEALSITUATION));
            // A submit without an end date is refused, even after a save.
            Assert.Equal("请填写【整改截止时间】!", Error(await scene.Record(deal, scene.Actual, withEnd: false)));
            Assert.True(Ok(await scene.Record(deal, scene.Actual)));

            // The submit moves the hazard to WaittingVerification and opens the responsible
            // person's BS044_CHECK to-do.
            Assert.Equal(RiskContentState.WaittingVerification, (RiskContentState)scene.Item(0).RiskContentState);
            Assert.Equal("BS044_SHOWPRINT", api.Find<T_FM_NOTIFICATION_TASK>(recordTask).SOURCE_FORMCODE);
            Assert.Equal("责任人确认整改：警示标识缺失一", api.Find<T_FM_NOTIFICATION_TASK>(scene.Task(deal.ID, "BS044_CHECK", scene.Deal.ID)).NOTICE_TITLE);
            // After the submit, both a save and a second submit are refused, each with its own
            // message.
            Assert.Equal("该隐患已经进入之后流程【待整改责任人确认】，操作失败!", Error(await scene.Record(deal, scene.Actual, WOPerateTypeEnum.Save)));
            Assert.Equal("该整改单已经在签字阶段，操作失败!", Error(await scene.Record(deal, scene.Actual)));
        }

        [Fact]
        public async Task TheCheckersConfirmationKeepsItsReasonOrHandsTheHazardsToTheNamedImplementer()
        {
            var scene = new RectifyScene(api, "通道堵塞");
            // Builds a CheckerCheck body for a decision and an optional reason.
            object Decision(string decision, string reason) => new { Keyword = scene.Person.ID, Parameter1 = scene.CheckerTask.ID, Parameter2 = decision, Parameter3 = reason, OrgId = ApiFactory.OrgId };
            // Only the checker may post CheckerCheck.
            Assert.Equal("只有验收人才能验收！", Error(await api.Post("BSRiskSubmit/CheckerCheck", Decision("10", null), scene.Deal.ID)));
            // Decision "20" is a rejection and needs a reason.
            Assert.Equal("请填写驳回意见！", Error(await api.Post("BSRiskSubmit/CheckerCheck", Decision("20", null), scene.Checker.ID)));
            Assert.True(Ok(await api.Post("BSRiskSubmit/CheckerCheck", Decision("20", "整改期限过短"), scene.Checker.ID)));
            // The rejection sets both hazards back to 已开启 and stores the reason on each.
            Assert.All(new[] { 0, 1 }, i => Assert.Equal(((int?)RiskContentState.已开启, "整改期限过短"), (scene.Item(i).RiskContentState, scene.Item(i).CHECK_USER_REFUSED_REASON)));
            // The reporter gets one BS042 to-do per hazard.
            Assert.Equal(2, api.Rows<T_FM_NOTIFICATION_TASK>(e => e.USER_ID == scene.Reporter.ID && e.SOURCE_FORMCODE == "BS042" && e.NOTICE_STATUS == 0).Count);

            // The older acceptance route keeps the checker's remark as well.
            Assert.True(Ok(await api.Post("BSRiskSubmit/CheckerCheckOld", Decision("10", "月底前完成"), scene.Checker.ID)));
            // On the old route, "10" with a remark moves both hazards to AwaitingVerification,
            // sets ISCHECKERCHECK and stores the remark in CHECK_USER_REFUSED_REASON.
            Assert.All(new[] { 0, 1 }, i => Assert.Equal(((int?)RiskContentState.AwaitingVerification, true, "月底前完成"), (scene.Item(i).RiskContentState, scene.Item(i).ISCHECKERCHECK, scene.Item(i).CHECK_USER_REFUSED_REASON)));
            // The person's OPERATETYPE becomes Accept.
            Assert.Equal(OperateType.Accept, api.Find<T_BS_RISK_SUBMIT_NOTICE_PERSON>(scene.Person.ID).OPERATETYPE);
            // The responsible person receives a BS042_SHOWPRINT to-do with this title.
            Assert.Equal("整改责任人确认：通道堵塞", api.Find<T_FM_NOTIFICATION_TASK>(scene.Task(scene.Person.ID, "BS042_SHOWPRINT", scene.Deal.ID)).NOTICE_TITLE);

            // A notice that already names the implementer goes straight to him.
            var named = new RectifyScene(api, "电线裸露", withActual: true);
            // CheckerCheckToActual is posted without any decision parameter.
            Assert.True(Ok(await api.Post("BSRiskSubmit/CheckerCheckToActual", new { Keyword = named.Person.ID, Parameter1 = named.CheckerTask.ID }, named.Checker.ID)));
            Assert.All(new[] { 0, 1 }, i => Assert.Equal(RiskContentState.YHQR, (RiskContentState)named.Item(i).RiskContentState));
            // Each hazard gets a deal row at 整改未落实 that carries Actual as implementer.
            Assert.All(named.Deals(), e => Assert.Equal(((int)DealSituation.整改未落实, named.Actual.ID), (e.DEALSITUATION, e.ACTUAL_DEAL_USER_ID.Value)));
            Assert.Equal("整改落实人确认：电线裸露", api.Find<T_FM_NOTIFICATION_TASK>(named.Task(named.Person.ID, "BS042_ACTUALCHECK", named.Actual.ID)).NOTICE_TITLE);
            // The checker's to-do is closed.
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(named.CheckerTask.ID).NOTICE_STATUS);

            // A responsible person who is himself the implementer of both hazards starts each rectification at once.
            var self = new RectifyScene(api, "消防栓损坏");
            using (var scope = api.Services.CreateScope())
            {
                // Writes straight to the database, outside the API, through a scope of the
                // factory's services.
                var db = scope.ServiceProvider.GetRequiredService<MigrationContext>();
                // UpdateRange marks every property of the changed Items objects as modified, so
                // the whole rows are written back.
                db.UpdateRange(self.Items.Select(e => { e.ACTUAL_DEAL_USER_ID = self.Deal.ID; return e; }));
                db.SaveChanges();
            }
            Assert.True(Ok(await api.Post("BSRiskSubmit/CheckerCheckToActual", new { Keyword = self.Person.ID, Parameter1 = self.CheckerTask.ID }, self.Checker.ID)));
            // Pairs each hazard's raw state number with the form code of the single open to-do on
            // its deal; Deals and Item(i) both follow Items order, so index i matches a deal with
            // its hazard.
            Assert.Equal(new[] { "30:BS044", "30:BS044" }, self.Deals().Select((deal, i) => self.Item(i).RiskContentState + ":" + api.Rows<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == deal.ID && e.NOTICE_STATUS == 0).Single().SOURCE_FORMCODE));
        }
    }
}

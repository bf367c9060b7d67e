/*
 * Drives the check-audit flow through the web API and checks what ends up stored. Each test builds
 * a SafeCheckScene and brings it to audit with ToAudit, giving one answer per row. It then calls
 * BSSafeCheck endpoints as named approvers and reads back the check, its T_PF_APPROVE row,
 * notification tasks and operate logs. Approver1 must act before Approver2, and only the last node
 * sets the final state. The class shares one ApiFactory fixture, so every query filters by this
 * scene's check or approval ID and never counts rows left by other tests.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J14: the check's audit (approval BS034) is approved to the end, or returned to the checkers.
    /// </summary>
    public class BSSafeCheckAuditTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// One ApiFactory instance is shared by every test in the class through IClassFixture, so
        /// data inserted by one test stays visible to the others.
        /// </summary>
        private readonly ApiFactory api;

        public BSSafeCheckAuditTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// Reads the approval that the stored check points to through APPROVE_CHECKAUDIT_ID. The
        /// .Value throws while the check has no audit, so call this only after ToAudit.
        /// </summary>
        private T_PF_APPROVE Approval(SafeCheckScene scene) => api.Find<T_PF_APPROVE>(scene.Stored().APPROVE_CHECKAUDIT_ID.Value);

        /// <summary>
        /// Request body for CheckAuditEndNew: the approval's ID and DATA_ID plus the decision
        /// STATUS. The tests send 20 to approve and 0 to return, and expect that same STATUS back
        /// on the stored approval.
        /// </summary>
        private static object Decision(T_PF_APPROVE approve, int status) => new { approve.ID, approve.DATA_ID, STATUS = status };

        [Fact]
        public async Task AnAuditApprovedToTheEndMarksACheckWithAProblemNotConforming()
        {
            var scene = new SafeCheckScene(api);
            // Row 1 finds no problem and row 2 records the scene's problem, so the finished audit
            // must leave the check as STATECHECK.不符合.
            await scene.ToAudit(SafeCheckScene.NoProblem, scene.Problem.ID);
            var approve = Approval(scene);

            // Approver2 holds the second node, so calling before Approver1 is refused with the
            // not-the-approver message.
            Assert.Equal("当前用户不是该节点的审批人", (string)(await api.Get("BSSafeCheck/CheckAuditEnd?id=" + scene.Check.ID, SafeCheckScene.Approver2))["ErrorMessage"]);
            Assert.True((bool)(await api.Get("BSSafeCheck/CheckAuditEnd?id=" + scene.Check.ID, SafeCheckScene.Approver1))["Data"]);
            // After the first node the check is still Checkaudit; the result is only set when the
            // last node approves.
            Assert.Equal(STATECHECK.Checkaudit, scene.Stored().STATECHECK);
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckAuditEndNew", Decision(approve, 20), SafeCheckScene.Approver2))["Data"]);

            Assert.Equal(20, api.Find<T_PF_APPROVE>(approve.ID).STATUS);
            Assert.Equal(STATECHECK.不符合, scene.Stored().STATECHECK);
            // Every notification raised for this approval must be closed (NOTICE_STATUS 1);
            // Assert.All would also pass if there were none.
            Assert.All(scene.Stored<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == approve.ID), e => Assert.Equal(1, e.NOTICE_STATUS));
            // Exactly one SAFECHECK_END log is written for the check.
            Assert.Single(scene.Stored<T_BS_OPERATE_LOG>(e => e.DATA_ID == scene.Check.ID && e.OPERATEPOINT == OPERATEPOINT_Enums.SAFECHECK_END));
            // With the approval finished nothing is pending any more, so another CheckAuditEnd
            // fails with the no-pending-approval message.
            Assert.Equal("未找到审批中的审批信息", (string)(await api.Get("BSSafeCheck/CheckAuditEnd?id=" + scene.Check.ID, SafeCheckScene.Approver2))["ErrorMessage"]);
        }

        [Fact]
        public async Task ACheckWhoseRowsAllFoundNoProblemConforms()
        {
            var scene = new SafeCheckScene(api);
            // Both rows are NoProblem, so approval by both nodes in order must end in
            // STATECHECK.符合.
            await scene.ToAudit(SafeCheckScene.NoProblem, SafeCheckScene.NoProblem);
            await api.Get("BSSafeCheck/CheckAuditEnd?id=" + scene.Check.ID, SafeCheckScene.Approver1);
            await api.Get("BSSafeCheck/CheckAuditEnd?id=" + scene.Check.ID, SafeCheckScene.Approver2);
            Assert.Equal(STATECHECK.符合, scene.Stored().STATECHECK);
        }

        [Fact]
        public async Task AReturnedAuditPutsTheCheckBackToDraftAndTheMainCheckerGetsARegistrationToDo()
        {
            // The task-table name given here comes back in the returned to-do's title, with 任务表
            // replaced by 记录表 and prefixed by (驳回).
            var scene = new SafeCheckScene(api, "公司级综合检查任务表二");
            await scene.ToAudit(SafeCheckScene.NoProblem, scene.Problem.ID);
            var approve = Approval(scene);

            // Approver1 returns at the first node by sending STATUS 0.
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckAuditEndNew", Decision(approve, 0), SafeCheckScene.Approver1))["Data"]);
            Assert.Equal(0, api.Find<T_PF_APPROVE>(approve.ID).STATUS);
            Assert.Equal(STATECHECK.DRAFT, scene.Stored().STATECHECK);
            // Every checker's ISCHECK is reset, so all of them have to register again.
            Assert.All(scene.Stored<T_BS_SAFE_CHECK_DETAIL_USER>(e => e.SAFE_CHECK_ID == scene.Check.ID), e => Assert.False(e.ISCHECK));
            // Single() requires exactly one open to-do on the check. It must belong to the main
            // checker and use form BS057.
            var redo = scene.Stored<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == scene.Check.ID && e.NOTICE_STATUS == 0).Single();
            Assert.Equal(("(驳回)公司级综合检查记录表二-检查登记", scene.Main.ID, "BS057"), (redo.NOTICE_TITLE, redo.USER_ID, redo.SOURCE_FORMCODE));
            // The approval has already been returned, so returning it a second time fails.
            Assert.Equal("驳回失败！", (string)(await api.Post("BSSafeCheck/CheckAuditEndNew", Decision(approve, 0), SafeCheckScene.Approver1))["ErrorMessage"]);

            // The main checker resubmits row 1 as a problem with its cause: the 无 answer taken back and the cause are saved with the new audit.
            var cause = new T_BS_RISK_REASON { ID = Guid.NewGuid() };
            // The cause row is inserted first so that the RISK_REASON_ID sent with the form points
            // at an existing row.
            api.Insert(cause);
            var form = (JObject)(await api.Post("BSSafeCheck/GetUserCheckInfoBS057", SafeCheckScene.Filter(scene.Check.ID, "Nav_ListSafeCheckDetail", "Nav_ListSafeCheckDetail.Nav_ListCheckDetailQuestion"), scene.Main.ID))["Data"];
            // TaskID ties the save to the returned registration to-do.
            form["TaskID"] = redo.ID;
            var row1 = form["Nav_ListSafeCheckDetail"].Single(e => (int)e["ROW_NO"] == 1);
            // The old answers are flagged IS_DELETED rather than removed from the array, so the
            // save takes them out and leaves only the new problem answer.
            foreach (var answer in row1["Nav_ListCheckDetailQuestion"])
                answer["IS_DELETED"] = true;
            ((JArray)row1["Nav_ListCheckDetailQuestion"]).Add(JObject.FromObject(new { SAFE_CHECK_ID = scene.Check.ID, SAFE_CHECK_DETAIL_ID = (Guid)row1["ID"], SAFE_CHECK_QUESTION_ID = scene.Problem.ID }));
            row1["Nav_ListCheckDetailReason"] = JArray.FromObject(new[] { new { CHECK_DETAIL_ID = (Guid)row1["ID"], RISK_REASON_ID = cause.ID } });
            // A row that records a problem needs an ADDRESS, as the reject tests show.
            row1["ADDRESS"] = "一号车间";
            foreach (var row in form["Nav_ListSafeCheckDetail"])
                row["Nav_ListCheckDetailUser"][0]["SAFECHECKSTATE"] = 80;
            Assert.Equal("true", await scene.Save(form, scene.Main.ID));
            Assert.Equal(STATECHECK.Checkaudit, scene.Stored().STATECHECK);
            // Single() proves the deleted 无 answer is gone and only the problem answer remains on
            // row 1.
            Assert.Equal(scene.Problem.ID, scene.Stored<T_BS_SAFE_CHECK_DETAIL_QUESTION>(e => e.SAFE_CHECK_DETAIL_ID == scene.Rows[0].ID).Single().SAFE_CHECK_QUESTION_ID);
            Assert.Single(scene.Stored<T_BS_SAFE_CHECK_DETAIL_REASON>(e => e.CHECK_DETAIL_ID == scene.Rows[0].ID && e.RISK_REASON_ID == cause.ID));

            // The approval engine's own return arrives at CheckAuditBack: only STATUS 0 puts the check back.
            var other = new SafeCheckScene(api);
            await other.ToAudit(SafeCheckScene.NoProblem, SafeCheckScene.NoProblem);
            // A callback with STATUS 10 is acknowledged but leaves the state unchanged; only
            // STATUS 0 reverts the check.
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckAuditBack", new { STATUS = 10, THIRDBILLID = other.Check.ID }))["Data"]);
            Assert.Equal(STATECHECK.Checkaudit, other.Stored().STATECHECK);
            Assert.True((bool)(await api.Post("BSSafeCheck/CheckAuditBack", new { STATUS = 0, THIRDBILLID = other.Check.ID }))["Data"]);
            // Returning the check to DRAFT keeps its NAME unchanged.
            Assert.Equal((STATECHECK.DRAFT, other.Check.NAME), (other.Stored().STATECHECK, other.Stored().NAME));
        }

        [Fact]
        public async Task ARecordWithoutProblemsIsSentBackToSelfCheckAndItsResubmissionStartsNoSecondAudit()
        {
            var scene = new SafeCheckScene(api);
            await scene.ToAudit(SafeCheckScene.NoProblem, SafeCheckScene.NoProblem);
            var withProblem = new SafeCheckScene(api);
            await withProblem.ToAudit(SafeCheckScene.NoProblem, withProblem.Problem.ID);
            // Posts the main to-do's ID as Keyword. Data is 1 when the record is sent back to
            // self-check and 0 when it is not.
            async Task<int> SendBack(SafeCheckScene s) => (int)(await api.Post("BSSafeCheck/BS034View2BS057", new { Keyword = s.MainTask.ID.ToString() }, s.Main.ID))["Data"];

            // A record that contains a problem is not sent back.
            Assert.Equal(0, await SendBack(withProblem));
            // The problem-free record is sent back, and its main to-do reopens (NOTICE_STATUS 0)
            // under BS057.
            Assert.Equal(1, await SendBack(scene));
            var task = api.Find<T_FM_NOTIFICATION_TASK>(scene.MainTask.ID);
            Assert.Equal((0, "BS057"), (task.NOTICE_STATUS, task.SOURCE_FORMCODE));
            // A record that has already been sent back cannot be sent back again.
            Assert.Equal(0, await SendBack(scene));

            // Resubmitting closes the to-do as BS034_SHOWPRINT. The check returns to Checkaudit
            // with still one approval, so no second audit is started.
            Assert.Equal("true", await scene.Answer(80, SafeCheckScene.NoProblem, SafeCheckScene.NoProblem));
            task = api.Find<T_FM_NOTIFICATION_TASK>(scene.MainTask.ID);
            Assert.Equal((1, "BS034_SHOWPRINT"), (task.NOTICE_STATUS, task.SOURCE_FORMCODE));
            Assert.Single(scene.Stored<T_PF_APPROVE>(e => e.DATA_ID == scene.Check.ID));
            Assert.Equal(STATECHECK.Checkaudit, scene.Stored().STATECHECK);
        }
    }
}

/*
 * Tests how temporary hazards are saved: FullUpdate stores a draft or a submission, then either
 * records the hazard directly (ISINSERT) or opens a BS048 approval, which ApproveBackBS048
 * completes. Helpers build library questions, to-do tasks and hazard payloads, and every save goes
 * through Save as the recorder unless another user is given. The constructor seeds the approver
 * and the BS048 template once for the shared factory. It inserts a new recorder for each test
 * instance.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J22: a temporary hazard is saved as a draft, recorded directly when its question and check item
    /// are in the library, or approved (BS048) so that they are taken into it.
    /// </summary>
    public class BSRiskSubmitContentTempTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// A fixed ID lets later test instances find the approver and skip reseeding. This user is
        /// the default approver of the BS048 step.
        /// </summary>
        private static readonly Guid Approver = new("A4800000-0000-0000-0000-000000000001");
        /// <summary>
        /// The same check content is used by every hazard and check item, so library matching
        /// depends on the question text paired with this content.
        /// </summary>
        private const string Content = "平台护栏";

        private readonly ApiFactory api;
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own recorder,
        /// inserted in the constructor.
        /// </summary>
        private readonly T_FM_USER recorder = new() { ID = Guid.NewGuid(), NAME = "安全员", ORG_ID = ApiFactory.OrgId };

        public BSRiskSubmitContentTempTests(ApiFactory api)
        {
            this.api = api;
            // The ApiFactory outlives the instances, so the approver and the template row are
            // inserted only on the first pass.
            if (api.Find<T_FM_USER>(Approver) == null)
            {
                api.Insert(new T_FM_USER { ID = Approver, NAME = "安环部长", ORG_ID = ApiFactory.OrgId });
                // Single step NUM 1 with a default approver. The later "not this node's approver"
                // error for the recorder comes from this setting.
                api.Insert(new T_PF_APPROVE_TEMP_DETAIL { ID = Guid.NewGuid(), CODE = "BS048", NAME = "安环部审批", NUM = 1, DEFAULT_APPROVE_USER_ID = Approver });
            }
            api.Insert(recorder);
        }

        /// <summary>A library question, with a check item for the content unless told otherwise.</summary>
        private T_BS_CHECK_QUESTION Question(string text, bool withItem = true, bool deleted = false)
        {
            // A fresh Guid is appended to DESCREPTION, which makes each question's text unique in
            // the shared store even when two tests pass the same words.
            var question = new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DESCREPTION = text + Guid.NewGuid(), DEMAND = "整改" + text, IS_DELETED = deleted, ORG_ID = ApiFactory.OrgId };
            api.Insert(question);
            if (withItem)
                api.Insert(new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), CHECKCONTENT = Content, CHECK_QUESTION_ID = question.ID, ORG_ID = ApiFactory.OrgId });
            return question;
        }

        private T_FM_NOTIFICATION_TASK ToDo()
        {
            // An open to-do for the recorder spanning three days. A submit that carries its ID
            // sets NOTICE_STATUS to 1.
            var task = new T_FM_NOTIFICATION_TASK { ID = Guid.NewGuid(), NOTICE_TITLE = "临时隐患录入", USER_ID = recorder.ID, TASK_STARTDT = DateTime.Today, TASK_DT = DateTime.Today, TASK_ENDDT = DateTime.Today.AddDays(3), ORG_ID = ApiFactory.OrgId };
            api.Insert(task);
            return task;
        }

        /// <summary>A hazard that picked the question but carries the text of another (ORDERTYPE 0 draft, 10 submit).</summary>
        private static JObject Hazard(Guid id, T_BS_CHECK_QUESTION picked, T_BS_CHECK_QUESTION text, int orderType = 10, Guid? task = null) => JObject.FromObject(new
        {
            ID = id, CHECKCONTENT = Content, CHECK_QUESTION_ID = picked.ID, text.DEMAND, text.DESCREPTION, ORDERTYPE = orderType, TaskID = task ?? Guid.Empty, ORG_ID = ApiFactory.OrgId,
        });

        /// <summary>
        /// The third argument is the calling user and defaults to the recorder.
        /// </summary>
        private async Task<JObject> Save(JObject hazard, Guid? user = null) => await api.Post("BSRiskSubmitContentTemp/FullUpdate", hazard, user ?? recorder.ID);

        private T_BS_RISK_SUBMIT_CONTENT_TEMP Stored(Guid id) => api.Find<T_BS_RISK_SUBMIT_CONTENT_TEMP>(id);

        /// <summary>
        /// A GET with the ID in the query string. The first test passes a hazard ID, and at its end
        /// an approval ID, which returns an error.
        /// </summary>
        private async Task<JObject> Approve(Guid id, Guid user) => await api.Get("BSRiskSubmitContentTemp/ApproveBackBS048?id=" + id, user);

        [Fact]
        public async Task AHazardIsDraftedRecordedDirectlyOrApprovedIntoTheCheckLibrary()
        {
            // This question has a check item for Content, so its text already counts as in the
            // library.
            var known = Question("护栏缺失");
            var (draft, direct, fresh) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            // ORDERTYPE 0 is a draft. It is stored with the saving user as USER_ID_EDIT, is not
            // inserted, and opens no approval.
            Assert.True((bool)(await Save(Hazard(draft, known, known, 0)))["Data"]);
            Assert.Equal((recorder.ID, false, (Guid?)null), (Stored(draft).USER_ID_EDIT.Value, Stored(draft).ISINSERT, Stored(draft).APPROVE_ID));

            var task = ToDo();
            // A submit with library text is recorded at once with no approval, and the to-do
            // passed as TaskID is closed.
            Assert.True((bool)(await Save(Hazard(direct, known, known, task: task.ID)))["Data"]);
            Assert.Equal((true, (Guid?)null), (Stored(direct).ISINSERT, Stored(direct).APPROVE_ID));
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(task.ID).NOTICE_STATUS);

            task = ToDo();
            // This question is never stored. The hazard picks the known question but carries this
            // new text, which forces approval.
            var text = new T_BS_CHECK_QUESTION { DEMAND = "加装踢脚板", DESCREPTION = "护栏缺踢脚板" + Guid.NewGuid() };
            // The save opens a BS048 approval with STATUS 10 and DATA_ID set to the hazard.
            // ISINSERT stays false, yet the to-do still closes.
            Assert.True((bool)(await Save(Hazard(fresh, known, text, task: task.ID)))["Data"]);
            var approve = api.Find<T_PF_APPROVE>(Stored(fresh).APPROVE_ID.Value);
            Assert.Equal(("BS048", fresh, 10, false), (approve.FLOW_CODE, approve.DATA_ID, approve.STATUS, Stored(fresh).ISINSERT));
            Assert.Equal(1, api.Find<T_FM_NOTIFICATION_TASK>(task.ID).NOTICE_STATUS);

            Assert.Equal("当前用户不是该节点的审批人", (string)(await Approve(fresh, recorder.ID))["ErrorMessage"]);
            // After the approver acts, the approval STATUS moves from 10 to 20.
            Assert.True((bool)(await Approve(fresh, Approver))["Data"]);
            Assert.Equal(20, api.Find<T_PF_APPROVE>(approve.ID).STATUS);
            // Approval added the new text to the library as exactly one question.
            var question = api.Rows<T_BS_CHECK_QUESTION>(e => e.DESCREPTION == text.DESCREPTION).Single();
            // The hazard is now inserted and points at the new question instead of the one it
            // picked.
            Assert.Equal((true, (Guid?)question.ID), (Stored(fresh).ISINSERT, Stored(fresh).CHECK_QUESTION_ID));
            Assert.Single(api.Rows<T_BS_CHECK_MAIN>(e => e.CHECKCONTENT == Content && e.CHECK_QUESTION_ID == question.ID));
            // A further call with the approval's ID returns the error for no approval in progress.
            Assert.Equal("未找到审批中的审批信息", (string)(await Approve(approve.ID, Approver))["ErrorMessage"]);
        }

        [Fact]
        public async Task OnlyTheResponsiblePersonOrTheAdminMayChangeAHazard()
        {
            var known = Question("灯具损坏");
            var id = Guid.NewGuid();
            var other = new T_FM_USER { ID = Guid.NewGuid(), NAME = "张三", ORG_ID = ApiFactory.OrgId };
            var admin = new T_FM_USER { ID = Guid.NewGuid(), NAME = "admin", ORG_ID = ApiFactory.OrgId };
            // Both users are in the recorder's organisation. Only the one named admin is let
            // through below.
            api.Insert(other, admin);
            // The recorder's draft makes the recorder its editor, which is what the permission
            // check below compares against.
            await Save(Hazard(id, known, known, 0));

            // The refusal names the editor, the recorder 安全员, and the hazard stays uninserted.
            Assert.Equal("您没有权限处理此隐患，请联系【安全员】（安环部负责人）处理!", (string)(await Save(Hazard(id, known, known), other.ID))["ErrorMessage"]);
            Assert.False(Stored(id).ISINSERT);
            Assert.True((bool)(await Save(Hazard(id, known, known), admin.ID))["Data"]);
            // The admin's submit records the hazard, but USER_ID_EDIT still names the recorder.
            Assert.Equal((true, (Guid?)recorder.ID), (Stored(id).ISINSERT, Stored(id).USER_ID_EDIT));
        }

        [Fact]
        public async Task ChangedTextIsMatchedToTheLibraryQuestionAndItsOwnCheckItem()
        {
            var picked = Question("护栏缺失");
            var withoutItem = Question("护栏松动", withItem: false);
            // This question keeps its check item but is marked deleted.
            var deleted = Question("护栏锈蚀", deleted: true);

            // The text of a library question that has no check item for this content needs approval.
            var first = Guid.NewGuid();
            // The hazard picks one question but carries the text of a question that has no check
            // item for Content, so it waits for approval.
            await Save(Hazard(first, picked, withoutItem));
            Assert.False(Stored(first).ISINSERT);
            // Approval links the hazard to the existing question instead of creating a new one,
            // and adds the missing check item.
            await Approve(first, Approver);
            Assert.Equal((Guid?)withoutItem.ID, Stored(first).CHECK_QUESTION_ID);
            Assert.Single(api.Rows<T_BS_CHECK_MAIN>(e => e.CHECKCONTENT == Content && e.CHECK_QUESTION_ID == withoutItem.ID));

            // Once that question has its item, the same text is recorded directly and linked to it.
            var second = Guid.NewGuid();
            // With the item now present, the same text is recorded directly: no approval, linked
            // to that question.
            await Save(Hazard(second, picked, withoutItem));
            Assert.Equal((true, (Guid?)null, (Guid?)withoutItem.ID), (Stored(second).ISINSERT, Stored(second).APPROVE_ID, Stored(second).CHECK_QUESTION_ID));

            // A deleted question with its item is restored and linked.
            var third = Guid.NewGuid();
            // Text matching a deleted question that has an item is recorded directly, and the
            // question's IS_DELETED is cleared.
            await Save(Hazard(third, picked, deleted));
            Assert.Equal((true, (Guid?)deleted.ID), (Stored(third).ISINSERT, Stored(third).CHECK_QUESTION_ID));
            Assert.False(api.Find<T_BS_CHECK_QUESTION>(deleted.ID).IS_DELETED);
        }
    }
}

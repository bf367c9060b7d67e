/*
 * Exercises the row-return flow of BSSafeCheckDetailReject. The confirmer gets a reject model for
 * one detail row, attaches a photo and posts Reject. The main checker then opens the return and
 * posts RejectUpdate with a single answer. Submitted, Return and Resubmit run in that order, and
 * Resubmit finds the main checker's to-do by the return's ID, so it works only after a successful
 * Return. The tests check the row flags, the reject record's RESULT, the notification tasks and
 * the refusals for repeated or incomplete steps.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J17: the confirmer returns a row's result to the main checker, who keeps or changes it and resubmits.
    /// </summary>
    public class BSSafeCheckDetailRejectTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSSafeCheckDetailRejectTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>The main checker has submitted (row 1 "无", row 2 a problem); the confirmer has the record to confirm.</summary>
        private async Task<SafeCheckScene> Submitted()
        {
            var scene = new SafeCheckScene(api);
            // Submits with SAFECHECKSTATE 80: row 1 finds no problem and row 2 records the scene's
            // problem.
            Assert.Equal("true", await scene.Answer(80, SafeCheckScene.NoProblem, scene.Problem.ID));
            return scene;
        }

        /// <summary>The confirmer returns a row with a reason and a photo; the answer and the return's ID.</summary>
        private async Task<(JObject Result, Guid Id)> Return(SafeCheckScene scene, T_BS_SAFE_CHECK_DETAIL row, string reason = "现场已整改", bool photo = true)
        {
            // GetRejectModel supplies the ID that the reject and its file rows must share.
            var model = (await api.Post("BSSafeCheckDetailReject/GetRejectModel", SafeCheckScene.Filter(row.ID), scene.Confirmer.ID))["Data"];
            var id = (Guid)model["ID"];
            // The image refers to a file through FILE_ID, so a T_PF_FILE with that ID is inserted
            // before it.
            var image = new T_PF_IMG_FILE { ID = Guid.NewGuid(), FILE_ID = Guid.NewGuid() };
            api.Insert(new T_PF_FILE { ID = image.FILE_ID });
            api.Insert(image);
            // With photo false, Nav_Files is null, which brings up the missing-attachment error.
            var files = photo ? new[] { new { SAFE_CHECK_DETAIL_REJECT_ID = id, IMG_FILE_ID = image.ID } } : null;
            // The model ID is returned even when the post is refused, so callers can assert on
            // failed returns.
            return (await api.Post("BSSafeCheckDetailReject/Reject", new { ID = id, SAFE_CHECK_DETAIL_ID = row.ID, REASON = reason, Nav_Files = files }, scene.Confirmer.ID), id);
        }

        /// <summary>The main checker opens the return (its row with the reason) and resubmits the row with one answer.</summary>
        private async Task<JObject> Resubmit(SafeCheckScene scene, Guid rejectId, Guid answer, string address = null)
        {
            var row = (JObject)(await api.Post("BSSafeCheckDetailReject/GetDetailRejectModel", SafeCheckScene.Filter(rejectId, "Nav_ListCheckDetailQuestion"), scene.Main.ID))["Data"];
            // Single() requires exactly one to-do raised for this return.
            row["TaskID"] = scene.Stored<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == rejectId).Single().ID;
            // Replaces the loaded answers with just the chosen one.
            row["Nav_ListCheckDetailQuestion"] = JArray.FromObject(new[] { new { SAFE_CHECK_QUESTION_ID = answer } });
            row["Nav_Reject"] = null;
            if (address != null)
                row["ADDRESS"] = address;
            return await api.Post("BSSafeCheckDetailReject/RejectUpdate", row, scene.Main.ID);
        }

        [Fact]
        public async Task AReturnedResultKeptByTheMainCheckerIsHandledOnce()
        {
            var scene = await Submitted();
            var (result, id) = await Return(scene, scene.Rows[1]);
            Assert.True((bool)result["Data"]);
            // The returned row is flagged IS_REJECTING and records the confirmer in USERID_REJECT.
            Assert.Equal((true, scene.Confirmer.ID), (api.Find<T_BS_SAFE_CHECK_DETAIL>(scene.Rows[1].ID).IS_REJECTING, api.Find<T_BS_SAFE_CHECK_DETAIL>(scene.Rows[1].ID).USERID_REJECT));
            var task = scene.Stored<T_FM_NOTIFICATION_TASK>(e => e.SOURCE_DATA_ID == id).Single();
            // The main checker receives the return as a BS069 to-do.
            Assert.Equal(("检查记录确认退回", scene.Main.ID, "BS069"), (task.NOTICE_TITLE, task.USER_ID, task.SOURCE_FORMCODE));
            var confirmView = await api.Post("BSSafeCheck/GetUserCheckInfoBS034", SafeCheckScene.Filter(scene.ConfirmerRecord().Record), scene.Confirmer.ID);
            // While row 2 is out on return, the confirmer's BS034 view lists only row 1.
            Assert.Equal(new[] { 1 }, confirmView["Data"]["Nav_ListSafeCheckDetail"].Select(e => (int)e["ROW_NO"]));

            var row = (await api.Post("BSSafeCheckDetailReject/GetDetailRejectModel", SafeCheckScene.Filter(id, "Nav_ListCheckDetailUser"), scene.Main.ID))["Data"];
            Assert.Equal(("现场已整改", "李四"), ((string)row["Nav_Reject"]["REASON"], (string)row["Nav_Reject"]["Nav_User"]["NAME"]));
            // The detail-user include loaded with the return shows the main checker first.
            Assert.True((bool)row["Nav_ListCheckDetailUser"][0]["ISMAINCHECK"]);

            // Keeping row 2's problem clears IS_REJECTING, leaves CHECKRESULT 20, records
            // OutletKeepGoing and closes the to-do as BS069_SHOWPRINT. It also sends the confirmer
            // exactly one kept-unchanged notice.
            Assert.True((bool)(await Resubmit(scene, id, scene.Problem.ID))["Data"]);
            var stored = api.Find<T_BS_SAFE_CHECK_DETAIL>(scene.Rows[1].ID);
            Assert.Equal((false, (int?)20), (stored.IS_REJECTING, stored.CHECKRESULT));
            Assert.Equal(RejectResult.OutletKeepGoing, api.Find<T_BS_SAFE_CHECK_DETAIL_REJECT>(id).RESULT);
            Assert.Equal((1, "BS069_SHOWPRINT"), (api.Find<T_FM_NOTIFICATION_TASK>(task.ID).NOTICE_STATUS, api.Find<T_FM_NOTIFICATION_TASK>(task.ID).SOURCE_FORMCODE));
            Assert.Single(scene.Stored<T_FM_NOTIFICATION_TASK>(e => e.USER_ID == scene.Confirmer.ID && e.NOTICE_TITLE.StartsWith("检查退回结果保持不变")));

            // A handled return refuses a second RejectUpdate, and the confirmer still has only one
            // notice.
            var again = await Resubmit(scene, id, scene.Problem.ID);
            Assert.Equal("该退回单已处理【处理结果：坚持原结果】，请勿重新操作！", (string)again["ErrorMessage"]);
            Assert.Single(scene.Stored<T_FM_NOTIFICATION_TASK>(e => e.USER_ID == scene.Confirmer.ID && e.NOTICE_TITLE.StartsWith("检查退回结果保持不变")));
        }

        [Fact]
        public async Task AReturnNeedsReasonAndPhotoOnceAndAChangeToAProblemNeedsItsAddress()
        {
            var scene = await Submitted();
            // An empty reason is refused before anything is saved.
            Assert.Equal("退回原因不能未空！", (string)(await Return(scene, scene.Rows[0], reason: "")).Result["ErrorMessage"]);
            // A return without any attachment is refused.
            Assert.Equal("请上传退回附件！", (string)(await Return(scene, scene.Rows[0], photo: false)).Result["ErrorMessage"]);
            var (result, id) = await Return(scene, scene.Rows[0]);
            Assert.True((bool)result["Data"]);
            // A row that is already out on return cannot be returned again.
            Assert.Equal("该检查明细结果已被退回给了登记人，请先直接确认！", (string)(await Return(scene, scene.Rows[0])).Result["ErrorMessage"]);

            // Changing a no-problem row into a problem needs an address.
            Assert.Equal("请输入隐患地点！", (string)(await Resubmit(scene, id, scene.Problem.ID))["ErrorMessage"]);
            Assert.True((bool)(await Resubmit(scene, id, scene.Problem.ID, "一号车间配电室"))["Data"]);
            var stored = api.Find<T_BS_SAFE_CHECK_DETAIL>(scene.Rows[0].ID);
            // The changed row now stores CHECKRESULT 20 with the address, its single answer is the
            // problem, and the return records RESULT Change.
            Assert.Equal(((int?)20, "一号车间配电室"), (stored.CHECKRESULT, stored.ADDRESS));
            Assert.Equal(scene.Problem.ID, scene.Stored<T_BS_SAFE_CHECK_DETAIL_QUESTION>(e => e.SAFE_CHECK_DETAIL_ID == scene.Rows[0].ID).Single().SAFE_CHECK_QUESTION_ID);
            Assert.Equal(RejectResult.Change, api.Find<T_BS_SAFE_CHECK_DETAIL_REJECT>(id).RESULT);
        }
    }
}

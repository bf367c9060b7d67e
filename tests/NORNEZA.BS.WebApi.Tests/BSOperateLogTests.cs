/*
 * Tests the operation timeline, fetched by a keyword that is the id of a check, a report or a
 * report item. The endpoint returns groups of steps. Logs are inserted directly, a minute apart,
 * so their order is fixed. Timeline flattens each group into one comma-separated string so whole
 * timelines compare as string arrays. An entry whose ID is Guid.Empty stands for a step not
 * reached.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J10: the operation timeline of a check, a report or a report item, from the logs the flows wrote.
    /// </summary>
    public class BSOperateLogTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSOperateLogTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// The minute offset sets CREATE_TIME, and with it the order of the logs.
        /// </summary>
        private static T_BS_OPERATE_LOG Log(Guid dataId, Guid? sub, int point, int minute) =>
            new T_BS_OPERATE_LOG { ID = Guid.NewGuid(), DATA_ID = dataId, DATA_ID_SUB = sub, OPERATEPOINT = (OPERATEPOINT_Enums)point, CREATE_TIME = DateTime.Today.AddMinutes(minute) };

        /// <summary>Each group as "point" for a logged step and "point-" for a placeholder.</summary>
        private async Task<string[]> Timeline(object keyword)
        {
            var result = await api.Post("BSOperateLog/OrderEntities", new { Keyword = keyword?.ToString() });
            // On failure, the endpoint's message is shown in the assertion output.
            Assert.True((bool)result["IsSuccessful"], (string)result["ErrorMessage"]);
            // An empty group becomes "", which is how the report-only timelines below show their
            // first two groups.
            return result["Data"].Select(g => string.Join(",", g.Select(e => (int)e["OPERATEPOINT"] + ((Guid)e["ID"] == Guid.Empty ? "-" : "")))).ToArray();
        }

        /// <summary>A check with a report of SUBMIT_TYPE 20 and two items (item 1 sorts first), all with logs.</summary>
        private (Guid check, Guid submit, Guid item1, Guid item2) InsertCheckWithLogs()
        {
            var check = new T_BS_SAFE_CHECK { ID = Guid.NewGuid(), NAME = "月度检查" };
            var submit = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), CHECK_ID = check.ID, SUBMIT_TYPE = 20 };
            // The ids share every character but the last, so the two items differ only in their
            // final digit, 1 or 2.
            var stem = Guid.NewGuid().ToString()[..^1];
            var items = new[] { Guid.Parse(stem + "1"), Guid.Parse(stem + "2") }.Select(id => new T_BS_RISK_SUBMIT_CONTENT { ID = id, RISK_SUBMIT_ID = submit.ID }).ToArray();
            api.Insert(check, submit, items[0], items[1]);
            // The check has three logs and the report two. Item 1 has one log and item 2 has two.
            api.Insert(Log(check.ID, null, 20, 1), Log(check.ID, null, 25, 2), Log(check.ID, null, 50, 3),
                Log(submit.ID, null, 98, 4), Log(submit.ID, null, 100, 5),
                Log(submit.ID, items[0].ID, 171, 6), Log(submit.ID, items[1].ID, 181, 7), Log(submit.ID, items[1].ID, 210, 8));
            return (check.ID, submit.ID, items[0].ID, items[1].ID);
        }

        [Fact]
        public async Task ACheckShowsItsReachedStepsFollowedByTheStepsStillAhead()
        {
            var ids = InsertCheckWithLogs();
            // Items get one group each. Item 1 shows its one logged step with the steps still
            // ahead, and item 2 shows its two logged steps.
            var expected = new[] { "20,25,30-,40-", "50,55-,60-,65-,80-", "98,100,110-", "171,175-,180-,210-", "181,210", "220-" };
            Assert.Equal(expected, await Timeline(ids.check));
            // The report's id gives the same timeline as its check's id.
            Assert.Equal(expected, await Timeline(ids.submit));
        }

        [Fact]
        public async Task AnItemShowsOnlyItsOwnStepsAndReportsWithoutLogsShowTheirRange()
        {
            var ids = InsertCheckWithLogs();
            // For item 2, item 1's group is left out and the other groups stay.
            Assert.Equal(new[] { "20,25,30-,40-", "50,55-,60-,65-,80-", "98,100,110-", "181,210", "220-" }, await Timeline(ids.item2));

            var byHand = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), SUBMIT_TYPE = 10 };
            var fromCheck = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), SUBMIT_TYPE = 20 };
            var begun = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), SUBMIT_TYPE = 20 };
            api.Insert(byHand, fromCheck, begun);
            api.Insert(Log(begun.ID, null, 98, 1));
            // A report of SUBMIT_TYPE 10 without a check has empty check groups and a single
            // placeholder where type 20 shows three.
            Assert.Equal(new[] { "", "", "95-", "140-,145-,150-,155-,160-,210-", "220-" }, await Timeline(byHand.ID));
            Assert.Equal(new[] { "", "", "98-,100-,110-", "140-,145-,150-,155-,160-,210-", "220-" }, await Timeline(fromCheck.ID));
            // One logged step turns its placeholder into a reached step and leaves the rest ahead.
            Assert.Equal(new[] { "", "", "98,100-,110-", "140-,145-,150-,155-,160-,210-", "220-" }, await Timeline(begun.ID));
        }

        [Fact]
        public async Task AKeywordThatNamesNothingGivesNoTimelineAndANonGuidIsRefused()
        {
            // A null keyword or an id naming nothing gives an empty list, not an error.
            Assert.Empty(await Timeline(null));
            Assert.Empty(await Timeline(Guid.NewGuid()));
            var result = await api.Post("BSOperateLog/OrderEntities", new { Keyword = "not-a-guid" });
            Assert.False((bool)result["IsSuccessful"]);
            // A keyword that is not a Guid fails with the Guid parsing message.
            Assert.Equal("Unrecognized Guid format.", (string)result["ErrorMessage"]);
        }
    }
}

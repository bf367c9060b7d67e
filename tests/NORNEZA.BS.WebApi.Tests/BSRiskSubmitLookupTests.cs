/*
 * Covers the read side of hazard reports: report and hazard lists, the checker's and implementer's
 * lists, statistics groups with their drill-down, responsible-person lookups and question pickers.
 * Most tests seed their own rows and tag names with a fresh Guid. Rules with Operate 3 then match
 * only this test's data in the shared store. Page builds a 20-row request from (Field, Operate,
 * Value) rules, and Column reads one field of every returned row.
 */
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.PF;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// J21: hazard lists, statistics, details, responsible people and question pickers.
    /// </summary>
    public class BSRiskSubmitLookupTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public BSRiskSubmitLookupTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// Returns page 1 of 20 rows in the fixture's organisation, with each tuple becoming one
        /// filter rule.
        /// </summary>
        private static object Page(params (string Field, int Operate, object Value)[] rules) =>
            new { PageIndex = 1, Limit = 20, OrgId = ApiFactory.OrgId, FilterGroup = new { Rules = rules.Select(e => new { e.Field, e.Operate, e.Value }) } };

        /// <summary>
        /// Returns the field as strings, in the order the rows arrived.
        /// </summary>
        private static string[] Column(JObject answer, string field) => answer["Data"].Select(e => (string)e[field]).ToArray();

        [Fact]
        public async Task TheListsShowAReportsHazardsAndRecordsWithTheirCreatorsAndHandlingStates()
        {
            var scene = new RectifyScene(api, "地沟盖板缺失");
            await scene.Accept();
            // Operate 1 on the report ID restricts each list to this scene's report.
            var bySubmit = ("RISK_SUBMIT_ID", 1, (object)scene.Submit.ID);

            var reports = await api.Post("BSRiskSubmit/OrderPaged", new { PageIndex = 1, Limit = 20, MenuParameter = "SUBMIT_TYPE=20", FilterGroup = new { Rules = new[] { new { Field = "ID", Value = scene.Submit.ID } } } });
            Assert.Equal(new[] { "上报人" }, Column(reports, "CREATE_NAME"));
            // The same report is absent under SUBMIT_TYPE=10, so the menu parameter filters by
            // submit type.
            Assert.Equal(0, (int)(await api.Post("BSRiskSubmit/OrderPaged", new { PageIndex = 1, Limit = 20, MenuParameter = "SUBMIT_TYPE=10", FilterGroup = new { Rules = new[] { new { Field = "ID", Value = scene.Submit.ID } } } }))["TotalCount"]);
            // Both hazard lists count the report's two rows.
            Assert.Equal(2, (int)(await api.Post("BSRiskSubmit/ContentOrderPaged", Page(bySubmit)))["TotalCount"]);
            Assert.Equal(2, (int)(await api.Post("BSRiskSubmit/ContentDetailOrderPaged", Page(bySubmit)))["TotalCount"]);
            Assert.Equal(new[] { "上报人", "上报人" }, Column(await api.Post("BSRiskSubmitContent/OrderPagedDevlp", Page(bySubmit)), "CREATE_NAME"));
            var one = await api.Post("BSRiskSubmitContent/GetDevlp", new { FilterGroup = new { Rules = new[] { new { Field = "ID", Value = scene.Items[0].ID } } } });
            // The single hazard's NAME carries the notice prefix, and its creator is resolved to a
            // name.
            Assert.Equal(("隐患整改通知：地沟盖板缺失一", "上报人"), ((string)one["Data"]["NAME"], (string)one["Data"]["CREATE_NAME"]));

            // The checker's own lists: the hazards, and the records with their handling state shown to the browser.
            Assert.Equal(2, (int)(await api.Post("BSRiskSubmit/GetChecklistPageListData", Page(bySubmit), scene.Checker.ID))["TotalCount"]);
            // The checker sees both records with their handling state as text.
            Assert.Equal(new[] { "整改未落实", "整改未落实" }, Column(await api.Post("BSRiskSubmit/GetBSRiskPageListData", Page(bySubmit), scene.Checker.ID), "DEALSITUATION_SHOW"));
            // An implementer from a crew below sees the record he carries out.
            var crew = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "检修班", PARENT_ID = scene.Department.ID, ORG_ID = ApiFactory.OrgId };
            var fitter = new T_FM_USER { ID = Guid.NewGuid(), NAME = "检修工", DEPARTMENT_ID = crew.ID, ORG_ID = ApiFactory.OrgId };
            api.Insert(crew, fitter);
            Assert.True(RectifyScene.Ok(await scene.Assign(0, fitter)));
            // After being assigned the first record, the fitter's list holds exactly that one.
            Assert.Equal(1, (int)(await api.Post("BSRiskSubmit/GetBSRiskPageListData", Page(bySubmit), fitter.ID))["TotalCount"]);
        }

        [Fact]
        public async Task StatisticsFiltersKeepTheirOwnValuesAndAGroupOpensOnExactlyItsRows()
        {
            var tag = Guid.NewGuid().ToString("N");
            var area = new T_HM_RISK_AREA { ID = Guid.NewGuid(), NAME = "配电室" + tag, ORG_ID = ApiFactory.OrgId };
            var question = new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DESCREPTION = "配电柜未接地", QUESTION_LEVEL = BSQuestionLevelEnum.General, ORG_ID = ApiFactory.OrgId };
            var submit = new T_BS_RISK_SUBMIT { ID = Guid.NewGuid(), NAME = "统计", ORG_ID = ApiFactory.OrgId };
            // Every row shares the tagged area and check content. Only the question link and the
            // description vary.
            T_BS_RISK_SUBMIT_CONTENT Row(Guid? questionId, string description) => new()
                { ID = Guid.NewGuid(), RISK_SUBMIT_ID = submit.ID, RISK_AREA_ID = area.ID, CHECK_QUESTION_ID = questionId, CHECKCONTENT = "配电设施" + tag, DESCREPTION = description, QUESTION_LEVEL = 20, ORG_ID = ApiFactory.OrgId };
            api.Insert(area, question, submit);
            // Two rows have the question and the same text, one has no question, and one has the
            // question with a description containing '_'.
            api.Insert(Row(question.ID, "配电柜未接地"), Row(question.ID, "配电柜未接地"), Row(null, "配电柜未接地"), Row(question.ID, "柜门_未关"));

            var groups = await api.Post("BSRiskSubmit/OrderPagedRISKINFO", Page(("CHECKCONTENT", 3, "配电设施" + tag), ("DESCREPTION", 3, "未接地")));
            var group = (JObject)groups["Data"].Single();
            // One group counts 2: the question-less row with the same text is left out. The level
            // shown is the question's General level, not the rows' 20.
            Assert.Equal(("配电室" + tag, 2, "一般隐患"), ((string)group["AREANAME"], (int)group["COUNTRISK"], (string)group["QUESTION_LEVEL_SHOW"]));
            // Level 0 stands for every level.
            Assert.Equal(2, (int)(await api.Post("BSRiskSubmit/OrderPagedRISKINFO", Page(("AREANAME", 3, tag), ("QUESTION_LEVEL", 1, "0"))))["TotalCount"]);

            // The group's ID opens exactly its two rows.
            var rows = await api.Post("BSRiskSubmit/GetListRiskDetail", Page(("ID", 1, (string)group["ID"])));
            Assert.Equal(2, (int)rows["TotalCount"]);
            // The group ID is '_'-separated. Keeping only its first four parts is rejected as a
            // bad parameter.
            var fourParts = string.Join("_", ((string)group["ID"]).Split('_').Take(4));
            Assert.Equal("获取参数有误！", RectifyScene.Error(await api.Post("BSRiskSubmit/GetListRiskDetail", Page(("ID", 1, fourParts)))));
            // A description with '_' opens its group as well.
            var gate = (JObject)(await api.Post("BSRiskSubmit/OrderPagedRISKINFO", Page(("CHECKCONTENT", 3, "配电设施" + tag), ("DESCREPTION", 3, "柜门"))))["Data"].Single();
            // The description's own '_' does not break the parsing, and its group opens its single
            // row.
            Assert.Equal(1, (int)(await api.Post("BSRiskSubmit/GetListRiskDetail", Page(("ID", 1, (string)gate["ID"]))))["TotalCount"]);
        }

        [Fact]
        public async Task ResponsiblePeopleComeFromDepartmentHeadsRoleHoldersAndTheAreasLiablePost()
        {
            var tag = Guid.NewGuid().ToString("N");
            // Two approval roles: one for workshop heads, one for safety officers.
            var head = new T_PF_APPROVAL_ROLE { ID = Guid.NewGuid(), NAME = "车间负责人", ORG_ID = ApiFactory.OrgId };
            var officer = new T_PF_APPROVAL_ROLE { ID = Guid.NewGuid(), NAME = "安全员", ORG_ID = ApiFactory.OrgId };
            var plant = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "厂部" + tag, ORG_ID = ApiFactory.OrgId };
            // Both workshops sit under the plant. Only the second gets a head by USER_ID, set
            // below.
            var workshop = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "一车间" + tag, PARENT_ID = plant.ID, ORG_ID = ApiFactory.OrgId };
            var headed = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "二车间" + tag, PARENT_ID = plant.ID, ORG_ID = ApiFactory.OrgId };
            T_FM_USER User(string name, T_FM_DEPARTMENT department, T_PF_APPROVAL_ROLE role = null) => new() { ID = Guid.NewGuid(), NAME = name + tag, DEPARTMENT_ID = department.ID, APPROVE_ROLE_ID = role?.ID, ORG_ID = ApiFactory.OrgId };
            var safety = User("厂安全员", plant, officer);
            var lead = User("一车间主任", workshop, head);
            var director = User("二车间主任", plant);
            // The director is a plant user, yet he is made head of the second workshop.
            headed.USER_ID = director.ID;
            var area = new T_HM_RISK_AREA { ID = Guid.NewGuid(), NAME = "配电室" + tag, ORG_ID = ApiFactory.OrgId };
            api.Insert(head, officer, plant, workshop);
            api.Insert(safety, lead, director, area);
            // Inserted last because it references the director.
            api.Insert(headed);
            // The area's liable department is the first workshop and its liable post is the head
            // role.
            api.Insert(new T_HM_EVALUATE_RISK { ID = Guid.NewGuid(), AREA_ID = area.ID, DEPARTMENT_LIABLE_ID = workshop.ID, POST_LIABLE_ID = head.ID, ORG_ID = ApiFactory.OrgId });

            var master = await api.Post("BSRiskSubmit/GetRiskAreaMaster", new { Keyword = area.ID.ToString() });
            // The master is the user of the liable department who holds the liable post role: the
            // first workshop's lead.
            Assert.Equal(lead.NAME, (string)master["Data"]["NAME"]);

            // A department without a head shows its "负责人" role holder, and its parent's safety officer.
            var byName = ("NAME", 3, (object)tag);
            var masters = (await api.Post("BSRiskSubmit/GetDpartMentMasterInfo", Page(byName)))["Data"].ToDictionary(e => (string)e["NAME"]);
            Assert.Equal((lead.NAME, safety.NAME), ((string)masters[workshop.NAME]["Nav_User"]["NAME"], (string)masters[workshop.NAME]["Nav_Parent"]["Nav_User"]["NAME"]));
            // A department's own USER_ID wins over any role holder.
            Assert.Equal(director.NAME, (string)masters[headed.NAME]["Nav_User"]["NAME"]);
            var headers = (await api.Post("BSRiskSubmit/GetDpartMentNameHeader", Page(byName)))["Data"].ToDictionary(e => (string)e["NAME"]);
            // The header lookup resolves the heads the same way.
            Assert.Equal((lead.NAME, director.NAME), ((string)headers[workshop.NAME]["Nav_User"]["NAME"], (string)headers[headed.NAME]["Nav_User"]["NAME"]));

            // Checkers are the users of the caller's department and those below it; the report picked is no user field.
            var checkers = await api.Post("BSRiskSubmit/GetChcker", Page(("RISK_SUBMIT_ID", 1, Guid.NewGuid()), byName), safety.ID);
            Assert.Equal(new[] { safety.NAME, lead.NAME, director.NAME }.OrderBy(e => e), Column(checkers, "NAME").OrderBy(e => e));
        }

        [Fact]
        public async Task QuestionPickersDateTheDeadlineByLevelAndListEachQuestionOnce()
        {
            var tag = Guid.NewGuid().ToString("N");
            var general = new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DESCREPTION = "配电柜未接地" + tag, QUESTION_LEVEL = BSQuestionLevelEnum.General, ORG_ID = ApiFactory.OrgId };
            var serious = new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DESCREPTION = "灭火器过期" + tag, QUESTION_LEVEL = BSQuestionLevelEnum.S, ORG_ID = ApiFactory.OrgId };
            // Only the General level has configured delay days (5). S has no row here.
            api.Insert(general, serious, new T_BS_RISK_LEVEL_DELAY_DAYS { ID = Guid.NewGuid(), QUESTION_LEVEL = (int)BSQuestionLevelEnum.General, MAX_DELAY_DAYS = 5 });
            // Four check items: two for the general question, one for the serious one, and one
            // with no question.
            api.Insert(new[] { general, general, serious, null }.Select((q, i) => new T_BS_CHECK_MAIN { ID = Guid.NewGuid(), CHECK_QUESTION_ID = q?.ID, CHECKCONTENT = "检查内容" + i, ORG_ID = ApiFactory.OrgId }).ToArray());

            var questions = (await api.Post("BSRiskSubmit/OrderPagedQuestion", Page(("DESCREPTION", 3, tag))))["Data"].ToDictionary(e => (string)e["DESCREPTION"]);
            // A configured level keeps its days; S falls back to 2 days; the deadline is the end of the last day.
            Assert.Equal(DateTime.Today.AddDays(6).AddSeconds(-1), (DateTime)questions[general.DESCREPTION]["LastDateSystem"]);
            // S: 2 days gives today + 3 days − 1 second.
            Assert.Equal((DateTime.Today.AddDays(3).AddSeconds(-1), "S级"), ((DateTime)questions[serious.DESCREPTION]["LastDateSystem"], (string)questions[serious.DESCREPTION]["QUESTION_LEVEL_SHOW"]));

            // The rule sits in a nested group, which this endpoint also honours.
            var distinct = await api.Post("BSRiskSubmit/OrderPagedDistinctCheckContent", new { PageIndex = 1, Limit = 20, OrgId = ApiFactory.OrgId, Include = new[] { "Nav_CheckQuestion" },
                FilterGroup = new { Groups = new[] { new { Rules = new[] { new { Field = "DESCREPTION", Operate = 3, Value = tag } } } } } });
            // Each question appears once although the general one has two items. Ordinal ordering
            // makes the comparison order-free.
            Assert.Equal(new[] { general.DESCREPTION, serious.DESCREPTION }.Order(StringComparer.Ordinal), Column(distinct, "DESCREPTION").Order(StringComparer.Ordinal));
            var all = await api.Post("BSRiskSubmit/OrderPagedCheckQuestion", Page(("CHECKCONTENT", 3, "检查内容")));
            // The three items with tagged questions give two rows, so the duplicate item of the
            // general question collapses here too.
            Assert.Equal(2, Column(all, "DESCREPTION").Count(e => e.EndsWith(tag)));
        }
    }
}

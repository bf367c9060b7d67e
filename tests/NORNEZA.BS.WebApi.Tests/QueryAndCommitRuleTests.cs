/*
 * Checks the shared query and commit behaviour on the check-type, level and question tables. It
 * covers how filter rules and OR groups combine, keyword search, paging after sorting, include and
 * select, and the organisation and data-rule filter. It also covers all-or-nothing batch updates
 * and saves that write only named fields. Rows are inserted straight into the store under distinct
 * prefixes and read back through the generic endpoints. The last test skips HTTP and drives the
 * repository inside a service scope, so it must set the session itself first.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// The query and commit rules every later job rests on: filter rules and groups, keyword,
    /// paging and ordering, include, select, organisation and data rule, partial update, one commit.
    /// </summary>
    public class QueryAndCommitRuleTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory api;

        public QueryAndCommitRuleTests(ApiFactory api)
        {
            this.api = api;
        }

        /// <summary>
        /// NUM equals the numeric suffix of both the name and the code, so results can be checked
        /// by number alone.
        /// </summary>
        private T_BS_CHECK_TYPE[] InsertTypes(string prefix, int count, Guid? orgId = null)
        {
            var rows = Enumerable.Range(1, count).Select(i => new T_BS_CHECK_TYPE { ID = Guid.NewGuid(), NAME = $"{prefix}{i}", CODE = $"{prefix}-C{i}", NUM = i, ORG_ID = orgId ?? ApiFactory.OrgId }).ToArray();
            api.Insert(rows);
            return rows;
        }

        private static int[] Nums(JObject result) => result["Data"].Select(e => (int)e["NUM"]).ToArray();

        [Fact]
        public async Task RulesGroupsAndOperatorsNarrowTheRows()
        {
            InsertTypes("RG", 5);
            var prefix = new { Field = "NAME", Operate = 3, Value = "RG" };
            var orGroup = new { IsAnd = false, Rules = new object[] { new { Field = "NUM", Operate = 6, Value = "2" }, new { Field = "NUM", Operate = 8, Value = "4,5" } } };
            // Top-level rules and groups must all hold, so a row needs the RG prefix and at least
            // one rule of the OR group. Of NUM 1 to 5, that leaves 1, 4 and 5.
            var result = await api.Post("CheckType/OrderEntities", new { FilterGroup = new { Rules = new[] { prefix }, Groups = new[] { orGroup } }, Orders = new[] { new { Field = "NUM", Order = 0 } } });
            Assert.Equal(new[] { 1, 4, 5 }, Nums(result));

            // Rules in one list apply together; here they leave NUM 2, 4 and 5.
            result = await api.Post("CheckType/OrderEntities", new { FilterGroup = new { Rules = new object[] { prefix, new { Field = "NUM", Operate = 2, Value = "3" }, new { Field = "NUM", Operate = 5, Value = "2" } } }, Orders = new[] { new { Field = "NUM", Order = 0 } } });
            Assert.Equal(new[] { 2, 4, 5 }, Nums(result));

            // The keyword alone finds the row whose code is RG-C3.
            result = await api.Post("CheckType/Entities", new { Keyword = "RG-C3" });
            Assert.Equal(new[] { 3 }, Nums(result));

            var question = new T_BS_CHECK_QUESTION { ID = Guid.NewGuid(), DESCREPTION = "RG-enum", QUESTION_LEVEL = NORNEZA.MS.Domain.Enums.BSQuestionLevelEnum.S, ORG_ID = ApiFactory.OrgId };
            api.Insert(question);
            // The level is stored as enum member S, and the rule gives a number as text. The
            // single expected row shows that such a rule is accepted on an enum field.
            result = await api.Post("CheckQuestion/Entities", new { FilterGroup = new { Rules = new object[] { new { Field = "DESCREPTION", Operate = 1, Value = "RG-enum" }, new { Field = "QUESTION_LEVEL", Operate = 5, Value = "20" } } } });
            Assert.Single((JArray)result["Data"]);

            // A rule on a field the entity lacks makes the call fail.
            var bad = await api.Post("CheckType/Entities", new { FilterGroup = new { Rules = new[] { new { Field = "NO_SUCH_FIELD", Operate = 1, Value = "1" } } } });
            Assert.False((bool)bad["IsSuccessful"]);
        }

        [Fact]
        public async Task PagesAreCutAfterSortingAndCountAllRows()
        {
            InsertTypes("PG", 5);
            // Sorted from NUM 5 down, the second page of two holds 3 and 2. TotalCount still
            // counts all five matches, not just the page.
            var page = await api.Post("CheckType/OrderPaged", new { PageIndex = 2, Limit = 2, FilterGroup = new { Rules = new[] { new { Field = "NAME", Operate = 3, Value = "PG" } } }, Orders = new[] { new { Field = "NUM", Order = 1 } } });
            Assert.Equal(5, (int)page["TotalCount"]);
            Assert.Equal(new[] { 3, 2 }, Nums(page));
        }

        [Fact]
        public async Task IncludeLoadsNavigationsAndSelectKeepsOnlyNamedFields()
        {
            var type = InsertTypes("IN", 1)[0];
            var level = new T_BS_CHECK_TYPE_LEVEL { ID = Guid.NewGuid(), CODE = "IN-L", CHECK_TYPE_ID = type.ID, ORG_ID = ApiFactory.OrgId };
            api.Insert(level);
            var rule = new { Rules = new[] { new { Field = "ID", Operate = 1, Value = level.ID.ToString() } } };

            var plain = await api.Post("CheckTypeLevel/Get", new { FilterGroup = rule });
            // Without Include, the navigation comes back null.
            Assert.Equal(JTokenType.Null, plain["Data"]["Nav_CheckType"].Type);
            // An Include name that is not a navigation does not stop the call, and the real
            // navigation is loaded.
            var included = await api.Post("CheckTypeLevel/Get", new { FilterGroup = rule, Include = new[] { "Nav_CheckType", "Nav_NotANavigation" } });
            Assert.Equal("IN1", (string)included["Data"]["Nav_CheckType"]["NAME"]);

            // Select keeps CODE and the dotted navigation field; other fields, such as
            // CREATE_TIME, come back null.
            var selected = await api.Post("CheckTypeLevel/Get", new { FilterGroup = rule, SelectField = new[] { "CODE", "Nav_CheckType.NAME" } });
            Assert.Equal("IN-L", (string)selected["Data"]["CODE"]);
            Assert.Equal("IN1", (string)selected["Data"]["Nav_CheckType"]["NAME"]);
            Assert.Equal(JTokenType.Null, selected["Data"]["CREATE_TIME"].Type);
        }

        [Fact]
        public async Task RowsOfAnotherOrganisationShowOnlyWithoutTheDataRule()
        {
            var other = Guid.NewGuid();
            InsertTypes("OR", 1, other);
            var rules = new { Rules = new[] { new { Field = "NAME", Operate = 1, Value = "OR1" } } };
            // The row belongs to another organisation, so the default query hides it.
            Assert.Empty((JArray)(await api.Post("CheckType/Entities", new { FilterGroup = rules }))["Data"]);
            Assert.Single((JArray)(await api.Post("CheckType/Entities", new { FilterGroup = rules, IgnoreDataRule = true }))["Data"]);
            // Giving OrgId together with IgnoreDataRule filters to the fixture's organisation
            // again, which hides the row once more.
            Assert.Empty((JArray)(await api.Post("CheckType/Entities", new { FilterGroup = rules, IgnoreDataRule = true, OrgId = ApiFactory.OrgId }))["Data"]);
        }

        [Fact]
        public async Task BatchUpdateStoresAllRowsOrNone()
        {
            var good = new { ID = Guid.NewGuid(), CODE = "AN-1" };
            // CHECK_TYPE_ID points at a fresh id with no stored type, which makes the batch fail.
            var broken = new { ID = Guid.NewGuid(), CODE = "AN-2", CHECK_TYPE_ID = Guid.NewGuid() };
            var result = await api.Post("CheckTypeLevel/BatchUpdate", new { Data = new object[] { good, broken } });
            Assert.False((bool)result["IsSuccessful"]);
            // Both rows go in one commit, so the good row must not be stored either.
            Assert.Null(api.Find<T_BS_CHECK_TYPE_LEVEL>(good.ID));
        }

        [Fact]
        public void NamedFieldUpdateWritesOnlyThoseFieldsAndInsertsANewRow()
        {
            var stored = InsertTypes("PU", 1)[0];
            var fresh = new T_BS_CHECK_TYPE { ID = Guid.NewGuid(), NAME = "PU-new", CODE = "PU-new" };
            using (var scope = api.Services.CreateScope())
            {
                // No HTTP request sets the session here, so it is set by hand to the fixture's
                // user and organisation.
                AppContext.CurrentSession = new NORNEZA.Infrastructure.Api.SessionInfo { UserID = api.User.ID, OrgId = ApiFactory.OrgId };
                var repository = scope.ServiceProvider.GetRequiredService<BaseSqlRepository>();
                repository.UnifiedCommit(() =>
                {
                    // Only NAME is listed, so the CODE value lost is not written and the stored
                    // code stays.
                    repository.SaveFields(new T_BS_CHECK_TYPE { ID = stored.ID, NAME = "PU-renamed", CODE = "lost" }, new[] { "NAME" });
                    // Fresh has no stored row, so this save inserts it; the check below shows its
                    // unlisted CODE is stored too.
                    repository.SaveFields(fresh, new[] { "NAME" });
                });
            }
            var changed = api.Find<T_BS_CHECK_TYPE>(stored.ID);
            Assert.Equal("PU-renamed", changed.NAME);
            Assert.Equal(stored.CODE, changed.CODE);
            Assert.Equal("PU-new", api.Find<T_BS_CHECK_TYPE>(fresh.ID).CODE);
        }
    }
}

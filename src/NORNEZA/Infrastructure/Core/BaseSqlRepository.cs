/*
 * Wraps one MigrationContext as both a query builder and a unit of work. Query builds a
 * no-tracking query from an expression, a BaseFilter and include paths, and FilterExpression turns
 * filter groups, rules, keywords and field paths into expression trees. Order and Page then sort,
 * count and cut the query, and Select blanks the columns that were not requested. Save, SaveFields
 * and Delete only queue changes in the change tracker, checking the database for which IDs exist.
 * Commit writes the queue in one SaveChanges and clears the tracker whether or not it succeeds.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using NORNEZA.Migrations;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// 数据访问与工作单元：查询按过滤条件执行；*NoCommit 的保存与删除先排队，Commit 时在一个事务中写入
    /// </summary>
    public class BaseSqlRepository
    {
        public BaseSqlRepository(MigrationContext context)
        {
            Context = context;
        }

        public MigrationContext Context { get; }

        #region 查询

        /// <summary>
        /// 按表达式、过滤条件（组织、数据权限、规则、关键字）与导航加载查询
        /// </summary>
        public IQueryable<T> Query<T>(Expression<Func<T, bool>> expression, BaseFilter filter, IEnumerable<string> include, bool keyword = false) where T : EntityBase
        {
            // Results are not tracked, so editing them changes nothing until they pass through
            // Save; identity resolution makes a row reached through several includes one shared
            // instance.
            IQueryable<T> query = Context.Set<T>().AsNoTrackingWithIdentityResolution();
            if (expression != null)
                query = query.Where(expression);
            var paths = new List<string>();
            if (include != null)
                paths.AddRange(include.Where(e => !string.IsNullOrEmpty(e)));
            if (filter != null)
            {
                if (filter.OrgId.HasValue)
                {
                    var orgId = filter.OrgId;
                    query = query.Where(e => e.ORG_ID == orgId);
                }
                var sessionOrgId = AppContext.CurrentSession?.OrgId;
                // This session rule is added on top of the OrgId filter. With OrgId A and session
                // org B, a row matches only if its ORG_ID is A and also null or B, so nothing
                // matches unless A equals B. IgnoreDataRule, or having no session, skips the rule.
                if (!filter.IgnoreDataRule && sessionOrgId.HasValue)
                    query = query.Where(e => e.ORG_ID == null || e.ORG_ID == sessionOrgId);
                if (filter is KeywordFilter keywordFilter)
                {
                    var rules = FilterExpression.Build<T>(keywordFilter.FilterGroup);
                    if (rules != null)
                        query = query.Where(rules);
                    // The keyword search runs only when the caller passes keyword as true, even if
                    // the filter carries a keyword.
                    if (keyword && !string.IsNullOrEmpty(keywordFilter.Keyword))
                    {
                        var search = FilterExpression.Keyword<T>(keywordFilter.Keyword);
                        if (search != null)
                            query = query.Where(search);
                    }
                    if (keywordFilter.Include != null)
                        paths.AddRange(keywordFilter.Include.Where(e => !string.IsNullOrEmpty(e)));
                }
                // A dotted select field needs its navigation loaded: "Nav_User.NAME" adds
                // "Nav_User", and "Nav_User.Nav_Department.NAME" adds "Nav_User.Nav_Department";
                // plain fields add nothing.
                if (filter.SelectField != null)
                    paths.AddRange(filter.SelectField.Where(e => e != null && e.Contains('.')).Select(e => e.Substring(0, e.LastIndexOf('.'))));
            }
            // Each path is cut to its valid navigation prefix and duplicates are removed, so a
            // wrong or repeated name never reaches Include.
            foreach (var path in paths.Select(NavigationPath<T>).Where(e => e != null).Distinct())
                query = query.Include(path);
            // Included collections are loaded by separate SQL statements rather than one joined
            // query.
            return query.AsSplitQuery();
        }

        /// <summary>
        /// 取路径中能在模型里找到的导航部分；不是导航的部分（及其后）略去
        /// </summary>
        private string NavigationPath<T>(string path)
        {
            var type = Context.Model.FindEntityType(typeof(T));
            var valid = new List<string>();
            // "Nav_User.NAME" keeps "Nav_User" and stops at NAME because NAME is a column. A path
            // whose first part is not a navigation, or a T outside the model, gives null, and
            // Query skips that path.
            foreach (var part in path.Split('.'))
            {
                var navigation = type?.FindNavigation(part);
                if (navigation == null)
                    break;
                valid.Add(navigation.Name);
                type = navigation.TargetEntityType;
            }
            return valid.Count == 0 ? null : string.Join(".", valid);
        }

        /// <summary>
        /// 按排序字段排序
        /// </summary>
        public IQueryable<T> Order<T>(IQueryable<T> query, IEnumerable<DataOrder> orders)
        {
            if (orders == null)
                return query;
            bool first = true;
            foreach (var order in orders.Where(e => !string.IsNullOrEmpty(e?.Field)))
            {
                var parameter = Expression.Parameter(typeof(T), "e");
                var member = FilterExpression.Member(parameter, order.Field);
                var lambda = Expression.Lambda(member, parameter);
                // The first usable order starts the sort and later ones refine it: NAME ascending
                // then CODE Desc gives OrderBy(e => e.NAME).ThenByDescending(e => e.CODE).
                string method = (first ? "OrderBy" : "ThenBy") + (order.Order == DbOrder.Desc ? "Descending" : "");
                // Calls the generic Queryable method with the member's type as the key type, so
                // the provider builds the sort into its query; an unknown field has already thrown
                // ArgumentException in Member.
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), member.Type }, query.Expression, Expression.Quote(lambda)));
                first = false;
            }
            return query;
        }

        /// <summary>
        /// 只保留 SelectField 所列字段（及 ID 与导航），其余置为默认值
        /// </summary>
        public List<T> Select<T>(List<T> list, BaseFilter filter)
        {
            if (filter?.SelectField == null || filter.SelectField.Count == 0)
                return list;
            // Only the first segment of each field counts, so "Nav_User.NAME" keeps the whole
            // Nav_User navigation. ID is always kept, and names must match property names exactly,
            // including case.
            var keep = new HashSet<string>(filter.SelectField.Where(e => e != null).Select(e => e.Split('.')[0])) { nameof(EntityBase.ID) };
            var entityType = Context.Model.FindEntityType(typeof(T));
            // Foreign keys and navigation properties are never cleared, and shadow properties that
            // have no CLR property are skipped.
            var clear = entityType.GetProperties().Where(p => p.PropertyInfo != null && !keep.Contains(p.Name) && !p.IsForeignKey()).Select(p => p.PropertyInfo).ToList();
            foreach (var item in list)
                foreach (var property in clear)
                    property.SetValue(item, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
            return list;
        }

        /// <summary>
        /// 分页：PageIndex 从 1 开始；Limit 不大于 0 时不分页
        /// </summary>
        public PagedActionResult<T> Page<T>(IQueryable<T> query, KeywordPageFilter pageFilter)
        {
            var result = new PagedActionResult<T>();
            // Counted on the unpaged query, so TotalCount is the number of all matching rows.
            result.TotalCount = query.Count();
            if (pageFilter != null && pageFilter.Limit > 0)
                query = query.Skip((Math.Max(pageFilter.PageIndex, 1) - 1) * pageFilter.Limit).Take(pageFilter.Limit);
            result.Data = Select(query.ToList(), pageFilter);
            return result;
        }

        #endregion

        #region 保存与删除

        /// <summary>
        /// 排队保存：库中没有的行插入（修改时间同创建时间），已有的行整行更新
        /// </summary>
        public void Save<T>(IEnumerable<T> entities) where T : EntityBase
        {
            var list = entities?.Where(e => e != null).ToList();
            if (list == null || list.Count == 0)
                return;
            foreach (var entity in list)
            {
                // New IDs are written back to the caller's objects, so the caller holds the ID
                // that will be inserted.
                if (entity.ID == Guid.Empty)
                    entity.ID = Guid.NewGuid();
            }
            // One query finds which IDs already exist, and that decides insert or update for each
            // entity.
            var stored = Stored<T>(list.Select(e => e.ID));
            foreach (var entity in list)
                Track(entity, stored.Contains(entity.ID), null);
        }

        /// <summary>
        /// 排队更新指定字段；库中还没有的行整行插入
        /// </summary>
        public void SaveFields<T>(T entity, IEnumerable<string> fields) where T : EntityBase
        {
            // An empty ID means a new row. The row then counts as not stored, and the field list
            // is ignored so the whole row is inserted.
            if (entity.ID == Guid.Empty)
                entity.ID = Guid.NewGuid();
            // Each field must be a mapped property name of T, or the EF Core property lookup in
            // Track throws.
            Track(entity, Stored<T>(new[] { entity.ID }).Contains(entity.ID), fields.ToList());
        }

        /// <summary>
        /// 排队删除；库中的行带着列值删除，使子表行先于其主表行删除
        /// </summary>
        public void Delete<T>(IEnumerable<Guid> ids) where T : EntityBase, new()
        {
            // A null ids list queues nothing, and duplicates are removed so each row is handled
            // once.
            var list = ids?.Distinct().ToList() ?? new List<Guid>();
            var stored = Context.Set<T>().AsNoTracking().Where(e => list.Contains(e.ID)).ToDictionary(e => e.ID);
            foreach (var id in list)
            {
                // A row already queued in this unit is handled locally: a pending insert is simply
                // dropped, and any other state becomes a delete. Otherwise the row read from the
                // database is attached as deleted. IDs found in neither place are ignored.
                var entry = Context.Set<T>().Local.FindEntry(id);
                if (entry != null)
                    entry.State = entry.State == EntityState.Added ? EntityState.Detached : EntityState.Deleted;
                else if (stored.TryGetValue(id, out var row))
                    Context.Entry(row).State = EntityState.Deleted;
            }
        }

        /// <summary>
        /// 写入排队的改动（一个事务）；失败时全部放弃
        /// </summary>
        public void Commit()
        {
            try
            {
                Context.SaveChanges();
            }
            finally
            {
                // Runs on success and failure alike, so the context tracks nothing afterwards;
                // after a failed commit, the entities must be queued again before they can be
                // written.
                Context.ChangeTracker.Clear();
            }
        }

        /// <summary>
        /// 执行操作并统一提交；操作出错时排队的改动全部放弃
        /// </summary>
        public void UnifiedCommit(Action action)
        {
            try
            {
                action();
            }
            catch
            {
                // Clears whatever the action queued and rethrows, so a failing action writes
                // nothing; Commit runs only when the action returns normally.
                Context.ChangeTracker.Clear();
                throw;
            }
            Commit();
        }

        private HashSet<Guid> Stored<T>(IEnumerable<Guid> ids) where T : EntityBase
        {
            var list = ids.ToList();
            // The ID list becomes a single IN query; rows that are queued but not yet committed
            // are not found here.
            return Context.Set<T>().AsNoTracking().Where(e => list.Contains(e.ID)).Select(e => e.ID).ToHashSet();
        }

        private void Track<T>(T entity, bool stored, List<string> fields) where T : EntityBase
        {
            var session = AppContext.CurrentSession;
            var now = DateTime.Now;
            // A row already queued in this unit is updated in place, because EF Core does not
            // allow two tracked instances with the same key.
            var tracked = Context.Set<T>().Local.FindEntry(entity.ID);
            // This is the insert case: the row is neither in the database nor queued as an
            // existing row. Audit fields and ORG_ID are filled only when empty, and the field list
            // is dropped so the whole row is inserted.
            if (!stored && tracked?.State != EntityState.Modified && tracked?.State != EntityState.Unchanged)
            {
                entity.CREATE_TIME ??= now;
                entity.MODIFY_TIME ??= entity.CREATE_TIME;
                entity.CREATER_ID ??= session?.UserID;
                entity.ORG_ID ??= session?.OrgId;
                fields = null;
            }
            else if (fields == null)
            {
                // On a full update, the modification time and user are refreshed, and without a
                // session the previous MODIFIER_ID stays. A field update leaves audit columns
                // alone unless they are listed.
                entity.MODIFY_TIME = now;
                entity.MODIFIER_ID = session?.UserID ?? entity.MODIFIER_ID;
            }
            // The caller's object is never tracked itself; only the copy's column values enter the
            // change tracker.
            var copy = Copy(entity);
            if (tracked != null)
            {
                if (fields == null)
                    tracked.CurrentValues.SetValues(copy);
                else
                    foreach (var field in fields)
                        tracked.Property(field).CurrentValue = Context.Entry(copy).Property(field).CurrentValue;
                // A later save turns a queued delete or an unchanged row into an update. A queued
                // insert stays an insert, so saving a new row twice still inserts it once.
                if (tracked.State == EntityState.Unchanged || tracked.State == EntityState.Deleted)
                    tracked.State = EntityState.Modified;
                return;
            }
            var entry = Context.Entry(copy);
            if (!stored)
                entry.State = EntityState.Added;
            else if (fields == null)
            {
                entry.State = EntityState.Modified;
                // Existing rows keep their creation time and creator, and a null ORG_ID on the
                // entity does not clear the stored organisation.
                entry.Property(nameof(EntityBase.CREATE_TIME)).IsModified = false;
                entry.Property(nameof(EntityBase.CREATER_ID)).IsModified = false;
                if (copy.ORG_ID == null)
                    entry.Property(nameof(EntityBase.ORG_ID)).IsModified = false;
            }
            else
            {
                // Marking the entry Unchanged and then flagging the listed properties makes the
                // UPDATE set only those columns; all other columns, audit columns included, keep
                // their stored values.
                entry.State = EntityState.Unchanged;
                foreach (var field in fields)
                    entry.Property(field).IsModified = true;
            }
        }

        /// <summary>
        /// 只带列值（不带导航）的副本，使保存只涉及这一行
        /// </summary>
        private T Copy<T>(T entity) where T : EntityBase
        {
            // Built from the runtime type, so a derived entity keeps its type; that type needs a
            // parameterless constructor.
            var copy = (T)Activator.CreateInstance(entity.GetType());
            foreach (var property in Context.Model.FindEntityType(entity.GetType()).GetProperties())
            {
                if (property.PropertyInfo != null)
                    property.PropertyInfo.SetValue(copy, property.PropertyInfo.GetValue(entity));
            }
            return copy;
        }

        #endregion
    }

    /// <summary>
    /// 把过滤组、规则与关键字翻译成查询表达式
    /// </summary>
    public static class FilterExpression
    {
        /// <summary>
        /// Values are held in a field of a constant object, so EF Core sends them as SQL
        /// parameters, as it does for captured variables, instead of inlining them as literals.
        /// </summary>
        private class Holder<TValue>
        {
            public TValue Value;
        }

        public static Expression<Func<T, bool>> Build<T>(FilterGroup group)
        {
            var parameter = Expression.Parameter(typeof(T), "e");
            var body = Group(group, parameter);
            // A null group, or one whose rules and subgroups all turn out empty, gives null, and
            // Query then adds no Where.
            return body == null ? null : Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        /// <summary>
        /// 关键字在 NAME 或 CODE 中出现
        /// </summary>
        public static Expression<Func<T, bool>> Keyword<T>(string keyword)
        {
            var parameter = Expression.Parameter(typeof(T), "e");
            Expression body = null;
            foreach (var name in new[] { "NAME", "CODE" })
            {
                // Only mapped public string properties named exactly NAME or CODE count. With
                // both, the result is e.NAME.Contains(k) || e.CODE.Contains(k); with neither, it
                // is null and the keyword is skipped.
                var property = typeof(T).GetProperty(name);
                if (property == null || property.PropertyType != typeof(string) || property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute>() != null)
                    continue;
                var contains = Expression.Call(Expression.Property(parameter, property), typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) }), Parameter(keyword, typeof(string)));
                body = body == null ? contains : Expression.OrElse(body, contains);
            }
            return body == null ? null : Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        /// <summary>
        /// 字段路径（如 Nav_User.NAME）对应的成员表达式，字段名不区分大小写
        /// </summary>
        public static Expression Member(Expression parameter, string field)
        {
            Expression member = parameter;
            foreach (var part in field.Split('.'))
            {
                // Each segment is looked up ignoring case on the type reached so far, so
                // "nav_user.name" resolves to e.Nav_User.NAME; an unknown segment throws
                // ArgumentException.
                var property = member.Type.GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"字段 {field} 不存在");
                member = Expression.Property(member, property);
            }
            return member;
        }

        private static Expression Group(FilterGroup group, ParameterExpression parameter)
        {
            if (group == null)
                return null;
            var parts = new List<Expression>();
            if (group.Rules != null)
                parts.AddRange(group.Rules.Select(e => Rule(e, parameter)));
            if (group.Groups != null)
                parts.AddRange(group.Groups.Select(e => Group(e, parameter)));
            parts = parts.Where(e => e != null).ToList();
            if (parts.Count == 0)
                return null;
            // One operator joins every part. With IsAnd false, rules A and B and subgroup G give
            // (A || B) || G, so mixing AND and OR needs nested groups.
            return parts.Aggregate((a, b) => group.IsAnd ? Expression.AndAlso(a, b) : Expression.OrElse(a, b));
        }

        public static Expression Rule(FilterRule rule, ParameterExpression parameter)
        {
            var text = rule?.Value?.ToString();
            // A rule with an empty field or value is ignored rather than matching empty values.
            if (string.IsNullOrEmpty(rule?.Field) || string.IsNullOrEmpty(text))
                return null;
            var member = Member(parameter, rule.Field);
            var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
            switch (rule.Operate)
            {
                case FilterOperate.Like:
                    // Members that are not strings are matched on their ToString text.
                    return Expression.Call(member.Type == typeof(string) ? member : Expression.Call(member, "ToString", null),
                        typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) }), Parameter(text, typeof(string)));
                case FilterOperate.In:
                    var values = typeof(List<>).MakeGenericType(member.Type);
                    var list = (System.Collections.IList)Activator.CreateInstance(values);
                    // Items are split on commas, trimmed and converted to the underlying type, so
                    // "1, 2,,3" on an int? member gives [1, 2, 3]. The list is typed as the member
                    // type so Enumerable.Contains matches it.
                    foreach (var item in text.Split(',', StringSplitOptions.RemoveEmptyEntries))
                        list.Add(Convert(item.Trim(), type));
                    return Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { member.Type }, Parameter(list, values), member);
            }
            var value = Parameter(Convert(text, type), member.Type);
            // Expression trees define no ordering operators on enums, so for range operators both
            // sides are compared as int, or int? for nullable members.
            if (type.IsEnum && rule.Operate != FilterOperate.Equal && rule.Operate != FilterOperate.NotEqual)
            {
                var number = member.Type == type ? typeof(int) : typeof(int?);
                member = Expression.Convert(member, number);
                value = Expression.Convert(value, number);
            }
            // Strings have no < or > operator, so range rules compare string.Compare(member,
            // value) with 0; GreaterThan "B" becomes string.Compare(e.CODE, "B") > 0.
            if (member.Type == typeof(string) && rule.Operate != FilterOperate.Equal && rule.Operate != FilterOperate.NotEqual)
            {
                member = Expression.Call(typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) }), member, value);
                value = Expression.Constant(0);
            }
            switch (rule.Operate)
            {
                case FilterOperate.NotEqual: return Expression.NotEqual(member, value);
                case FilterOperate.GreaterThan: return Expression.GreaterThan(member, value);
                case FilterOperate.GreaterThanOrEqual: return Expression.GreaterThanOrEqual(member, value);
                case FilterOperate.LessThan: return Expression.LessThan(member, value);
                case FilterOperate.LessThanOrEqual: return Expression.LessThanOrEqual(member, value);
                // Equal, and any operator not handled above, compares for equality.
                default: return Expression.Equal(member, value);
            }
        }

        /// <summary>
        /// 值以参数进入查询
        /// </summary>
        private static Expression Parameter(object value, Type type)
        {
            var holder = Activator.CreateInstance(typeof(Holder<>).MakeGenericType(type));
            holder.GetType().GetField("Value").SetValue(holder, value);
            return Expression.Field(Expression.Constant(holder), "Value");
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(Guid))
                return Guid.Parse(text);
            // Numeric text is taken as the enum's underlying value, so "2" gives the member whose
            // value is 2; any other text is parsed as a member name, ignoring case.
            if (type.IsEnum)
                return int.TryParse(text, out int number) ? Enum.ToObject(type, number) : Enum.Parse(type, text, true);
            // "1" and "0" map to true and false; any other text goes to bool.Parse, which accepts
            // true or false in any case and throws otherwise.
            if (type == typeof(bool))
                return text == "1" || bool.Parse(text == "0" ? "false" : text);
            // Invariant culture makes parsing independent of the server's regional settings, so
            // "1.5" is one and a half for a decimal field.
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

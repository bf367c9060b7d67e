/*
 * Turns name-based query conditions into one predicate over T. It builds one FilterRule per
 * condition and joins them with AND; field lookup and comparison are left to
 * FilterExpression.Rule.
 */
using System.Collections;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// 按名称的查询条件组：各条件同时成立；名称为实体的属性（不区分大小写）
    /// </summary>
    public class LogicFilter
    {
        public LogicFilter(IEnumerable<QueryFilterItem> items)
        {
            // Drops null items and items with no name or a null value; a null sequence gives an
            // empty list, and Build then returns e => true.
            Items = items?.Where(e => !string.IsNullOrEmpty(e?.Name) && e.Value != null).ToList() ?? new List<QueryFilterItem>();
        }

        public List<QueryFilterItem> Items { get; }

        public Expression<Func<T, bool>> Build<T>()
        {
            var parameter = Expression.Parameter(typeof(T), "e");
            Expression body = Expression.Constant(true);
            foreach (var item in Items)
            {
                var values = Values(item.Value);
                // Example: EQ with "a,b" splits into two values, so the rule becomes In with Value
                // "a,b"; EQ with "a" stays Equal.
                var rule = new FilterRule
                {
                    Field = item.Name,
                    Operate = item.Operator == BaseFilter.LogicOperator.IN || values.Count > 1 ? FilterOperate.In : FilterOperate.Equal,
                    Value = string.Join(",", values),
                };
                // A null rule expression is replaced by true, so that condition is skipped rather
                // than breaking the conjunction.
                body = Expression.AndAlso(body, FilterExpression.Rule(rule, parameter) ?? Expression.Constant(true));
            }
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        /// <summary>
        /// 条件值：JSON 数组、列表或逗号分隔的文本
        /// </summary>
        private static List<string> Values(object value)
        {
            // Text whose first non-space character is "[" is parsed as a JSON array; malformed
            // JSON throws here.
            if (value is string text && text.TrimStart().StartsWith("["))
                value = JArray.Parse(text);
            // Strings are excluded because a string is itself an IEnumerable of characters.
            if (value is IEnumerable list && value is not string)
                return list.Cast<object>().Select(e => e.ToString()).ToList();
            // Example: "1,,2" gives ["1","2"] because empty entries are removed.
            return value.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}

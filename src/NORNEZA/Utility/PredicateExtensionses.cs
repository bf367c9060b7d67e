/*
 * Builds query predicates as expression trees that LINQ providers such as EF can translate. True
 * seeds a chain, and And merges two lambdas into one lambda with a single parameter. ForEach is an
 * eager loop helper.
 */
using System.Linq.Expressions;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 查询条件的组合
    /// </summary>
    public static class PredicateExtensionses
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return e => true;
        }

        /// <summary>
        /// 两个条件同时成立；任一为空时取另一个
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            if (first == null)
                return second;
            if (second == null)
                return first;
            // second's parameter is replaced with first's, because a body that refers to another
            // lambda's parameter can be neither compiled nor translated. For example, e => e.A > 1
            // and x => x.B == 2 become e => e.A > 1 && e.B == 2.
            var body = new ReplaceParameter(second.Parameters[0], first.Parameters[0]).Visit(second.Body);
            // AndAlso short-circuits, and the result keeps first's parameter list.
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, body), first.Parameters);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs immediately, so a lazy query executes here.
            foreach (var item in source)
                action(item);
        }

        private class ReplaceParameter : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ReplaceParameter(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Parameters are matched by reference, so only second's own parameter is replaced
                // and nested lambdas keep theirs.
                return node == from ? to : base.VisitParameter(node);
            }
        }
    }
}

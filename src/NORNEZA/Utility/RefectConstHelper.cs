/*
 * Returns the last member name in the lambda body.
 */
using System.Linq.Expressions;

namespace NORNEZA.Utility
{
    /// <summary>
    /// 由表达式取属性名
    /// </summary>
    public static class RefectConstHelper
    {
        public static string Prop<T>(Expression<Func<T, object>> expression)
        {
            // Unwraps the boxing conversion that value-type properties get under object. e =>
            // e.A.B gives "B", and a body that is not a member access throws InvalidCastException.
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}

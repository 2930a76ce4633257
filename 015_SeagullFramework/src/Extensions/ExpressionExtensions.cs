/*
 * Gets the member a lambda points to, such as x => x.Name.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Seagull.Framework.Extensions
{
	public static class ExpressionExtensions
	{
		public static MemberInfo GetMemberInfo(this Expression expression)
		{
			var lambda = (LambdaExpression)expression;

			MemberExpression memberExpression;
			// A value-type member used where object is expected is wrapped in a conversion node,
			// so it is unwrapped first. Any other body shape throws InvalidCastException.
			if (lambda.Body is UnaryExpression)
			{
				var unaryExpression = (UnaryExpression)lambda.Body;
				memberExpression = (MemberExpression)unaryExpression.Operand;
			}
			else
			{
				memberExpression = (MemberExpression)lambda.Body;
			}

			return memberExpression.Member;
		}
	}
}

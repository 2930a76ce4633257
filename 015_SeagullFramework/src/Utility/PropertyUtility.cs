/*
 * Returns the member name of a lambda whose body is a member access, e.g. () => myProperty gives
 * "myProperty"; any other body gives null.
 */
using System;
using System.Linq.Expressions;

namespace Seagull.Framework.Utility
{
    public static class PropertyUtility
    {
        //var name = PropertyUtility.GetPropertyName(() => myProperty);
        public static string GetPropertyName<T>(Expression<Func<T>> expr)
        {
            var memberExpr = expr.Body as MemberExpression;
            if (memberExpr != null)
            {
                return memberExpr.Member.Name;
            }

            return null;
        }

       
    }
}

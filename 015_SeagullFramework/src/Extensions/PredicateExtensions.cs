namespace Seagull.Framework.Extensions
{
   using System;
   using System.Linq;
   using System.Linq.Expressions;

   /// <summary>
   /// The predicate extension class
   /// </summary>
   public static class PredicateExtensions
   {
      /// <summary>
      /// Truths this instance.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <returns></returns>
      public static Expression<Func<T, bool>> True<T>()
      {
         var param = Expression.Parameter(typeof(T), "f");
         // Starting point for building up conditions: begin an Or chain with False and an And
         // chain with True, so the seed does not change the result.
         Expression<Func<T, bool>> truePredicate = Expression.Lambda<Func<T, bool>>(Expression.Constant(true), param);

         return truePredicate;
      }

      /// <summary>
      /// Falses this instance.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <returns></returns>
      public static Expression<Func<T, bool>> False<T>()
      {
         var param = Expression.Parameter(typeof(T), "f");
         Expression<Func<T, bool>> falsePredicate = Expression.Lambda<Func<T, bool>>(Expression.Constant(false), param);

         return falsePredicate;
      }

      /// <summary>
      /// Ors the specified expr1.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="expr1">The expr1.</param>
      /// <param name="expr2">The expr2.</param>
      /// <returns>The or expression</returns>
      public static Expression<Func<T, bool>> Or<T>(
         this Expression<Func<T, bool>> expr1,
         Expression<Func<T, bool>> expr2)
      {
         // Calls expr2 with expr1's parameter rather than merging the two bodies. This works when
         // the expression is compiled, but some query providers cannot translate an Invoke node.
         var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());

         // OrElse short-circuits, so expr2 runs only when expr1 is false.
         var result = Expression.Lambda<Func<T, bool>>(Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);

         return result;
      }

      /// <summary>
      /// Ands the specified expr1.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="expr1">The expr1.</param>
      /// <param name="expr2">The expr2.</param>
      /// <returns></returns>
      public static Expression<Func<T, bool>> And<T>(
         this Expression<Func<T, bool>> expr1,
         Expression<Func<T, bool>> expr2)
      {
         // Same Invoke approach as Or, with the same limits for query providers.
         var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());

         // AndAlso short-circuits, so expr2 runs only when expr1 is true.
         var result = Expression.Lambda<Func<T, bool>>(Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);

         return result;
      }
   }
}

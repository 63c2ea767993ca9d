/*
 * Builds a compiled delegate for each closed row type when its static field is initialized. The
 * delegate creates a new row and assigns each settable property from the source. Arrays are cloned
 * and null arrays stay null, while other reference values are shared with the source.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using FastExpressionCompiler;

namespace PELNOVAN.Data.Dbo.Internal.Expressions
{
    /// <summary>
    ///   An independent copy of a row: every property with a setter is copied, arrays as copies of their own.
    /// </summary>
    public static class RowSnapshot<TRow> where TRow : class, new()
    {
        private static Func<TRow, TRow> GetRowSnapshotDelegate()
        {
            var rowParam = Expression.Parameter(typeof(TRow), "row");
            var bindings = new List<MemberBinding>();

            foreach (System.Reflection.PropertyInfo propertyInfo in typeof(TRow).GetProperties())
            {
                // A member binding needs a setter, so read-only properties are left at their
                // defaults in the copy.
                if (propertyInfo.GetSetMethod() == null)
                    continue;

                Expression value = Expression.Property(rowParam, propertyInfo);
                // Array.Clone makes a shallow copy typed as object, so the result is cast back to
                // the property type.
                if (propertyInfo.PropertyType.IsArray)
                    value = Expression.Condition(Expression.Equal(value, Expression.Constant(null)), Expression.Constant(null, propertyInfo.PropertyType),
                        Expression.Convert(Expression.Call(value, typeof(Array).GetMethod(nameof(Array.Clone))!), propertyInfo.PropertyType));

                bindings.Add(Expression.Bind(propertyInfo, value));
            }

            // The result is equivalent to row => new TRow { P1 = row.P1, ... }, compiled through
            // FastExpressionCompiler.
            return Expression.Lambda<Func<TRow, TRow>>(Expression.MemberInit(Expression.New(typeof(TRow)), bindings), rowParam).CompileFast();
        }

        public static readonly Func<TRow, TRow> Delegate = GetRowSnapshotDelegate();
    }
}

/*
 * Builds, once per T, a compiled delegate that calls T's constructor taking a DbObjectArgs, so
 * instances are created without reflection on each call.
 */
using System;
using System.Linq.Expressions;
using FastExpressionCompiler;

namespace PELNOVAN.Data.Dbo.Internal.Expressions
{
    public static class CreateInstance<T> where T : class, IDbObject
    {
        private static Func<DbObjectArgs, T> GetCreateInstanceDelegate()
        {
            var constructorInfo = typeof(T).GetConstructor(new[] {typeof(DbObjectArgs)});
            if (constructorInfo == null)
                throw new InvalidOperationException(
                    $"The DbObjectArgs-constructor is missing for the type [{typeof(T)}].");

            var parameterExpression = Expression.Parameter(typeof(DbObjectArgs), "args");

            return Expression.Lambda<Func<DbObjectArgs, T>>(Expression.New(constructorInfo, parameterExpression),
                parameterExpression).CompileFast();
        }

        /// <summary>
        /// Assigned when the class is first used, so a missing constructor surfaces there as a
        /// TypeInitializationException wrapping the InvalidOperationException.
        /// </summary>
        public static readonly Func<DbObjectArgs, T> Delegate = GetCreateInstanceDelegate();
    }
}

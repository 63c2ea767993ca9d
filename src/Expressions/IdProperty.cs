/*
 * Compiles, once per TDbo/TRow/TId combination, a getter and a setter for the row property named
 * by the object's primary-key column name. The column name comes from a throwaway TDbo created
 * with DbObjectArgs.NoNewRow. Both delegates accept the property declared as TId or TId?,
 * converting between them, so callers always read TId? and write TId.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using FastExpressionCompiler;

namespace PELNOVAN.Data.Dbo.Internal.Expressions
{

    public static class IdProperty<TDbo, TRow, TId> where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TId : struct
    {
        /// <summary>
        /// Declared before the delegate fields so it is assigned first; static initializers run in
        /// textual order, and both delegate builders read it.
        /// </summary>
        private static readonly string PrimaryKeyColumnName = CreateInstance<TDbo>.Delegate(DbObjectArgs.NoNewRow).DbMapping.PrimaryKeyColumnName;

        public static readonly Func<TRow, TId?> GetDelegate = GetGetDelegate();

        public static readonly Action<TRow, TId> SetDelegate = GetSetDelegate();

        private static Func<TRow, TId?> GetGetDelegate()
        {
            var rowParam = Expression.Parameter(typeof(TRow), "row");

            var (propertyInfo, _) = GetPropertyInfo();

            if (IsNullableType(propertyInfo))
                return Expression.Lambda<Func<TRow, TId?>>(Expression.Property(rowParam, propertyInfo), rowParam).CompileFast();

            // A non-nullable property, e.g. an int Id holding 5, is widened to an int? holding 5,
            // so the getter returns null only for a nullable property.
            return Expression.Lambda<Func<TRow, TId?>>(Expression.Convert(Expression.Property(rowParam, propertyInfo), typeof(TId?)), rowParam).CompileFast();
        }

        private static Action<TRow, TId> GetSetDelegate()
        {
            var rowParam = Expression.Parameter(typeof(TRow), "row");
            var valueParam = Expression.Parameter(typeof(TId), "id");
            var (propertyInfo, _) = GetPropertyInfo();
            var setMethod = propertyInfo.GetSetMethod();

            if (IsNullableType(propertyInfo))
                return Expression.Lambda<Action<TRow, TId>>(Expression.Call(rowParam, setMethod, Expression.Convert(valueParam, typeof(TId?))), rowParam, valueParam).CompileFast();

            return Expression.Lambda<Action<TRow, TId>>(Expression.Call(rowParam, setMethod, valueParam), rowParam, valueParam).CompileFast();
        }

        private static bool IsNullableType(PropertyInfo propertyInfo) => propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>);

        private static (PropertyInfo PropertyInfo, bool IsNullableType) GetPropertyInfo()
        {
            var propertyInfo = Helper.GetPropertyInfo<TRow>(PrimaryKeyColumnName)!;
            var isNullableType = IsNullableType(propertyInfo);

            Type type;
            if (isNullableType)
                type = Nullable.GetUnderlyingType(propertyInfo.PropertyType)!;
            else
                type = propertyInfo.PropertyType;

            // Only the underlying type is compared, so both long and long? properties match TId =
            // long, while an int property against TId = long fails.
            if (typeof(TId) != type) throw new InvalidOperationException($"Wrong property type \"{propertyInfo.PropertyType}\". Expected property type \"{typeof(TId)}\".");

            return (propertyInfo, isNullableType);
        }

    }

}

/*
 * Adds lookups keyed by a property expression on the db-object type: the matching column, or its
 * character limit.
 */
using System;
using System.Linq.Expressions;
using PELNOVAN.Data.Dbo.Internal;

namespace PELNOVAN.Data.Dbo.Schema
{
    public interface ITableExt<T> : ITable where T : IDbObject
    {
        IColumn GetColumn<TProperty>(Expression<Func<T, TProperty>> property);

        int GetCharacterMaxLength<TProperty>(Expression<Func<T, TProperty>> property);
    }
}

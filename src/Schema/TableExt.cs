/*
 * Wraps an ITable for object type T and adds column lookups by property expression. Every other
 * member is passed straight through to the wrapped table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PELNOVAN.Data.Dbo.Internal;
using PELNOVAN.Data.Dbo.Internal.Expressions;

namespace PELNOVAN.Data.Dbo.Schema
{
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Not allow for this class.")]
    public class TableExt<T> : ITableExt<T> where T : IDbObject
    {
        private readonly ITable _table;

        public TableExt(ITable table) => _table = table;

        public TableName TableName => _table.TableName;

        public IReadOnlyCollection<IColumn> Columns => _table.Columns;

        public IReadOnlyCollection<IColumn> ColumnsWithCharacterMaxLength => _table.ColumnsWithCharacterMaxLength;

        public IInsertCommand InsertCommand => _table.InsertCommand;

        public IUpdateCommand UpdateCommand => _table.UpdateCommand;

        public IDeleteCommand DeleteCommand => _table.DeleteCommand;

        public IColumn GetColumn(string columnName) => _table.GetColumn(columnName);

        /// <summary>
        /// Uses the property name from an expression such as x =&gt; x.Name as the column name, so
        /// each property must share its name with a column.
        /// </summary>
        public IColumn GetColumn<TProperty>(System.Linq.Expressions.Expression<Func<T, TProperty>> property) => GetColumn(Helper.GetPropertyInfo(property).Name);

        /// <summary>
        /// Returns the column's maximum length, for example 50 for a column declared with length
        /// 50.
        /// </summary>
        public int GetCharacterMaxLength<TProperty>(System.Linq.Expressions.Expression<Func<T, TProperty>> property)
        {
            var column = GetColumn(property);
            // Both checks must pass: CharacterMaxLength has a value and the column is in
            // ColumnsWithCharacterMaxLength. Contains compares IColumn instances, so the column
            // must be the same object that is held in that set.
            if (!column.CharacterMaxLength.HasValue || !ColumnsWithCharacterMaxLength.Contains(column))
            {
                throw new ArgumentException("CharacterMaxLength does not exist for the column \"" + column.ColumnName + "\".", nameof(property));
            }
            return column.CharacterMaxLength.Value;
        }
    }
}

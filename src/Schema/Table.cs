/*
 * Holds a table's name, its columns and its insert, update and delete commands. Columns can be
 * looked up by name without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELNOVAN.Data.Dbo.Schema
{
    public class Table : ITable
    {
        private readonly Dictionary<string, IColumn> _columnsDictionary;

        public Table(TableName tableName, IReadOnlyCollection<IColumn> columns, IReadOnlyCollection<IColumn> columnsWithCharacterMaxLength, IInsertCommand insertCommand, IUpdateCommand updateCommand, IDeleteCommand deleteCommand)
        {
            TableName = tableName;
            Columns = columns;
            ColumnsWithCharacterMaxLength = columnsWithCharacterMaxLength;
            // Because ToDictionary is case-insensitive, two columns such as "Id" and "ID" make the
            // constructor throw ArgumentException for a duplicate key.
            _columnsDictionary = columns.ToDictionary(col => col.ColumnName, StringComparer.OrdinalIgnoreCase);
            InsertCommand = insertCommand;
            UpdateCommand = updateCommand;
            DeleteCommand = deleteCommand;
        }

        public TableName TableName { get; }

        public IReadOnlyCollection<IColumn> Columns { get; }

        public IReadOnlyCollection<IColumn> ColumnsWithCharacterMaxLength { get; }

        /// <summary>
        /// An unknown name throws KeyNotFoundException from the dictionary indexer, while a name
        /// such as "customerid" finds "CustomerId".
        /// </summary>
        public IColumn GetColumn(string columnName) => _columnsDictionary[columnName];

        public IInsertCommand InsertCommand { get; }

        public IUpdateCommand UpdateCommand { get; }

        public IDeleteCommand DeleteCommand { get; }
    }
}

/*
 * Describes a table: its name, its columns, those with a character limit, column lookup by name,
 * and its insert, update and delete commands.
 */
using System.Collections.Generic;

namespace PELNOVAN.Data.Dbo.Schema
{
    public interface ITable
    {
        TableName TableName { get; }

        IReadOnlyCollection<IColumn> Columns { get; }

        IReadOnlyCollection<IColumn> ColumnsWithCharacterMaxLength { get; }

        IColumn GetColumn(string name);

        IInsertCommand InsertCommand { get; }

        IUpdateCommand UpdateCommand { get; }

        IDeleteCommand DeleteCommand { get; }
    }
}

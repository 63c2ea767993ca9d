/*
 * Describes one table column: its name, CLR and database types, nullability, text and numeric size
 * limits, and optional default.
 */
using System.Data;

namespace PELNOVAN.Data.Dbo.Schema
{
    public interface IColumn
    {
        string ColumnName { get; }

        System.Type ClrType { get; }

        DbType DbType { get; }

        bool IsNullable { get; }

        int? CharacterMaxLength { get; }

        byte? Precision { get; }

        byte? Scale { get; }

        IDefaultValue? DefaultValue { get; }
    }
}

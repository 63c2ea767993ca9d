/*
 * Immutable description of a single table column: its name, CLR and DbType, nullability, size
 * limits and optional default value. InsertCommand reads DefaultValue to decide when to write
 * DEFAULT.
 */
using System.Data;

namespace PELNOVAN.Data.Dbo.Schema
{
    public class Column : IColumn
    {
        /// <summary>
        /// CharacterMaxLength, Precision and Scale are null when they do not apply to the column,
        /// and defaultValue is null when the column has no default.
        /// </summary>
        public Column(string columnName, System.Type clrType, DbType dbType, bool isNullable, int? characterMaxLength, byte? precision, byte? scale, IDefaultValue? defaultValue)
        {
            ColumnName = columnName;
            ClrType = clrType;
            DbType = dbType;
            IsNullable = isNullable;
            CharacterMaxLength = characterMaxLength;
            Precision = precision;
            Scale = scale;
            DefaultValue = defaultValue;
        }

        public string ColumnName { get; }

        public System.Type ClrType { get; }

        public DbType DbType { get; }

        public bool IsNullable { get; }

        public int? CharacterMaxLength { get; }

        public byte? Precision { get; }

        public byte? Scale { get; }

        public IDefaultValue? DefaultValue { get; }
    }
}

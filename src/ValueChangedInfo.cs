/*
 * Holds the comparison of one column: its name, whether it changed, and the current and original
 * values.
 */
namespace PELNOVAN.Data.Dbo
{
    public class ValueChangedInfo
    {
        public ValueChangedInfo(string columnName, bool changed, object? value, object? valueOriginal)
        {
            ColumnName = columnName;
            Changed = changed;
            Value = value;
            ValueOriginal = valueOriginal;
        }

        public string ColumnName { get; }

        public bool Changed { get; }

        public object? Value { get; }

        public object? ValueOriginal { get; }
    }
}

// Stand-in for PELNOVAN.Data.Management (NDM, another PELNOVAN library, not available here): a generation's change log.
namespace PELNOVAN.Data.Management.ChangeLog
{
    public class ChangeLog
    {
        public ChangeLog(IReadOnlyList<Column> columns, IReadOnlyList<UnmanagedHint> unmanagedHints)
        {
            Columns = columns;
            UnmanagedHints = unmanagedHints;
        }

        public IReadOnlyList<Column> Columns { get; }

        public IReadOnlyList<UnmanagedHint> UnmanagedHints { get; }
    }

    public class Column
    {
        public Column(Type propertyType, string name, object valueOld, object valueNew)
        {
            PropertyType = propertyType;
            Name = name;
            ValueOld = valueOld;
            ValueNew = valueNew;
        }

        public Type PropertyType { get; }

        public string Name { get; }

        public object ValueOld { get; }

        public object ValueNew { get; }
    }

    /// <summary>A hint on a change that the change log does not manage.</summary>
    public class UnmanagedHint
    {
    }
}

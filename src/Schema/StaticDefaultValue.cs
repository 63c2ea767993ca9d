/*
 * Default value that returns the fixed object given to its constructor on every call.
 */
namespace PELNOVAN.Data.Dbo.Schema
{
    public class StaticDefaultValue : IDefaultValue
    {
        private readonly object _defaultValue;
        public StaticDefaultValue(string definition, object defaultValue)
        {
            Definition = definition;
            // Marked atomic, so a null row value is bound as a parameter and does not produce
            // DEFAULT in the insert.
            IsAtomic = true;
            _defaultValue = defaultValue;
        }

        public string Definition { get; }

        public bool IsAtomic { get; }

        public object GetDefaulValue() => _defaultValue;
    }
}

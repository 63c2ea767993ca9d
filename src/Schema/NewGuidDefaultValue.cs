/*
 * Default value that yields a new Guid on each call; it is atomic, so a null row value is sent as
 * a parameter.
 */
using System;

namespace PELNOVAN.Data.Dbo.Schema
{
    public class NewGuidDefaultValue : IDefaultValue
    {
        public NewGuidDefaultValue(string definition)
        {
            Definition = definition;
            // Marked atomic, so InsertCommand binds the value as a parameter and does not write
            // DEFAULT.
            IsAtomic = true;
        }

        public string Definition { get; }

        public bool IsAtomic { get; }

        public object GetDefaulValue() => Guid.NewGuid();
    }
}

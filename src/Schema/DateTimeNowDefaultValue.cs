/*
 * Default value for columns whose default is the current time. It is marked non-atomic, so an
 * insert with a null value writes the SQL keyword DEFAULT and lets the database fill in the time.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PELNOVAN.Data.Dbo.Schema
{
    public class DateTimeNowDefaultValue : IDefaultValue
    {
        public DateTimeNowDefaultValue(string definition)
        {
            Definition = definition;
            // Because IsAtomic is false, InsertCommand puts DEFAULT in the column list instead of
            // a parameter whenever the row value is null.
            IsAtomic = false;
        }

        public string Definition { get; }

        public bool IsAtomic { get; }

        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Wird für einen neuen DateTime verwendet, der dann aber überschrieben wird.")]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Benötigt eigentlich nicht validiert werden.")]
        public object GetDefaulValue() => DateTime.Now;
    }
}

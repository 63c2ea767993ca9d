/*
 * Error raised when a column name is not found; it keeps the mapping and the name it was looking
 * for.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PELNOVAN.Data.Dbo.Schema
{
    [SuppressMessage("Design", "CA1032:Implement standard exception constructors", Justification = "Macht keinen Sinn hier.")]
    public class UnknownColumnException : Exception
    {
        /// <summary>
        /// The message quotes the name exactly as given, and the mapping stays available to callers
        /// that catch the exception.
        /// </summary>
        public UnknownColumnException(DbMapping dbMapping, string columnName) : base("Unknown Column \"" + columnName + "\".")
        {
            DbMapping = dbMapping;
            ColumnName = columnName;
        }

        public DbMapping DbMapping { get; }

        public string ColumnName { get; }
    }
}

/*
 * Error raised when a mapping's table is not found; the message quotes dbMapping.TableName.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PELNOVAN.Data.Dbo.Schema
{
    [SuppressMessage("Design", "CA1032:Implement standard exception constructors", Justification = "Macht keinen Sinn hier.")]
    public class UnknownTableException : Exception
    {
        public UnknownTableException(DbMapping dbMapping) : base("Unknown Table \"" + dbMapping.TableName + "\".")
        {
            DbMapping = dbMapping;
        }

        public DbMapping DbMapping { get; }
    }
}

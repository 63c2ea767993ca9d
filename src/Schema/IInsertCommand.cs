/*
 * Holds an insert statement and its parameters, builds its DbCommand from the object's values on a
 * data factory, and reads the generated identity back from that command.
 */
using System.Collections.Generic;
using System.Data.Common;
using PELNOVAN.Data.Factory;

namespace PELNOVAN.Data.Dbo.Schema
{
    public interface IInsertCommand
    {
        string CommandText { get; }

        IReadOnlyList<IParameter> Parameters { get; }

        DbCommand GetCommand(IDictionary<string, object?> objectValues, IDataFactory context);

        object? GetIdentityValue(DbCommand cmd);
    }
}

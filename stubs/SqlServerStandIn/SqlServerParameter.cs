// Stand-in for SQL Server (see SqlServerConnection): a parameter that, unlike SQLite's, takes an output direction.
using System.Data;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerParameter : SqliteParameter
    {
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }
}

// Stand-in for SQL Server, which no machine here has: an ADO.NET connection that hands the T-SQL it is given on to SQLite
// (Microsoft.Data.Sqlite), translated where SQLite speaks otherwise, and answers in SQL Server's terms from the database it holds.
// The connection string is SQLite's, e.g. "Data Source=name;Mode=Memory;Cache=Shared".
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// ServerVersion, Database and DataSource report SQLite's values here, not those of a SQL
    /// Server instance.
    /// </summary>
    public class SqlServerConnection : DbConnection
    {
        // INFORMATION_SCHEMA.COLUMNS of SQL Server, read from the tables' declarations in SQLite.
        private const string InformationSchemaColumns = @"CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_COLUMNS AS
SELECT m.name AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, c.name AS COLUMN_NAME, type_info(c.type, 'DATA_TYPE') AS DATA_TYPE,
  CASE WHEN c.""notnull"" = 0 AND c.pk = 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE,
  type_info(c.type, 'CHARACTER_MAXIMUM_LENGTH') AS CHARACTER_MAXIMUM_LENGTH,
  type_info(c.type, 'NUMERIC_PRECISION') AS NUMERIC_PRECISION, type_info(c.type, 'NUMERIC_SCALE') AS NUMERIC_SCALE,
  column_default(c.dflt_value) AS COLUMN_DEFAULT
FROM sqlite_master m JOIN pragma_table_info(m.name) c WHERE m.type = 'table'";

        public SqlServerConnection(string connectionString) => Inner = new SqliteConnection(connectionString);

        internal SqliteConnection Inner { get; }

        [AllowNull]
        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = value;
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        /// <summary>
        /// SQLite's connection throws NotSupportedException for this, where SQL Server's switches
        /// to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Close() => Inner.Close();

        public override void Open()
        {
            Inner.Open();
            // the same text forms that Microsoft.Data.Sqlite binds Guid and DateTime parameters in
            Inner.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            Inner.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture), false);
            Inner.CreateFunction("type_info", (string type, string field) => TypeInfo(type, field), true);
            Inner.CreateFunction("column_default", (string? definition) => ColumnDefault(definition), true);

            using var command = Inner.CreateCommand();
            command.CommandText = InformationSchemaColumns;
            command.ExecuteNonQuery();

            // the owner of a new database holds these permissions; REVOKE takes them away
            command.CommandText = "SELECT count(*) FROM sqlite_master WHERE name = 'fn_my_permissions'";
            if ((long)command.ExecuteScalar()! == 0)
            {
                command.CommandText = "CREATE TABLE fn_my_permissions (permission_name nvarchar(128));" +
                    "INSERT INTO fn_my_permissions VALUES ('VIEW DEFINITION'), ('ALTER ANY SCHEMA')";
                command.ExecuteNonQuery();
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new SqlServerCommand(Inner.CreateCommand()) { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }

        // DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION or NUMERIC_SCALE of a declared type such as nvarchar(50) or decimal(18,2)
        private static object? TypeInfo(string type, string field)
        {
            var match = Regex.Match(type, @"^(\w+)\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+)\s*)?\))?");
            var name = match.Groups[1].Value.ToLowerInvariant();
            int? Argument(int group) => match.Groups[group].Success ? int.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture) : null;

            return field switch
            {
                "DATA_TYPE" => name == "integer" ? "int" : name,
                "CHARACTER_MAXIMUM_LENGTH" => name is "char" or "varchar" or "nchar" or "nvarchar" or "binary" or "varbinary" ? Argument(2)
                    : name is "text" or "image" ? int.MaxValue : name == "ntext" ? int.MaxValue / 2 : null,
                "NUMERIC_PRECISION" => name is "decimal" or "numeric" ? Argument(2) : null,
                _ => name is "decimal" or "numeric" ? Argument(3) : null
            };
        }

        // SQL Server's stored form of a default: (newid()), ('x'), (N'x'), ((0))
        private static string? ColumnDefault(string? definition)
        {
            if (definition == null)
            {
                return null;
            }

            while (definition.StartsWith('(') && definition.EndsWith(')'))
            {
                definition = definition[1..^1];
            }

            var nvarchar = Regex.Match(definition, @"^CAST\('(.*)' AS nvarchar\)$");
            if (nvarchar.Success)
            {
                return $"(N'{nvarchar.Groups[1].Value}')";
            }

            return decimal.TryParse(definition, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? $"(({definition}))" : $"({definition})";
        }
    }
}

// Stand-in for SQL Server (see SqlServerConnection): a command that translates T-SQL for SQLite, runs it,
// sets the output parameter of SCOPE_IDENTITY() and reads the results back as SQL Server's types.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerCommand : DbCommand
    {
        private static readonly Regex ScopeIdentity = new(@";?\s*SELECT\s+(@\w+)\s*=\s*SCOPE_IDENTITY\(\)", RegexOptions.IgnoreCase);
        private static readonly Regex CreateTable = new(@"CREATE\s+TABLE\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
        private static readonly Regex Where = new(@"^\s*(?:UPDATE|DELETE)\s+(?:FROM\s+)?(?:\[?\w+\]?\.)?\[?(\w+)\]?.*?\bWHERE\b(.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // the CLR types that SQL Server gives for its data types
        private static readonly Dictionary<string, Type> Types = new()
        {
            ["int"] = typeof(int),
            ["integer"] = typeof(int),
            ["bit"] = typeof(bool),
            ["decimal"] = typeof(decimal),
            ["datetime"] = typeof(DateTime),
            ["uniqueidentifier"] = typeof(Guid)
        };

        private readonly SqliteCommand _command;

        internal SqlServerCommand(SqliteCommand command) => _command = command;

        [AllowNull]
        public override string CommandText { get; set; } = "";

        public override int CommandTimeout
        {
            get => _command.CommandTimeout;
            set => _command.CommandTimeout = value;
        }

        /// <summary>
        /// CommandType is kept but ignored, so every command runs as text, while SqlCommand with
        /// StoredProcedure calls the named procedure.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>
        /// Setting Connection does not rebind the command: it still runs on the SQLite connection
        /// it came from, unlike SqlCommand.
        /// </summary>
        protected override DbConnection? DbConnection { get; set; }

        protected override DbParameterCollection DbParameterCollection => _command.Parameters;

        protected override DbTransaction? DbTransaction
        {
            get => _command.Transaction;
            set => _command.Transaction = (SqliteTransaction?)value;
        }

        public override void Cancel() => _command.Cancel();

        public override void Prepare() => _command.Prepare();

        public override int ExecuteNonQuery() => Execute(_command.ExecuteNonQuery);

        public override object? ExecuteScalar()
        {
            using var reader = ExecuteDbDataReader(CommandBehavior.Default);
            return reader.Read() ? reader.GetValue(0) : null;
        }

        protected override DbParameter CreateDbParameter() => new SqlServerParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Execute(ReadAll);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _command.Dispose();
            }
            base.Dispose(disposing);
        }

        private T Execute<T>(Func<T> execute)
        {
            // Only the form SELECT @p = SCOPE_IDENTITY() is handled: it is cut out, and the
            // parameter is filled from SQLite's last_insert_rowid after the statement runs; any
            // other use of SCOPE_IDENTITY fails in SQLite.
            var scopeIdentity = ScopeIdentity.Match(CommandText);
            _command.CommandText = Translate(scopeIdentity.Success ? CommandText.Remove(scopeIdentity.Index, scopeIdentity.Length) : CommandText);

            // SQL Server can't compare text, ntext, image and xml with =
            var where = Where.Match(CommandText);
            // Only the WHERE clauses of UPDATE and DELETE that name bracketed columns are checked,
            // and the error is a SqliteException; SQL Server raises SqlException error 402 in any
            // statement.
            if (where.Success && Run($"SELECT group_concat(name) FROM pragma_table_info('{where.Groups[1].Value}') WHERE lower(type) IN ('text', 'ntext', 'image', 'xml')") is string columns
                && columns.Split(',').FirstOrDefault(column => Regex.IsMatch(where.Groups[2].Value, $@"\[{Regex.Escape(column)}\]\s*=")) is { } compared)
            {
                throw new SqliteException($"The data type of [{compared}] is incompatible in the equal to operator.", 402);
            }

            var result = execute();

            if (scopeIdentity.Success)
            {
                var parameter = Parameters[scopeIdentity.Groups[1].Value];
                var id = (long)Run("SELECT last_insert_rowid()")!;
                parameter.Value = parameter.DbType switch
                {
                    DbType.Int64 => id,
                    DbType.Int16 => (short)id,
                    DbType.Decimal => (decimal)id,
                    _ => (object)(int)id
                };
            }

            // a rowversion column gets a new value on every insert and update
            foreach (Match table in CreateTable.Matches(CommandText))
            {
                // Rowversion triggers exist only for tables created through this command, and they
                // write random bytes, whereas SQL Server's rowversion is a database-wide
                // increasing counter.
                var name = table.Groups[1].Value;
                if (Run($"SELECT name FROM pragma_table_info('{name}') WHERE lower(type) = 'rowversion'") is string column)
                {
                    foreach (var action in new[] { "INSERT", "UPDATE" })
                    {
                        Run($"CREATE TRIGGER [{name}_{column}_{action}] AFTER {action} ON [{name}] BEGIN UPDATE [{name}] SET [{column}] = randomblob(8) WHERE _rowid_ = NEW._rowid_; END");
                    }
                }
            }

            return result;
        }

        private object? Run(string sql)
        {
            using var command = _command.Connection!.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _command.Transaction;
            return command.ExecuteScalar();
        }

        private static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bN'((?:[^']|'')*)'", "CAST('$1' AS nvarchar)");
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "(-1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", "INFORMATION_SCHEMA_COLUMNS", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bfn_my_permissions\s*\([^)]*\)", "fn_my_permissions", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*REVOKE\s+(.+?)\s+(?:TO|FROM)\s+\S+\s*$", "DELETE FROM fn_my_permissions WHERE permission_name = '$1'", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"INSERT\s+INTO\s+(\S+)\s*\(([^)]*)\)\s*VALUES\s*\(([^)]*)\)", WithoutDefaults, RegexOptions.IgnoreCase);
        }

        // SQLite has no DEFAULT in VALUES: the column is left out of the INSERT instead
        private static string WithoutDefaults(Match insert)
        {
            var table = insert.Groups[1].Value;
            var pairs = insert.Groups[2].Value.Split(',').Zip(insert.Groups[3].Value.Split(',')).ToList();
            if (!pairs.Any(pair => pair.Second.Trim().Equals("DEFAULT", StringComparison.OrdinalIgnoreCase)))
            {
                return insert.Value;
            }

            pairs.RemoveAll(pair => pair.Second.Trim().Equals("DEFAULT", StringComparison.OrdinalIgnoreCase));
            return pairs.Count == 0
                ? $"INSERT INTO {table} DEFAULT VALUES"
                : $"INSERT INTO {table} ({string.Join(",", pairs.Select(pair => pair.First))}) VALUES ({string.Join(",", pairs.Select(pair => pair.Second))})";
        }

        private DbDataReader ReadAll()
        {
            // Only the first result set is returned, read fully into memory, whereas SqlDataReader
            // streams rows and offers NextResult.
            using var reader = _command.ExecuteReader();
            var declaredTypes = Enumerable.Range(0, reader.FieldCount).Select(i => Types.GetValueOrDefault(reader.GetDataTypeName(i).ToLowerInvariant())).ToList();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }

            // a column of an expression takes the type of its values, an integer that of SQL Server's int
            var table = new DataTable();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var valueType = rows.Select(row => row[i]).FirstOrDefault(value => value != DBNull.Value)?.GetType();
                table.Columns.Add(reader.GetName(i), declaredTypes[i] ?? (valueType == typeof(long) ? typeof(int) : valueType ?? typeof(object)));
            }

            foreach (var row in rows)
            {
                table.Rows.Add(row.Select((value, i) => value == DBNull.Value ? value : ToType(value, table.Columns[i].DataType)).ToArray());
            }

            return table.CreateDataReader();
        }

        private static object ToType(object value, Type type) =>
            value is string text && type == typeof(Guid) ? Guid.Parse(text) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}

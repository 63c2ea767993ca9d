/*
 * Gives each test its own database and DbContext and makes that context the current scope for
 * db-objects. The constructor builds a data factory over a fresh in-memory database, runs the
 * given DDL and insert statements, and then sets itself as DbContext.Scope. Dispose puts NoScope
 * back and closes the connection. Named contexts are answered from a dictionary that the test
 * fills.
 */
using PELNOVAN.Data.Dbo.DbContextScope;
using PELNOVAN.Data.Factory;
using SqlServerStandIn;

// DbContext.Scope and the NDM context are process-wide
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELNOVAN.Data.Dbo.Tests
{
    /// <summary>
    ///   The caller's scope: a DbContext over a database of its own in the SQL Server stand-in, set as DbContext.Scope.
    /// </summary>
    public sealed class Database : IScope, IDisposable
    {
        /// <summary>
        /// The column defaults feed the new-row tests: a quoted string with a doubled quote,
        /// newid() and getdate(), and a bit and a decimal in double parentheses; nvarchar(10) and
        /// varbinary(4) supply the length limits.
        /// </summary>
        public const string Person = "CREATE TABLE [Person] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(10) NOT NULL DEFAULT (N'new'), " +
            "[Note] varchar(max) NULL DEFAULT ('it''s'), [Code] uniqueidentifier NOT NULL DEFAULT (newid()), [Created] datetime NULL DEFAULT (getdate()), " +
            "[Active] bit NOT NULL DEFAULT ((1)), [Amount] decimal(18,2) NULL DEFAULT ((0)), [Data] varbinary(4) NULL)";

        public const string Item = "CREATE TABLE [Item] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(50) NULL, [RowID] rowversion)";

        public const string Doc = "CREATE TABLE [Doc] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Title] nvarchar(10) NULL, [ObjectGUID] uniqueidentifier NULL, [RowID] rowversion)";

        public const string Line = "CREATE TABLE [Line] ([Id] int IDENTITY(1,1) PRIMARY KEY, [DocId] int NOT NULL, [Sort] int NOT NULL)";

        public Database(params string[] ddl) : this(null, ddl)
        {
        }

        /// <summary>
        /// Settings may be null, as the other constructor passes; the statements run in order
        /// through Execute before this scope becomes current.
        /// </summary>
        public Database(Settings settings, params string[] ddl)
        {
            DataFactory = NewDataFactory();
            DbContext = new DbContext(DataFactory, settings, null);
            foreach (var sql in ddl)
            {
                Execute(sql);
            }
            DbContext.Scope = this;
        }

        public DataFactory DataFactory { get; }

        public DbContext DbContext { get; }

        public Dictionary<string, DbContext> NamedDbContexts { get; } = new();

        /// <summary>
        /// Each call names the in-memory database with a new Guid and asks for a shared cache, so
        /// every test works on a separate database.
        /// </summary>
        public static DataFactory NewDataFactory() => new(new SqlServerConnection($"Data Source={Guid.NewGuid()};Mode=Memory;Cache=Shared"));

        public DbContext GetDbContext() => DbContext;

        public DbContext GetNamedDbContext(string name) => NamedDbContexts[name];

        /// <summary>
        /// Runs the SQL on the factory's own connection inside its current transaction and returns
        /// the first column of the first row, or null when there are no rows.
        /// </summary>
        public object Execute(string sql)
        {
            using var command = DataFactory.Connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = DataFactory.Transaction;
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            // Scope is reset before the connection closes, so no later code in the test run
            // reaches this context over a closed connection.
            DbContext.Scope = NoScope.Instance;
            DataFactory.Connection.Dispose();
        }
    }
}

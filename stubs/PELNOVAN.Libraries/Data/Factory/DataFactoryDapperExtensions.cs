// Stand-in for PELNOVAN.Data.Factory.Dapper (another PELNOVAN library, not available here):
// Dapper calls on a data factory's connection, inside its open transaction.
using Dapper;
using SqlKata;
using SqlKata.Compilers;

namespace PELNOVAN.Data.Factory.Dapper
{
    public static class DataFactoryDapperExtensions
    {
        public static T ExecuteScalar<T>(this IDataFactory dataFactory, string sql) =>
            dataFactory.Connection.ExecuteScalar<T>(sql, transaction: dataFactory.Transaction)!;

        public static IEnumerable<T> Query<T>(this IDataFactory dataFactory, string sql, object? param = null, int? commandTimeout = null) =>
            dataFactory.Connection.Query<T>(sql, param, dataFactory.Transaction, commandTimeout: commandTimeout);

        public static IEnumerable<T> Query<T>(this IDataFactory dataFactory, string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) =>
            dataFactory.Query<T>(sql, new DynamicParameters(parameters), commandTimeout);

        public static IEnumerable<T> Query<T>(this IDataFactory dataFactory, Query query, int? commandTimeout = null)
        {
            var compiled = new SqlServerCompiler().Compile(query);
            return dataFactory.Query<T>(compiled.Sql, new DynamicParameters(compiled.NamedBindings), commandTimeout);
        }

        public static Task<IEnumerable<T>> QueryAsync<T>(this IDataFactory dataFactory, string sql, object? param = null, int? commandTimeout = null) =>
            dataFactory.Connection.QueryAsync<T>(sql, param, dataFactory.Transaction, commandTimeout);

        public static Task<IEnumerable<T>> QueryAsync<T>(this IDataFactory dataFactory, string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) =>
            dataFactory.QueryAsync<T>(sql, new DynamicParameters(parameters), commandTimeout);

        public static Task<IEnumerable<T>> QueryAsync<T>(this IDataFactory dataFactory, Query query, int? commandTimeout = null)
        {
            var compiled = new SqlServerCompiler().Compile(query);
            return dataFactory.QueryAsync<T>(compiled.Sql, new DynamicParameters(compiled.NamedBindings), commandTimeout);
        }
    }
}

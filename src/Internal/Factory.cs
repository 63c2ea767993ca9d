/*
 * Creates database objects in two ways. Single objects are loaded by id through the object's own
 * Load or LoadAsync. Bulk results come from rows returned by the DataFactory of the object's
 * DbContext. Each GetAll and GetAllAsync overload runs its query and then passes the rows to the
 * IEnumerable<TRow> GetAll, which builds one object per row and fills the requested list type,
 * List<TDbo> by default. The async overloads await only the query; building the objects runs
 * synchronously afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELNOVAN.Data.Factory.Dapper;
using PELNOVAN.Tools.Collections.ChangeTrackingList;
using SqlKata;

namespace PELNOVAN.Data.Dbo.Internal
{
    public static class Factory<TId> where TId : struct
    {

        public static TDbo Get<TDbo>(TId id, bool throwExceptionIfNotExists = true) where TDbo : class, IDbObject<TId>, new()
        {
            // The instance comes from the compiled constructor with DbObjectArgs.NoNewRow and is
            // filled afterwards by Load.
            var dbObject = Expressions.CreateInstance<TDbo>.Delegate(DbObjectArgs.NoNewRow);
            dbObject.Load(id);

            // With the flag false, a missing record is not an error; the caller gets the object
            // back and must check Exists itself.
            if (throwExceptionIfNotExists)
                if (!dbObject.Exists)
                    throw new DbObjectNotExistsException(dbObject);

            return dbObject;
        }

        public static async Task<TDbo> GetAsync<TDbo>(TId id, bool throwExceptionIfNotExists = true) where TDbo : class, IDbObject<TId>, new()
        {
            var dbObject = Expressions.CreateInstance<TDbo>.Delegate(DbObjectArgs.NoNewRow);
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's synchronization context.
            await dbObject.LoadAsync(id).ConfigureAwait(false);

            if (throwExceptionIfNotExists)
                if (!dbObject.Exists)
                    throw new DbObjectNotExistsException(dbObject);

            return dbObject;
        }

        public static async Task<List<TDbo>> GetAllAsync<TDbo, TRow>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new()
        {
            // Defaults TList to List<TDbo>; the TList overloads let the caller choose any
            // IList<TDbo> with a parameterless constructor.
            return GetAll<TDbo, TRow, List<TDbo>>(await DbContext.GetDbContext<TDbo>().DataFactory.QueryAsync<TRow>(sql, param, commandTimeout).ConfigureAwait(false));
        }

        public static async Task<TList> GetAllAsync<TDbo, TRow, TList>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return GetAll<TDbo, TRow, TList>(await DbContext.GetDbContext<TDbo>().DataFactory.QueryAsync<TRow>(sql, param, commandTimeout).ConfigureAwait(false));
        }

        /// <summary>
        /// Same as the overloads above, except that parameters arrive as key/value pairs and are
        /// handed unchanged to QueryAsync.
        /// </summary>
        public static async Task<List<TDbo>> GetAllAsync<TDbo, TRow>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new()
        {
            return GetAll<TDbo, TRow, List<TDbo>>(await DbContext.GetDbContext<TDbo>().DataFactory.QueryAsync<TRow>(sql, parameters, commandTimeout).ConfigureAwait(false));
        }

        public static async Task<TList> GetAllAsync<TDbo, TRow, TList>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return GetAll<TDbo, TRow, TList>(await DbContext.GetDbContext<TDbo>().DataFactory.QueryAsync<TRow>(sql, parameters, commandTimeout).ConfigureAwait(false));
        }

        /// <summary>
        /// Passes a SqlKata Query object instead of SQL text to QueryAsync.
        /// </summary>
        public static async Task<List<TDbo>> GetAllAsync<TDbo, TRow>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new()
        {
            return GetAll<TDbo, TRow, List<TDbo>>(await DbContext.GetDbContext<TDbo>().DataFactory.QueryAsync<TRow>(query, commandTimeout).ConfigureAwait(false));
        }

        public static async Task<TList> GetAllAsync<TDbo, TRow, TList>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return GetAll<TDbo, TRow, TList>(await DbContext.GetDbContext<TDbo>().DataFactory.QueryAsync<TRow>(query, commandTimeout).ConfigureAwait(false));
        }

        /// <summary>
        /// Synchronous counterparts of the async overloads, matching them one to one by argument
        /// shape.
        /// </summary>
        public static List<TDbo> GetAll<TDbo, TRow>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new()
        {
            return GetAll<TDbo, TRow, List<TDbo>>(DbContext.GetDbContext<TDbo>().DataFactory.Query<TRow>(sql, param, commandTimeout));
        }

        public static TList GetAll<TDbo, TRow, TList>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return GetAll<TDbo, TRow, TList>(DbContext.GetDbContext<TDbo>().DataFactory.Query<TRow>(sql, param, commandTimeout));
        }

        public static List<TDbo> GetAll<TDbo, TRow>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new()
        {
            return GetAll<TDbo, TRow, List<TDbo>>(DbContext.GetDbContext<TDbo>().DataFactory.Query<TRow>(sql, parameters, commandTimeout));
        }

        public static TList GetAll<TDbo, TRow, TList>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return GetAll<TDbo, TRow, TList>(DbContext.GetDbContext<TDbo>().DataFactory.Query<TRow>(sql, parameters, commandTimeout));
        }

        public static List<TDbo> GetAll<TDbo, TRow>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new()
        {
            return GetAll<TDbo, TRow, List<TDbo>>(DbContext.GetDbContext<TDbo>().DataFactory.Query<TRow>(query, commandTimeout));
        }

        public static TList GetAll<TDbo, TRow, TList>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return GetAll<TDbo, TRow, TList>(DbContext.GetDbContext<TDbo>().DataFactory.Query<TRow>(query, commandTimeout));
        }

        public static TList GetAll<TDbo, TRow, TList>(IEnumerable<TRow> rows) where TDbo : class, IDbObject<TRow, TId>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            // Requires TList to have a parameterless constructor; the list starts empty and
            // receives objects in row order.
            var list = new TList();

            // Only lists implementing IChangeTrackingListInitSupport get the BeginInit/EndInit
            // bracket; for other lists the cast yields null and both calls are skipped.
            var listChangeTracking = list as IChangeTrackingListInitSupport;

            // Reading the delegates into locals before the loop triggers their static
            // initialization here, so any failure there happens before BeginInit and before the
            // first row.
            var createInstance = Expressions.CreateInstance<TDbo>.Delegate;
            var getId = Expressions.IdProperty<TDbo, TRow, TId>.GetDelegate;

            listChangeTracking?.BeginInit();
            try
            {
                foreach (var row in rows)
                {
                    var dbObject = createInstance(DbObjectArgs.NoNewRow);
                    // Reads the primary-key property from the row; a nullable key that is null
                    // aborts the whole load with InvalidOperationException.
                    var id = getId(row);
                    if (id is null)
                        throw new System.InvalidOperationException("Id is null.");

                    dbObject.Load(row, id.Value);
                    list.Add(dbObject);
                }
            }
            finally
            {
                // Runs even when a row throws, so the list never stays in init mode. Objects added
                // before the failure remain, but the exception propagates and the list is not
                // returned.
                listChangeTracking?.EndInit();
            }

            return list;
        }

    }
}

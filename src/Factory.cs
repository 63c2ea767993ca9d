/*
 * Forwards every call unchanged to Internal.Factory<int>, so callers get objects with int keys
 * without naming the key type themselves. Single objects are loaded by id. Lists come from one of
 * four sources: SQL with a parameter object, SQL with name and value pairs, a SqlKata Query, or
 * rows already loaded. Each source has a List<TDbo> overload and a TList overload for callers who
 * want their own list type, and every database source also has an async variant. No state is kept
 * here, so calls can be made in any order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELNOVAN.Data.Dbo.Internal;
using SqlKata;

namespace PELNOVAN.Data.Dbo
{
    public static class Factory
    {
        /// <summary>
        /// Passes id and throwExceptionIfNotExists straight through, so what happens for a missing
        /// id is decided by the internal factory, not here.
        /// </summary>
        public static TDbo Get<TDbo>(int id, bool throwExceptionIfNotExists = true) where TDbo : class, Internal.IDbObject<int>, new()
        {
            return Dbo.Internal.Factory<int>.Get<TDbo>(id, throwExceptionIfNotExists);
        }

        /// <summary>
        /// ConfigureAwait(false) lets the rest of the method run on any thread pool thread instead
        /// of the caller's captured context.
        /// </summary>
        public static async Task<TDbo> GetAsync<TDbo>(int id, bool throwExceptionIfNotExists = true) where TDbo : class, Internal.IDbObject<int>, new()
        {
            return await Dbo.Internal.Factory<int>.GetAsync<TDbo>(id, throwExceptionIfNotExists).ConfigureAwait(false);
        }

        /// <summary>
        /// TRow is the row shape that the query results are read into, and TDbo wraps one row
        /// through IDbObject&lt;TRow, int&gt;; param is handed on as given, whether it is null or
        /// not.
        /// </summary>
        public static List<TDbo> GetAll<TDbo, TRow>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new()
        {
            return Dbo.Internal.Factory<int>.GetAll<TDbo, TRow>(sql, param, commandTimeout);
        }

        /// <summary>
        /// TList must have a parameterless constructor, which lets the internal factory create the
        /// list it fills, for example a custom collection that implements IList&lt;TDbo&gt;.
        /// </summary>
        public static TList GetAll<TDbo, TRow, TList>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return Dbo.Internal.Factory<int>.GetAll<TDbo, TRow, TList>(sql, param, commandTimeout);
        }

        /// <summary>
        /// Same as the param object overload, but the parameters arrive as name and value pairs,
        /// which suits parameter sets that are built at run time.
        /// </summary>
        public static List<TDbo> GetAll<TDbo, TRow>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new()
        {
            return Dbo.Internal.Factory<int>.GetAll<TDbo, TRow>(sql, parameters, commandTimeout);
        }

        public static TList GetAll<TDbo, TRow, TList>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return Dbo.Internal.Factory<int>.GetAll<TDbo, TRow, TList>(sql, parameters, commandTimeout);
        }

        /// <summary>
        /// Takes a SqlKata Query instead of SQL text, and commandTimeout is forwarded unchanged.
        /// </summary>
        public static List<TDbo> GetAll<TDbo, TRow>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new()
        {
            return Dbo.Internal.Factory<int>.GetAll<TDbo, TRow>(query, commandTimeout);
        }

        public static TList GetAll<TDbo, TRow, TList>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return Dbo.Internal.Factory<int>.GetAll<TDbo, TRow, TList>(query, commandTimeout);
        }

        /// <summary>
        /// The async overloads match the synchronous ones one for one; each awaits with
        /// ConfigureAwait(false) and returns the internal result unchanged.
        /// </summary>
        public static async Task<List<TDbo>> GetAllAsync<TDbo, TRow>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new()
        {
            return await Dbo.Internal.Factory<int>.GetAllAsync<TDbo, TRow>(sql, param, commandTimeout).ConfigureAwait(false);
        }

        public static async Task<TList> GetAllAsync<TDbo, TRow, TList>(string sql, object? param = null, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return await Dbo.Internal.Factory<int>.GetAllAsync<TDbo, TRow, TList>(sql, param, commandTimeout).ConfigureAwait(false);
        }

        public static async Task<List<TDbo>> GetAllAsync<TDbo, TRow>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new()
        {
            return await Dbo.Internal.Factory<int>.GetAllAsync<TDbo, TRow>(sql, parameters, commandTimeout).ConfigureAwait(false);
        }

        public static async Task<TList> GetAllAsync<TDbo, TRow, TList>(string sql, IEnumerable<KeyValuePair<string, object?>> parameters, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return await Dbo.Internal.Factory<int>.GetAllAsync<TDbo, TRow, TList>(sql, parameters, commandTimeout).ConfigureAwait(false);
        }

        public static async Task<List<TDbo>> GetAllAsync<TDbo, TRow>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new()
        {
            return await Dbo.Internal.Factory<int>.GetAllAsync<TDbo, TRow>(query, commandTimeout).ConfigureAwait(false);
        }

        public static async Task<TList> GetAllAsync<TDbo, TRow, TList>(Query query, int? commandTimeout = null) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return await Dbo.Internal.Factory<int>.GetAllAsync<TDbo, TRow, TList>(query, commandTimeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Has no SQL, timeout or async variant, because the rows are already in memory and only
        /// need wrapping into TDbo objects inside a TList.
        /// </summary>
        public static TList GetAll<TDbo, TRow, TList>(IEnumerable<TRow> rows) where TDbo : class, IDbObject<TRow, int>, new() where TRow : class, new() where TList : IList<TDbo>, new()
        {
            return Dbo.Internal.Factory<int>.GetAll<TDbo, TRow, TList>(rows);
        }
    }
}

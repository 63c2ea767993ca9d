/*
 * Wraps a database object and re-reads its Row and Store on each access, so both reflect later
 * changes to the object.
 */
using System.Linq.Expressions;

namespace PELNOVAN.Data.Dbo.Internal
{
    public class DbObjectRegion<TDbo, TRow, TId> : IDbObjectRegion<TDbo, TRow, TId>
        where TDbo : class, IDbObject<TRow, TId> where TRow : class, new() where TId : struct
    {
        public DbObjectRegion(TDbo dbObject)
        {
            DbObject = dbObject;
        }

        public TDbo DbObject { get; }

        public TRow Row => DbObject.Row;

        protected internal object Store => DbObject.Store;

    }

}

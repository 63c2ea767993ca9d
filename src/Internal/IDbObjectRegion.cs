/*
 * Exposes a typed db-object together with its typed row.
 */
namespace PELNOVAN.Data.Dbo.Internal
{
    public interface IDbObjectRegion<TDbo, TRow, TId>
    {
        TDbo DbObject { get; }

        TRow Row { get; }
    }
}

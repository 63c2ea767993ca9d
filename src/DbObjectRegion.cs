/*
 * Region over a DbObject type, with the key type fixed to int.
 */
namespace PELNOVAN.Data.Dbo
{
  public class DbObjectRegion< TDbo , TRow > : Internal.DbObjectRegion< TDbo , TRow , int > , IDbObjectRegion< TDbo , TRow >
    where TDbo : DbObject< TRow > , new()
    where TRow : class , new()
  {
    public DbObjectRegion( TDbo dbObject ) : base( dbObject )
    {
    }
  }
}

/*
 * Fixes the internal region interface's key type to int, leaving only the db-object and row types.
 */
namespace PELNOVAN.Data.Dbo
{
  public interface IDbObjectRegion< TDbo , TRow > : Internal.IDbObjectRegion< TDbo , TRow , int >
  {
  }
}

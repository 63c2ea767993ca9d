/*
 * Fixes the internal interface's key type to int, so callers name only the row type.
 */
namespace PELNOVAN.Data.Dbo
{
  public interface IDbObject< TRow > : Internal.IDbObject< TRow, int > where TRow : class, new()
  {
  }
}

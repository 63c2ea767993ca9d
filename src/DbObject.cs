/*
 * Database object with an int key; a new id is the table's largest primary key plus one.
 */
namespace PELNOVAN.Data.Dbo
{
  public class DbObject< TRow > : Internal.DbObject< TRow, int >, IDbObject< TRow > where TRow : class, new()
  {
    public DbObject()
    {
    }


    public DbObject( DbObjectArgs args )
      : base( args )
    {
    }


    protected override int GetNextId() => DbObjectHelper.GetNextId( DbMapping, DbContext.DataFactory );
  }
}

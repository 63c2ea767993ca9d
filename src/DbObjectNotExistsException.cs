/*
 * Exception for a missing database object; the message includes the object's Id, and the object
 * stays available through DbObject.
 */
namespace PELNOVAN.Data.Dbo
{
  public class DbObjectNotExistsException : Exception
  {
    private static string GetMessage( Internal.IDbObject dbObject ) => $"The db-object {dbObject.Id} does not exist in the database.";

    public DbObjectNotExistsException( Internal.IDbObject dbObject ) : base( GetMessage( dbObject ) )
    {
      DbObject = dbObject;
    }


    public Internal.IDbObject DbObject
    {
      get;
    }
  }
}

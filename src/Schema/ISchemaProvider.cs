/*
 * Gives the table schema that a db-object mapping describes.
 */
namespace PELNOVAN.Data.Dbo.Schema
{
    public interface ISchemaProvider
    {
        ITable GetSchema(DbMapping dbMapping);
    }
}

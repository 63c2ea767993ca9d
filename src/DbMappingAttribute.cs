namespace PELNOVAN.Data.Dbo
{
  /// <summary>
  ///   Maps the database table <see cref="TableName" /> and the name of the primary key column
  ///   of the database table <see cref="PrimaryKeyColumnName" />. The <see cref="ConcurrencyStrategy" />  specifies,
  ///   the method to recognize that the database object has changed between reading and updating.
  /// </summary>
  [AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = false )]
  public class DbMappingAttribute : Attribute
  {
    public DbMappingAttribute( string tableName, string primaryKeyColumnName )
    {
      DbMapping = new( tableName, primaryKeyColumnName );
    }


    public DbMappingAttribute( string tableName, string primaryKeyColumnName,
      bool identityPrimaryKey = DbMapping.IdentityPrimaryKeyDefault,
      bool ndmObjectManaged = DbMapping.NdmObjectManagedDefault,
      string ndmObjectColumnName = DbMapping.NdmObjectColumnNameDefault,
      ConcurrencyStrategy concurrencyStrategy = DbMapping.ConcurrencyStrategyDefault,
      string rowVersionColumnName = DbMapping.RowVersionColumnNameDefault,
      string? dbContextName = null, string? tableSchema = null )
    {
      DbMapping = new(
        tableName, primaryKeyColumnName, identityPrimaryKey, ndmObjectManaged, ndmObjectColumnName,
        concurrencyStrategy, rowVersionColumnName, dbContextName, tableSchema
      );
    }


    public DbMapping DbMapping
    {
      get;
    }
  }
}

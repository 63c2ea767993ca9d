/*
 * Resolves database contexts and table schemas through two static settings. A type's mapping comes
 * from DbMappingProvider. Its DbContextName selects a named context from Scope, and a null name
 * selects the default context instead. Both statics can be replaced and are read on every call,
 * not cached.
 */
using PELNOVAN.Data.Dbo.DbContextScope;
using PELNOVAN.Data.Dbo.Mapping;
using PELNOVAN.Data.Dbo.Schema;
using PELNOVAN.Data.Dbo.Schema.SqlServer;
using PELNOVAN.Data.Factory;
using PELNOVAN.Data.Transactions;

using JetBrains.Annotations;

namespace PELNOVAN.Data.Dbo
{
  public class DbContext
  {
    public static DbContext GetDefaultDbContext() => Scope.GetDbContext();

    public static DbContext GetDbContext< T >() where T : class, Internal.IDbObject =>
      GetDbContext( DbMappingProvider.GetDbMapping( typeof( T ) ) );

    public static DbContext GetDbContext( DbMapping dbMapping ) => GetDbContext( dbMapping.DbContextName );

    public static DbContext GetDbContext( string? name )
    {
      if ( name is null )
      {
        return GetDefaultDbContext();
      }

      return Scope.GetNamedDbContext( name );
    }

    public static ITableExt< T > GetSchema< T >() where T : class, Internal.IDbObject => GetSchema<T>( DbMappingProvider.GetDbMapping( typeof( T ) ) );

    /// <summary>
    /// The context is chosen by the mapping's own context name, and that context's schema provider
    /// builds the schema that TableExt wraps.
    /// </summary>
    public static ITableExt< T > GetSchema< T >( DbMapping dbMapping )
      where T : Internal.IDbObject =>
      new TableExt< T >( GetDbContext( dbMapping ).SchemaProvider.GetSchema( dbMapping ) );


    public static IScope Scope
    {
      get;
      set;
    } = NoScope.Instance;


    public static IDbMappingProvider DbMappingProvider
    {
      get;
      set;
    } = new DbMappingProvider();


    /// <summary>
    /// A null settings argument becomes a new Settings and a null schema provider becomes a SQL
    /// Server one, so neither property is null after construction.
    /// </summary>
    public DbContext( [NotNull] IDataFactory dataFactory, Settings? settings, ISchemaProvider? schemaProvider )
    {
      if ( schemaProvider is null )
      {
        schemaProvider = new SqlServerSchemaProvider(true);
      }

      if ( settings is null )
      {
        settings = new();
      }

      DataFactory = dataFactory;
      SchemaProvider = schemaProvider;
      Settings = settings;
      Values = new Dictionary< string, object? >();
    }


    public DbContext( IDataFactory dataFactory ) : this( dataFactory, null, null )
    {
    }


    public IDataFactory DataFactory
    {
      get;
    }


    public ISchemaProvider SchemaProvider
    {
      get;
    }


    public Settings Settings
    {
      get;
    }


    public IDictionary< string, object?> Values
    {
      get;
    }


    /// <summary>
    /// Throws if the key is absent or if the stored value is not a T.
    /// </summary>
    public T GetValue< T >( string key ) => (T) Values[ key ]!;


    public ConditionalTransaction GetNewConditionalTransaction() => new( DataFactory );
  }
}

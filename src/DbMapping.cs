/*
 * Holds one immutable description of how a class maps to a table: table name and schema, primary
 * key column, identity flag, object column, concurrency strategy, row version column and context
 * name. Every property is set once in the constructor and has no setter. Equality and hashing
 * compare all eight properties by value, so two separately built mappings with the same settings
 * count as equal.
 */
namespace PELNOVAN.Data.Dbo
{
  public class DbMapping : IEquatable< DbMapping >
  {
    public const bool IdentityPrimaryKeyDefault = true;


    public const bool NdmObjectManagedDefault = false;


    public const string NdmObjectColumnNameDefault = "ObjectGUID";


    public const string RowVersionColumnNameDefault = "RowID";


    public const ConcurrencyStrategy ConcurrencyStrategyDefault = ConcurrencyStrategy.Query;


    /// <summary>
    /// Takes the public defaults for every optional setting and passes null for the context name;
    /// the schema is also left null, because the chained constructor's default applies.
    /// </summary>
    public DbMapping( string tableName, string primaryKeyColumnName )
      : this(
        tableName, primaryKeyColumnName, IdentityPrimaryKeyDefault, NdmObjectManagedDefault, NdmObjectColumnNameDefault, ConcurrencyStrategyDefault,
        RowVersionColumnNameDefault, null
      )
    {
    }


    public DbMapping( string tableName, string primaryKeyColumnName, bool identityPrimaryKey = IdentityPrimaryKeyDefault, bool ndmObjectManaged = NdmObjectManagedDefault,
      string ndmObjectColumnName = NdmObjectColumnNameDefault, ConcurrencyStrategy concurrencyStrategy = ConcurrencyStrategyDefault,
      string rowVersionColumnName = RowVersionColumnNameDefault,
      string? dbContextName = null, string? tableSchema = null
    )
    {
      // The table name and optional schema are combined into a single TableName value, and that
      // value is what equality and hashing compare.
      TableName = new TableName( tableName, tableSchema );
      PrimaryKeyColumnName = primaryKeyColumnName;
      IdentityPrimaryKey = identityPrimaryKey;
      NdmObjectManaged = ndmObjectManaged;
      NdmObjectColumnName = ndmObjectColumnName;
      ConcurrencyStrategy = concurrencyStrategy;
      RowVersionColumnName = rowVersionColumnName;
      DbContextName = dbContextName;
    }


    public TableName TableName
    {
      get;
    }


    public string PrimaryKeyColumnName
    {
      get;
    }


    public bool IdentityPrimaryKey
    {
      get;
    }


    public bool NdmObjectManaged
    {
      get;
    }


    public string NdmObjectColumnName
    {
      get;
    }


    public ConcurrencyStrategy ConcurrencyStrategy
    {
      get;
    }


    public string RowVersionColumnName
    {
      get;
    }


    public string? DbContextName
    {
      get;
    }


    /// <summary>
    /// Compares the eight stored properties; TableName is compared with its == operator, and the
    /// strings use ordinal comparison.
    /// </summary>
    public bool Equals(DbMapping? other)
    {
      if ( other is null )
      {
        return false;
      }

      if ( ReferenceEquals( this, other ) )
      {
        return true;
      }

      return TableName == other.TableName &&
             PrimaryKeyColumnName == other.PrimaryKeyColumnName &&
             IdentityPrimaryKey == other.IdentityPrimaryKey &&
             NdmObjectManaged == other.NdmObjectManaged &&
             NdmObjectColumnName == other.NdmObjectColumnName &&
             ConcurrencyStrategy == other.ConcurrencyStrategy &&
             RowVersionColumnName == other.RowVersionColumnName &&
             DbContextName == other.DbContextName;
    }


    public override bool Equals( object? obj )
    {
      if ( obj is null )
      {
        return false;
      }

      if ( ReferenceEquals( this, obj ) )
      {
        return true;
      }

      // Requires the exact same runtime type, so a subclass instance never equals a base DbMapping
      // through this overload.
      if ( obj.GetType() != GetType() )
      {
        return false;
      }

      return Equals( (DbMapping) obj );
    }


    public override int GetHashCode()
    {
      // Unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing; each step
      // multiplies by the prime 397 before mixing in the next field.
      unchecked
      {
        // Null reference fields contribute 0, so hashing never dereferences null.
        int hashCode = TableName != null ? TableName.GetHashCode() : 0;
        hashCode = (hashCode * 397) ^ ( PrimaryKeyColumnName != null ? PrimaryKeyColumnName.GetHashCode() : 0 );
        hashCode = (hashCode * 397) ^ IdentityPrimaryKey.GetHashCode();
        hashCode = (hashCode * 397) ^ NdmObjectManaged.GetHashCode();
        hashCode = (hashCode * 397) ^ ( NdmObjectColumnName != null ? NdmObjectColumnName.GetHashCode() : 0 );
        // The enum's underlying integer value is mixed in directly.
        hashCode = (hashCode * 397) ^ (int) ConcurrencyStrategy;
        hashCode = (hashCode * 397) ^ ( RowVersionColumnName != null ? RowVersionColumnName.GetHashCode() : 0 );
        hashCode = (hashCode * 397) ^ ( DbContextName != null ? DbContextName.GetHashCode() : 0 );
        return hashCode;
      }
    }
  }
}

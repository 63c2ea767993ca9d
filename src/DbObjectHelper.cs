/*
 * Helpers for database objects: loading an object into a cached field, saving or deleting tracked
 * lists of child objects, and computing the next integer key. Saving runs in two passes so added
 * items get their keys before any item is updated.
 */
using PELNOVAN.Data.Dbo.Context;
using PELNOVAN.Data.Dbo.Internal;
using PELNOVAN.Data.Factory.Dapper;
using PELNOVAN.Tools;
using PELNOVAN.Tools.Collections.ChangeTrackingList;

using JetBrains.Annotations;

namespace PELNOVAN.Data.Dbo
{
  public static class DbObjectHelper
  {
    public static bool IsNullOrNotExists( IDbObject? dbObject )
    {
      if ( dbObject is null )
      {
        return true;
      }

      return !dbObject.Exists;
    }


    /// <summary>
    /// Returns null without loading when id has no value. Otherwise it loads through the factory
    /// only when the cached reference is null, so a later call with a different id still returns
    /// the cached object.
    /// </summary>
    public static TDbo? GetDbObject< TDbo , TId >( ref TDbo? dbObject , TId? id , [UsedImplicitly] bool throwExceptionIfNotExists = true )
      where TDbo : class , Internal.IDbObject< TId > , new()
      where TId : struct
    {
      if ( !id.HasValue )
      {
        return null;
      }

      if ( dbObject is null )
      {
        dbObject = Factory< TId >.Get< TDbo >( id.Value , throwExceptionIfNotExists );
      }

      return dbObject;
    }


    public static TDbo? GetDbObject< TDbo >( ref TDbo? dbObject , int? id , bool throwExceptionIfNotExists = true )
      where TDbo : class , Internal.IDbObject< int > , new() => GetDbObject< TDbo , int >( ref dbObject , id , throwExceptionIfNotExists );


    public static void UpdateDbObjects< T >( ChangeTrackingList< T > changeTrackingList , Action< T > setPk , Action< T >? setSort , IUpdateContext updateContext ,
      IDeleteContext? deleteContext = null
    ) where T : IDbObject
    {
      // first insert - all pk's must be set
      foreach ( Change< T > change in changeTrackingList.Changes )
      {
        // Added items only get their key here. Removed items that are already stored are deleted,
        // and never-stored ones are dropped without a database call. Any other action throws.
        switch ( change.Action )
        {
          case ChangeAction.Added :
            setPk( change.Item );
            break;

          case ChangeAction.Removed :
            if ( !change.Item.IsNewRow )
            {
              change.Item.Delete( deleteContext );
            }

            break;

          default : throw new UnhandledEnumValueException( change.Action );
        }
      }

      // second update - fk references known
      foreach ( T item in changeTrackingList )
      {
        setSort?.Invoke( item );
        item.Update( updateContext );
      }
    }


    public static void DeleteDbObjects< T >( IChangeTrackingList< T > changeTrackingList , IDeleteContext? deleteContext = null ) where T : IDbObject
    {
      // The list is cleared before its changes are read; only Removed changes for items that are
      // already stored lead to a delete.
      changeTrackingList.Clear();

      foreach ( Change< T > change in changeTrackingList.Changes )
      {
        if ( change.Action == ChangeAction.Removed )
        {
          if ( !change.Item.IsNewRow )
          {
            change.Item.Delete( deleteContext );
          }
        }
      }
    }


    public static int GetNextId( DbMapping dbMapping , PELNOVAN.Data.Factory.IDataFactory dataFactory )
    {
      // For example, if the largest key is 41, the result is 42.
      string sql = "SELECT MAX(" + dbMapping.PrimaryKeyColumnName + ") FROM " + dbMapping.TableName;
      int lastId = dataFactory.ExecuteScalar< int >( sql );
      return lastId + 1;
    }
  }
}

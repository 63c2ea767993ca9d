/*
 * Lets callers edit a clone of a change-tracking list and later write that clone into a named
 * field of a database object's store. The constructor finds the field by reflection on the store's
 * runtime type, checks its declared type, and clones the given list. Callers then change
 * ClonedList and call Commit, which replaces the store's field value with the clone.
 */
using System;
using System.Reflection;
using PELNOVAN.Data.Dbo.Internal;
using PELNOVAN.Tools;
using PELNOVAN.Tools.Collections.ChangeTrackingList;

namespace PELNOVAN.Data.Dbo.Internal
{
    public class ChangeTrackingListCloneHelper<TDbo, TRow, TId, TChangeTrackingList> where TDbo : IDbObject<TRow, TId> where TRow : class, new() where TId : struct where TChangeTrackingList : ChangeTrackingList<TDbo>
    {
        private readonly IDbObject _dbObject;
        private readonly FieldInfo _storeFieldInfo;

        public TChangeTrackingList ClonedList { get; }

        public ChangeTrackingListCloneHelper(IDbObject dbObject, TChangeTrackingList changeTrackingList, string dboStoreBackingFieldName)
        {
            _dbObject = dbObject;

            var storeType = dbObject.Store.GetType();

            // GetField without binding flags finds only public fields, so a non-public backing
            // field ends in the "not found" exception.
            _storeFieldInfo = storeType.GetField(dboStoreBackingFieldName);
            if (_storeFieldInfo == null)
            {
                throw new ArgumentException("Backing field \"" + dboStoreBackingFieldName + "\" not found.\r\n" + $"Store: {storeType}", nameof(dboStoreBackingFieldName));
            }

            // Requires the exact same type; a field declared as a base or derived list type is
            // rejected even if assignable.
            if (_storeFieldInfo.FieldType != typeof(TChangeTrackingList))
            {
                throw new ArgumentException("Invalid backing field datatype.\r\n" + "Backing field: " + _storeFieldInfo.FieldType.FullName + "\r\n" + "ChangeTrackingList: " + typeof(TChangeTrackingList).FullName, nameof(dboStoreBackingFieldName));
            }

            ClonedList = (TChangeTrackingList)changeTrackingList.Clone();
        }

        public void Commit()
        {
            _storeFieldInfo.SetValue(_dbObject.Store, ClonedList);
        }
    }
}

/*
 * Resolves the DbMapping for a database-object type from its DbMappingAttribute and caches it per
 * type, so attribute reflection runs only on a type's first successful lookup. A type that does
 * not implement IDbObject is rejected with ArgumentException. A type without the attribute makes
 * GetDbMapping throw InvalidOperationException and is not cached, so every later call repeats the
 * lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using PELNOVAN.Data.Dbo.Internal;

namespace PELNOVAN.Data.Dbo.Mapping
{
    public class DbMappingProvider : IDbMappingProvider
    {
        private readonly ConcurrentDictionary<Type, DbMapping> _dbMappings;

        /// <summary>
        ///  Gets DbMapping-Attribute from type. If DbMapping-Attribute has not been defined, null is returned
        /// </summary>
        public static DbMappingAttribute GetDbMappingAttribute(Type type)
        {
            if (!typeof(IDbObject).IsAssignableFrom(type))
            {
                throw new ArgumentException("The type [" + type.FullName + "] is not a DbObject-Type.");
            }

            var dbMappingAttribute = (DbMappingAttribute)Attribute.GetCustomAttribute(type, typeof(DbMappingAttribute));

            return dbMappingAttribute;
        }

        public DbMappingProvider()
        {
            _dbMappings = new ConcurrentDictionary<Type, DbMapping>();
        }

        public DbMapping GetDbMapping(Type type)
        {
            if (_dbMappings.TryGetValue(type, out var dbMapping))
            {
                return dbMapping;
            }

            var dbMappingAttribute = GetDbMappingAttribute(type);

            if (dbMappingAttribute == null)
            {
                throw new InvalidOperationException("No DbMappingAttribute defined for the type [" + type.FullName + "].");
            }

            // Indexer assignment overwrites instead of failing if another thread stored this type
            // in the meantime.
            _dbMappings[type] = dbMappingAttribute.DbMapping;

            return dbMappingAttribute.DbMapping;
        }
    }
}

/*
 * Maps an ADO.NET provider name to a schema provider; both SqlClient names give a
 * SqlServerSchemaProvider.
 */
using System;
using PELNOVAN.Data.Dbo.Schema.SqlServer;

namespace PELNOVAN.Data.Dbo.Schema
{
    public static class SchemaProviderHelper
    {
        /// <summary>
        /// The match is an exact, case-sensitive string comparison, and any other name, such as a
        /// lowercase spelling, throws ArgumentException.
        /// </summary>
        public static ISchemaProvider GetSchemaProvider(string providerName) => providerName switch
        {
            "System.Data.SqlClient" or "Microsoft.Data.SqlClient" => new SqlServerSchemaProvider(true),
            _ => throw new ArgumentException("Unknown provider name \"" + providerName + "\".", nameof(providerName))
        };
    }
}

/*
 * Raised when SQL Server does not grant VIEW DEFINITION, which the SqlServerSchemaProvider needs
 * in order to read column default values.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PELNOVAN.Data.Dbo.Schema.SqlServer
{
    [SuppressMessage("Design", "CA1032:Implement standard exception constructors", Justification = ".")]
    public class MissingViewDefinitionPermissionException : InvalidOperationException
    {
        /// <summary>
        /// The message states the missing permission, why it is needed and the GRANT statement,
        /// with {Username} left in as literal text.
        /// </summary>
        public MissingViewDefinitionPermissionException() : base("The SQL-Server permission \"VIEW DEFINITION\" is not granted.\r\n" +
            "The SqlServerSchemaProvider needs this permission to be able to select the default column values.\r\n" +
            "The permission can be granted with \"GRANT VIEW Definition TO {Username}\"\r\n" +
            "see also https://www.mssqltips.com/sqlservertip/1593/granting-view-definition-permission-to-a-user-or-role-in-sql-server/") { }
    }
}

/*
 * Checks that both SQL Server client provider names map to SqlServerSchemaProvider, and that an
 * unlisted name such as Npgsql raises ArgumentException.
 */
using PELNOVAN.Data.Dbo.Schema;
using PELNOVAN.Data.Dbo.Schema.SqlServer;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class SchemaProviderHelperTests
    {
        [Fact]
        public void GetSchemaProvider_SqlServer()
        {
            Assert.IsType<SqlServerSchemaProvider>(SchemaProviderHelper.GetSchemaProvider("Microsoft.Data.SqlClient"));
            Assert.IsType<SqlServerSchemaProvider>(SchemaProviderHelper.GetSchemaProvider("System.Data.SqlClient"));
        }

        [Fact]
        public void GetSchemaProvider_UnknownName_Throws()
        {
            Assert.Throws<ArgumentException>(() => SchemaProviderHelper.GetSchemaProvider("Npgsql"));
        }
    }
}

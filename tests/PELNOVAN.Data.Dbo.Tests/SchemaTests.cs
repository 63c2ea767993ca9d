/*
 * Tests DbContext.GetSchema against the Person table in SQL Server. It checks column order, CLR
 * and database types, nullability, lengths, precision and defaults. It also checks the exceptions
 * raised for an unknown table, schema or column, a missing permission, and a class without a
 * mapping. Each test builds its own database through Database and disposes it when the test ends.
 */
using System.Data;
using PELNOVAN.Data.Dbo.Schema;
using PELNOVAN.Data.Dbo.Schema.SqlServer;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class SchemaTests
    {
        /// <summary>
        /// A DbObject with nothing declared on it, used to show that GetSchema needs a mapping.
        /// </summary>
        public class Unmapped : DbObject<PersonRow>
        {
        }

        [Fact]
        public void GetSchema_ReadsTheTableFromSqlServer()
        {
            using var db = new Database(Database.Person);

            var schema = DbContext.GetSchema<Person>();

            Assert.Equal(new[] { "Id", "Name", "Note", "Code", "Created", "Active", "Amount", "Data" }, schema.Columns.Select(col => col.ColumnName));
            var name = schema.GetColumn(x => x.Name);
            // Name is a non-null string limited to 10 characters with the default 'new'.
            Assert.Equal((typeof(string), DbType.String, false, 10, "new"), (name.ClrType, name.DbType, name.IsNullable, name.CharacterMaxLength, name.DefaultValue.GetDefaulValue()));
            Assert.Equal(10, schema.GetCharacterMaxLength(x => x.Name));
            var note = schema.GetColumn("Note");
            // Note is varchar(max) in the table script, so its length comes through as -1, and its
            // default keeps the embedded apostrophe.
            Assert.Equal((DbType.AnsiString, true, -1, "it's"), (note.DbType, note.IsNullable, note.CharacterMaxLength, note.DefaultValue.GetDefaulValue()));
            Assert.IsType<NewGuidDefaultValue>(schema.GetColumn("Code").DefaultValue);
            // Created's default is reported as not atomic, unlike the constant defaults checked
            // around it.
            Assert.False(schema.GetColumn("Created").DefaultValue.IsAtomic);
            Assert.Equal(true, schema.GetColumn("Active").DefaultValue.GetDefaulValue());
            var amount = schema.GetColumn("Amount");
            Assert.Equal(((byte?)18, (byte?)2, (object)0m), (amount.Precision, amount.Scale, amount.DefaultValue.GetDefaulValue()));
            // Note, whose length is -1, is not in this list, though Name and Data are.
            Assert.Equal(new[] { "Name", "Data" }, schema.ColumnsWithCharacterMaxLength.Select(col => col.ColumnName));
            // A mapping that names the dbo schema explicitly finds the same eight columns.
            Assert.Equal(8, DbContext.GetSchema<Person>(new DbMapping("Person", "Id", tableSchema: "dbo")).Columns.Count);
        }

        [Fact]
        public void GetSchema_UnknownTableOrColumn_Throws()
        {
            using var db = new Database(Database.Person);

            Assert.Throws<UnknownTableException>(() => DbContext.GetSchema<Person>(new DbMapping("Missing", "Id")));
            // The Person table is not found when the mapping names the sales schema.
            Assert.Throws<UnknownTableException>(() => DbContext.GetSchema<Person>(new DbMapping("Person", "Id", tableSchema: "sales")));
            Assert.Equal("Key", Assert.Throws<UnknownColumnException>(() => DbContext.GetSchema<Person>(new DbMapping("Person", "Key"))).ColumnName);
            var rowVersion = new DbMapping("Person", "Id", concurrencyStrategy: ConcurrencyStrategy.RowVersion);
            // RowVersion concurrency needs a RowID column, which Person lacks, so that name is the
            // one reported.
            Assert.Equal("RowID", Assert.Throws<UnknownColumnException>(() => DbContext.GetSchema<Person>(rowVersion)).ColumnName);
        }

        [Fact]
        public void GetSchema_WithoutViewDefinitionPermission_Throws()
        {
            using var db = new Database(Database.Person, "REVOKE VIEW DEFINITION TO [dbo]");
            Assert.NotEmpty(DbContext.GetSchema<Person>().Columns);

            // With view definition already revoked, the default lookup above still returned
            // columns; only after this second revoke does the lookup with an explicit dbo schema
            // fail.
            db.Execute("REVOKE ALTER ANY SCHEMA TO [dbo]");

            Assert.Throws<MissingViewDefinitionPermissionException>(() => DbContext.GetSchema<Person>(new DbMapping("Person", "Id", tableSchema: "dbo")));
        }

        [Fact]
        public void GetSchema_ClassWithoutDbMapping_Throws()
        {
            using var db = new Database(Database.Person);

            Assert.Throws<InvalidOperationException>(() => DbContext.GetSchema<Unmapped>());
        }

        [Fact]
        public void GetCharacterMaxLength_ColumnWithoutOne_Throws()
        {
            using var db = new Database(Database.Person);

            // Code has no character length, so asking for one throws ArgumentException.
            Assert.Throws<ArgumentException>(() => DbContext.GetSchema<Person>().GetCharacterMaxLength(x => x.Code));
        }
    }
}

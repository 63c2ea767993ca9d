/*
 * Tests creating and inserting new Person and Tag rows. A new row takes the table's column
 * defaults, and Update inserts it and reads back the values the database filled in. A key without
 * identity takes the next number, and a value longer than its column throws without anything being
 * written.
 */
namespace PELNOVAN.Data.Dbo.Tests
{
    public class NewRowAndInsertTests
    {
        [Fact]
        public void NewRow_IsFilledWithTheAtomicDefaults()
        {
            using var db = new Database(Database.Person);

            var person = new Person();

            Assert.True(person.IsNewRow && person.Exists && person.Id == null);
            // The SQL defaults are turned into row values: 'it''s' becomes it's and ((1)) becomes
            // true, while Created, with its getdate() default, stays null until the insert.
            Assert.Equal(("new", "it's", true, (decimal?)0m, (DateTime?)null), (person.Row.Name, person.Row.Note, person.Row.Active, person.Row.Amount, person.Row.Created));
            Assert.NotEqual(Guid.Empty, person.Row.Code);
            // newid() is evaluated for each new row, so two Persons get different Codes.
            Assert.NotEqual(person.Row.Code, new Person().Row.Code);
        }

        [Fact]
        public void Update_NewRow_InsertsAndLoads()
        {
            using var db = new Database(Database.Person);
            var person = new Person();
            person.Row.Name = "Ann";
            var code = person.Row.Code;

            person.Update();

            Assert.Equal((1, false), (person.Id, person.IsNewRow));
            Assert.Equal("Ann", db.Execute("SELECT [Name] FROM [Person] WHERE [Id] = 1"));
            // The Guid created for the new row is the one that gets stored, while Created comes
            // from the table default.
            Assert.Equal(code, person.Row.Code);
            Assert.NotNull(person.Row.Created);
        }

        [Fact]
        public void Update_NewRowWithoutIdentity_TakesTheNextId()
        {
            using var db = new Database("CREATE TABLE [Tag] ([Id] int PRIMARY KEY, [Name] nvarchar(20) NULL)", "INSERT INTO [Tag] VALUES (7, 'seven')");
            var tag = new Tag();

            tag.Update();

            // The largest existing Id is 7, so the new Tag gets 8, both on the object and in its
            // row.
            Assert.Equal(8, tag.Id);
            Assert.Equal(8, tag.Row.Id);
        }

        [Fact]
        public void Update_ValueLongerThanItsColumn_ThrowsAndWritesNothing()
        {
            using var db = new Database(Database.Person);
            var person = new Person();
            person.Row.Name = "Anastasia Maria";

            // Name allows 10 characters and is given 15; Data allows 4 bytes and is given 5;
            // neither attempt writes a row.
            Assert.Equal("Name", Assert.Throws<CharacterMaxLengthExceededException>(() => person.Update()).Column.ColumnName);
            person.Row.Name = "Ann";
            person.Row.Data = new byte[5];
            Assert.Equal("Data", Assert.Throws<CharacterMaxLengthExceededException>(() => person.Update()).Column.ColumnName);
            Assert.Equal(0, db.Execute("SELECT COUNT(*) FROM [Person]"));
        }
    }
}

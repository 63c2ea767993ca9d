/*
 * Tests Update and Delete on saved objects. A changed row is written, and an unchanged one writes
 * nothing. A row changed in the database since it was read raises DBConcurrencyException. This
 * holds for Person, whose table has no RowID column, and for Item, which carries a RowID version.
 */
using System.Data;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Inserts a new Person named Ann with a null Note and returns it with its id set.
        /// </summary>
        private static Person Ann()
        {
            var person = new Person();
            person.Row.Name = "Ann";
            person.Row.Note = null;
            person.Update();
            return person;
        }

        [Fact]
        public void Query_ChangedRowWithNullColumns_IsWritten()
        {
            using var db = new Database(Database.Person);
            var id = Ann().Id.Value;
            // The object is read after this change, so it holds the current row and the update
            // that follows has no conflict.
            db.Execute("UPDATE [Person] SET [Note] = ''");
            var person = Factory.Get<Person>(id);

            person.Row.Name = "Bob";
            person.Update();

            Assert.Equal("Bob", db.Execute("SELECT [Name] FROM [Person]"));
            // A successful update leaves the object with no pending changes.
            Assert.False(person.IsChanged());
        }

        [Fact]
        public void Query_UnchangedRow_WritesNothing()
        {
            using var db = new Database(Database.Person);
            var person = Ann();
            // Name changes in the database only; the object holds no edits, so Update sends
            // nothing and 'Zoe' stays.
            db.Execute("UPDATE [Person] SET [Name] = 'Zoe'");

            person.Update();

            Assert.Equal("Zoe", db.Execute("SELECT [Name] FROM [Person]"));
        }

        [Fact]
        public void Query_RowChangedInTheDatabase_ThrowsAndWritesNothing()
        {
            using var db = new Database(Database.Person);
            var person = Ann();
            // Active changes in the database after Ann was saved. The update of Note then finds
            // the stored row differs from what the object holds, so it throws, and Note stays
            // null.
            db.Execute("UPDATE [Person] SET [Active] = 0");

            person.Row.Note = "changed";

            Assert.Throws<DBConcurrencyException>(() => person.Update());
            Assert.Equal(DBNull.Value, db.Execute("SELECT [Note] FROM [Person]"));
        }

        [Fact]
        public void Query_TableWithTextColumn_UpdatesAndDeletes()
        {
            // Switches Note to the text type, which the schema still reports as AnsiString, to
            // check that update and delete work on it.
            using var db = new Database(Database.Person.Replace("[Note] varchar(max)", "[Note] text"));
            Assert.Equal(DbType.AnsiString, DbContext.GetSchema<Person>().GetColumn("Note").DbType);
            var person = Ann();

            person.Row.Note = "changed";
            person.Update();
            Assert.Equal("changed", db.Execute("SELECT [Note] FROM [Person]"));

            person.Delete();
            Assert.Equal(0, db.Execute("SELECT COUNT(*) FROM [Person]"));
        }

        [Fact]
        public void RowVersion_UpdateAndDelete()
        {
            using var db = new Database(Database.Item);
            var item = new Item();
            item.Update();
            // The version read after the insert; the next update must replace it.
            var rowVersion = item.Row.RowID;

            item.Row.Name = "a";
            item.Update();
            Assert.NotEqual(rowVersion, item.Row.RowID);
            Assert.Equal("a", db.Execute("SELECT [Name] FROM [Item]"));

            item.Delete();
            Assert.Equal(0, db.Execute("SELECT COUNT(*) FROM [Item]"));
        }

        [Fact]
        public void RowVersion_Stale_Throws()
        {
            using var db = new Database(Database.Item);
            var item = new Item();
            item.Update();
            // This second copy is loaded before the update below and keeps the old row version, so
            // its update and delete both throw and the name stays 'a'.
            var stale = Factory.Get<Item>(item.Id.Value);
            item.Row.Name = "a";
            item.Update();

            stale.Row.Name = "b";
            Assert.Throws<DBConcurrencyException>(() => stale.Update());
            Assert.Throws<DBConcurrencyException>(() => stale.Delete());
            Assert.Equal("a", db.Execute("SELECT [Name] FROM [Item]"));
        }
    }
}

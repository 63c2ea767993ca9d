/*
 * Tests Delete and Refresh on Person rows. A delete removes the row, marks the object as not
 * existing and keeps a loaded copy in DeletedDbObject. An object whose deletable info says no
 * throws unless the delete context skips that check. Refresh and RefreshAsync reload the row from
 * the table and refuse a new, unsaved row.
 */
using PELNOVAN.Data.Dbo.Context;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class DeleteAndRefreshTests
    {
        /// <summary>
        /// Uses the same Person table, but always reports itself as not deletable, with the reason
        /// "locked".
        /// </summary>
        [DbMapping("Person", "Id")]
        public class LockedPerson : DbObject<PersonRow>
        {
            public LockedPerson()
            {
            }

            public LockedPerson(DbObjectArgs args) : base(args)
            {
            }

            /// <summary>
            /// The reason text shows up in the message of the exception that Delete throws.
            /// </summary>
            protected override DeletableInfo InnerDeletableInfo(IDeleteContext context) => new(false, "locked");
        }

        [Fact]
        public void Delete_RemovesTheRowAndKeepsACopy()
        {
            using var db = new Database(Database.Person, "INSERT INTO [Person] ([Name], [Note]) VALUES ('Ann', '')");
            var person = Factory.Get<Person>(1);

            person.Delete();

            Assert.False(person.Exists);
            Assert.Equal(0, db.Execute("SELECT COUNT(*) FROM [Person]"));
            var deleted = Assert.IsType<Person>(person.DeletedDbObject);
            // The copy still counts as existing and keeps Id 1 and the Name, which is read through
            // the internal IDbObject interface.
            Assert.Equal((true, (object)1, "Ann"), (deleted.Exists, ((Internal.IDbObject)deleted).Id, deleted.Row.Name));
        }

        [Fact]
        public void Delete_NotDeletable_ThrowsUnlessSkipped()
        {
            using var db = new Database(Database.Person, "INSERT INTO [Person] ([Name]) VALUES ('Ann')");
            var person = Factory.Get<LockedPerson>(1);

            Assert.Contains("locked", Assert.Throws<InvalidOperationException>(() => person.Delete()).Message);
            Assert.Equal(1, db.Execute("SELECT COUNT(*) FROM [Person]"));

            // SkipDeletableInfoValidation lets the delete go through despite the locked info.
            person.Delete(new DeleteContext { SkipDeletableInfoValidation = true });
            Assert.False(person.Exists);
            // A not-deletable info needs a reason, and passing null throws.
            Assert.Throws<ArgumentNullException>(() => new DeletableInfo(false, null));
        }

        [Fact]
        public async Task Refresh_ReloadsTheRow()
        {
            using var db = new Database(Database.Person, "INSERT INTO [Person] ([Name]) VALUES ('Ann')");
            var person = Factory.Get<Person>(1);

            db.Execute("UPDATE [Person] SET [Name] = 'Bob'");
            person.Refresh();
            Assert.Equal("Bob", person.Row.Name);

            db.Execute("UPDATE [Person] SET [Name] = 'Zoe'");
            await person.RefreshAsync();
            Assert.Equal("Zoe", person.Row.Name);
        }

        [Fact]
        public async Task Refresh_NewRow_Throws()
        {
            using var db = new Database(Database.Person);
            var person = new Person();

            // A new row has nothing in the table to reload from, so both calls throw.
            Assert.Throws<InvalidOperationException>(() => person.Refresh());
            await Assert.ThrowsAsync<InvalidOperationException>(() => person.RefreshAsync());
        }
    }
}

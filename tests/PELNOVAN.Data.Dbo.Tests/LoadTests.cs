/*
 * Tests loading a Person by Id with Get, GetAsync and DbObjectHelper.GetDbObject, and the three
 * ways a missing Id shows up.
 */
namespace PELNOVAN.Data.Dbo.Tests
{
    public class LoadTests
    {
        private const string Ann = "INSERT INTO [Person] ([Name]) VALUES ('Ann')";

        [Fact]
        public async Task Get_GetAsync_GetDbObject_LoadTheRow()
        {
            using var db = new Database(Database.Person, Ann);

            Assert.Equal("Ann", Factory.Get<Person>(1).Row.Name);
            Assert.Equal("Ann", (await Factory.GetAsync<Person>(1)).Row.Name);

            Person field = null;
            // GetDbObject returns null for a null Id; given an Id, it loads the object into the
            // field and returns that same object on the next call with the same Id.
            Assert.Null(DbObjectHelper.GetDbObject(ref field, null));
            var person = DbObjectHelper.GetDbObject(ref field, 1);
            Assert.Same(field, person);
            Assert.Equal((1, "Ann"), (person.Id, person.Row.Name));
            Assert.Same(person, DbObjectHelper.GetDbObject(ref field, 1));
        }

        [Fact]
        public async Task Get_MissingId()
        {
            using var db = new Database(Database.Person);

            // The exception carries the object it was raised for, which holds the requested Id 99.
            Assert.Equal(99, Assert.Throws<DbObjectNotExistsException>(() => Factory.Get<Person>(99)).DbObject.Id);
            await Assert.ThrowsAsync<DbObjectNotExistsException>(() => Factory.GetAsync<Person>(99));
            // With throwExceptionIfNotExists set to false, the object comes back as not existing,
            // and reading its Row throws instead.
            var missing = Factory.Get<Person>(99, throwExceptionIfNotExists: false);
            Assert.False(missing.Exists);
            Assert.Throws<DbObjectNotExistsException>(() => missing.Row);
        }
    }
}

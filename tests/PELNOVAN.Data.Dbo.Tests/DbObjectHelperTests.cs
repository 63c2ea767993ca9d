/*
 * IsNullOrNotExists is true for null and for an object built without a row, and false for a Person
 * loaded from the table.
 */
namespace PELNOVAN.Data.Dbo.Tests
{
    public class DbObjectHelperTests
    {
        [Fact]
        public void IsNullOrNotExists()
        {
            Assert.True(DbObjectHelper.IsNullOrNotExists(null));
            Assert.True(DbObjectHelper.IsNullOrNotExists(new Person(DbObjectArgs.NoNewRow)));
            Assert.False(DbObjectHelper.IsNullOrNotExists(PkTests.Loaded(1)));
        }
    }
}

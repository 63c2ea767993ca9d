/*
 * Tests that a conditional transaction from DbContext groups an insert and a delete. Commit keeps
 * both; disposing without Commit undoes both and clears the factory's transaction.
 */
namespace PELNOVAN.Data.Dbo.Tests
{
    public class TransactionTests
    {
        [Fact]
        public void ConditionalTransaction_CommitKeepsAll()
        {
            using var db = new Database(Database.Person, "INSERT INTO [Person] ([Name]) VALUES ('Ann')");
            var ann = Factory.Get<Person>(1);

            using (var transaction = db.DbContext.GetNewConditionalTransaction())
            {
                // Saving a new Person inserts a row whose Name takes the column default 'new',
                // which the final check expects.
                new Person().Update();
                ann.Delete();
                Assert.NotNull(db.DataFactory.Transaction);
                transaction.Commit();
            }

            Assert.Equal("new", db.Execute("SELECT group_concat([Name]) FROM [Person]"));
        }

        [Fact]
        public void ConditionalTransaction_WithoutCommit_RollsBackAll()
        {
            using var db = new Database(Database.Person, "INSERT INTO [Person] ([Name]) VALUES ('Ann')");
            var ann = Factory.Get<Person>(1);

            using (db.DbContext.GetNewConditionalTransaction())
            {
                new Person().Update();
                ann.Delete();
            }

            // Leaving the using block without Commit clears the transaction from the data factory.
            Assert.Null(db.DataFactory.Transaction);
            Assert.Equal("Ann", db.Execute("SELECT group_concat([Name]) FROM [Person]"));
        }
    }
}

/*
 * Tests that Factory.GetAll and GetAllAsync turn rows into Person objects. The rows can come from
 * SQL text with parameters given as an anonymous object or as key-value pairs, from a SqlKata
 * Query, or from PersonRow objects already in memory. The database tests seed Ann and then Bob,
 * and expect Ann at id 1 and Bob at id 2.
 */
using PELNOVAN.Tools.Collections.ChangeTrackingList;
using SqlKata;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class QueryTests
    {
        private const string AnnAndBob = "INSERT INTO [Person] ([Name]) VALUES ('Ann'), ('Bob')";

        [Fact]
        public async Task GetAll_BySqlParametersAndSqlKata()
        {
            using var db = new Database(Database.Person, AnnAndBob);

            var ann = Assert.Single(Factory.GetAll<Person, PersonRow>("SELECT * FROM [Person] WHERE [Name] = @Name", new { Name = "Ann" }));
            // An object loaded from the database exists there and is not a new row.
            Assert.Equal((1, true, false), (ann.Id, ann.Exists, ann.IsNewRow));
            var bob = Assert.Single(await Factory.GetAllAsync<Person, PersonRow>("SELECT * FROM [Person] WHERE [Name] = @Name", new[] { new KeyValuePair<string, object>("Name", "Bob") }));
            Assert.Equal(2, bob.Id);
            Assert.Equal(new[] { "Bob", "Ann" }, Factory.GetAll<Person, PersonRow>(new Query("Person").WhereIn("Name", new[] { "Ann", "Bob" }).OrderByDesc("Name")).Select(p => p.Row.Name));
        }

        [Fact]
        public async Task GetAll_IntoTheCallersList_RecordsNoChanges()
        {
            using var db = new Database(Database.Person, AnnAndBob);

            // The third type argument picks the list type to fill; the list's change log must stay
            // empty, so loading does not count as an edit.
            var list = await Factory.GetAllAsync<Person, PersonRow, ChangeTrackingList<Person>>(new Query("Person"));

            Assert.Equal(2, list.Count);
            Assert.Empty(list.Changes);
        }

        [Fact]
        public void GetAll_Rows()
        {
            var people = Factory.GetAll<Person, PersonRow, List<Person>>(new[] { new PersonRow { Id = 3, Name = "Ann" } });

            Assert.Equal((3, "Ann", false), (people[0].Id, people[0].Row.Name, people[0].IsNewRow));
            // A row with no Id is rejected with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Factory.GetAll<Person, PersonRow, List<Person>>(new[] { new PersonRow() }));
        }
    }
}

/*
 * Tests how db-objects find their DbContext through DbContext.Scope. It covers named contexts,
 * values kept on a context, what happens with no scope, and the chain of earlier contexts that a
 * new update or delete context carries.
 */
using PELNOVAN.Data.Dbo.Context;
using PELNOVAN.Data.Dbo.DbContextScope;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class ContextTests
    {
        [Fact]
        public void Scope_GivesTheDefaultAndNamedDbContexts()
        {
            using var archive = new Database(Database.Person);
            using var db = new Database(Database.Person);
            // ArchivedPerson is mapped with dbContextName "archive", so it resolves to this entry,
            // and its insert lands in the archive database and not in the default one.
            db.NamedDbContexts["archive"] = archive.DbContext;

            Assert.Same(db.DbContext, DbContext.GetDbContext<Person>());
            Assert.Same(archive.DbContext, DbContext.GetDbContext<ArchivedPerson>());
            new ArchivedPerson().Update();
            Assert.Equal((0, 1), (db.Execute("SELECT COUNT(*) FROM [Person]"), archive.Execute("SELECT COUNT(*) FROM [Person]")));

            db.DbContext.Values["user"] = "ann";
            Assert.Equal("ann", db.DbContext.GetValue<string>("user"));
        }

        [Fact]
        public void NoScope_GivesNoDbContext()
        {
            // With NoScope in place, asking for the default context throws, and so does
            // constructing a Person.
            DbContext.Scope = NoScope.Instance;

            Assert.Throws<InvalidOperationException>(() => DbContext.GetDefaultDbContext());
            Assert.Throws<InvalidOperationException>(() => new Person());
        }

        [Fact]
        public void NewContexts_HandOnThePreviousContexts()
        {
            var first = new Doc(DbObjectArgs.NoNewRow);
            var second = new Doc(DbObjectArgs.NoNewRow);
            var start = new UpdateContext();

            // Each new context records the object and the context it was made from, so the delete
            // context built from the update context holds both pairs, oldest first.
            var updateContext = first.NewUpdateContext(start);
            var deleteContext = second.NewDeleteContext(updateContext);

            Assert.Equal(new (object, object)[] { (first, start), (second, updateContext) }, deleteContext.PreviousContexts.Select(previous => ((object)previous.DbObject, (object)previous.Context)));
        }
    }
}

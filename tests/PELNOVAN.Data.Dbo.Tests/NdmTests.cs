/*
 * Tests how NDM-managed Doc objects work with the NDM repository under each change-management mode
 * of the Doc table. Each test builds an NDM context on a database of its own and registers Doc
 * with one mode. Updates then assign an ObjectGUID, create the NDM object and add generations with
 * INSERT, UPDATE and DELETE actions, with or without a change log. Update and delete contexts
 * collect the generations they produced in NdmGenerations.
 */
using PELNOVAN.Data.Dbo.Context;
using PELNOVAN.Data.Management;
using Ndm = PELNOVAN.Data.Management;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class NdmTests
    {
        /// <summary>
        /// Supplies the Guid that a new Doc gets as its ObjectGUID, in place of a generated one.
        /// </summary>
        public class ObjectGuidContext : UpdateContext, IUpdateContextWithObjectGuid
        {
            public Guid ObjectGuid { get; } = Guid.NewGuid();
        }

        // the program's NDM database, knowing the Doc table's change management
        private static Repository NdmDatabase(ChangeManagement changeManagement)
        {
            // Sets the current NDM context; each call replaces the previous one, which lets a test
            // switch modes partway through.
            Ndm.DbContext.Current = new Ndm.DbContext(Database.NewDataFactory());
            Ndm.DbContext.Repository.AddTable("Doc", changeManagement);
            return Ndm.DbContext.Repository;
        }

        [Fact]
        public void ChangeLog_LogsInsertUpdateAndDelete()
        {
            using var db = new Database(Database.Doc);
            var repository = NdmDatabase(ChangeManagement.ChangeLog);
            var doc = new Doc { LogNewRow = true };
            doc.Row.Title = "a";
            var context = new UpdateContext();

            doc.Update(context);

            var guid = doc.Row.ObjectGUID.Value;
            Assert.Same(repository.GetObject(guid), doc.NdmObject);
            // LogNewRow turns on the change log for the insert, which holds Title and then
            // ObjectGUID.
            var insert = Assert.Single(context.NdmGenerations);
            Assert.Equal((guid, ActionType.INSERT), (insert.ObjectGuid, insert.ActionType));
            Assert.Equal(new[] { "Title", "ObjectGUID" }, insert.ChangeLog.Columns.Select(column => column.Name));

            doc.Row.Title = "b";
            doc.FollowUpTitle = "c";
            doc.Update();
            // The update and its follow-up produce a single UPDATE generation whose one column
            // goes from "a" to "c", with no entry for the intermediate "b".
            var update = repository.Generations[1];
            Assert.Equal((guid, ActionType.UPDATE), (update.ObjectGuid, update.ActionType));
            var title = Assert.Single(update.ChangeLog.Columns);
            Assert.Equal(("Title", (object)"a", (object)"c"), (title.Name, title.ValueOld, title.ValueNew));

            var deleteContext = new DeleteContext();
            doc.Delete(deleteContext);
            // The delete is the third generation, and the delete context records it too.
            Assert.Equal((guid, ActionType.DELETE), (deleteContext.NdmGenerations.Single().ObjectGuid, repository.Generations[2].ActionType));
        }

        [Fact]
        public void ChangeLog_NewRowWithoutChangeLog()
        {
            using var db = new Database(Database.Doc);
            var repository = NdmDatabase(ChangeManagement.ChangeLog);

            // Without LogNewRow, the INSERT generation has no change log.
            new Doc().Update();

            Assert.Null(Assert.Single(repository.Generations).ChangeLog);
        }

        [Fact]
        public void Changes_LogsWithoutChangeLog_AndOnlyWhenChanged()
        {
            using var db = new Database(Database.Doc);
            var repository = NdmDatabase(ChangeManagement.Changes);
            var doc = new Doc();
            var context = new ObjectGuidContext();

            // The second update changes nothing and adds no generation, so only the INSERT and the
            // UPDATE from the Title edit are logged, both without a change log.
            doc.Update(context);
            doc.Update();
            doc.Row.Title = "a";
            doc.Update();

            Assert.Equal(context.ObjectGuid, doc.Row.ObjectGUID);
            Assert.Equal(new[] { ActionType.INSERT, ActionType.UPDATE }, repository.Generations.Select(generation => generation.ActionType));
            Assert.All(repository.Generations, generation => Assert.Null(generation.ChangeLog));
        }

        [Fact]
        public void None_CreatesTheObjectOnly_AndDisableNdmNothing()
        {
            using (var db = new Database(Database.Doc))
            {
                var repository = NdmDatabase(ChangeManagement.None);
                var doc = new Doc();
                doc.Update();
                doc.Delete();
                // With None, the NDM object is created for the Guid that the deleted copy still
                // holds, but no generations are written.
                Assert.NotNull(repository.GetObject(((DocRow)doc.DeletedDbObject.Row).ObjectGUID.Value));
                Assert.Empty(repository.Generations);
            }

            using (var db = new Database(new Settings(disableNdm: true), Database.Doc))
            {
                // With NDM disabled in Settings, no Guid, object or generation appears, even
                // though the repository is set to ChangeLog.
                var repository = NdmDatabase(ChangeManagement.ChangeLog);
                var doc = new Doc();
                doc.Update();
                Assert.Null(doc.Row.ObjectGUID);
                Assert.Null(doc.NdmObject);
                Assert.Empty(repository.Generations);
            }
        }

        [Fact]
        public void ChangeLogWithChildren_KeepsTheChildrenInfo()
        {
            using var db = new Database(Database.Doc);
            var repository = NdmDatabase(ChangeManagement.ChangeLogWithChildren);
            var doc = new Doc();
            doc.Children.Add(Guid.NewGuid());

            doc.Update();
            // The children info follows the list at each update, yet only the insert adds a
            // generation, since the second update changes no column.
            Assert.Equal(doc.Children, doc.NdmObject.ChildrenInfo.Children);

            doc.Children.Add(Guid.NewGuid());
            doc.Update();
            Assert.Equal(doc.Children, doc.NdmObject.ChildrenInfo.Children);
            Assert.Single(repository.Generations);
        }

        [Fact]
        public void ChangeLogWithChildren_WithoutIChildrenInfo_Throws_FieldDefinition_NotSupported()
        {
            using var db = new Database(Database.Doc);

            NdmDatabase(ChangeManagement.ChangeLogWithChildren);
            // A Doc type without IChildrenInfo throws under ChangeLogWithChildren.
            Assert.Throws<InvalidOperationException>(() => new DocWithoutChildrenInfo().Update());

            NdmDatabase(ChangeManagement.ChangeLogWithFieldDefinition);
            // ChangeLogWithFieldDefinition throws NotSupportedException, and neither failed insert
            // leaves a row in the table.
            Assert.Throws<NotSupportedException>(() => new Doc().Update());
            Assert.Equal(0, db.Execute("SELECT COUNT(*) FROM [Doc]"));
        }
    }
}

/*
 * Tests the overridable hooks of Doc: a follow-up write inside InnerUpdate, the error on calling
 * the base update twice, the context that InnerNewRow receives, the store that is built on demand,
 * Clone, InnerCopyTo and regions. After each expected throw the tests read the table, to show that
 * the failed update left the stored values as they were.
 */
using PELNOVAN.Data.Dbo.Context;

namespace PELNOVAN.Data.Dbo.Tests
{
    // Doc is NDM-managed: these tests turn NDM off.
    public class HookTests
    {
        /// <summary>
        /// Exposes the region's protected Store, so the test can compare it with the Doc's own
        /// store.
        /// </summary>
        public class DocRegion : DbObjectRegion<Doc, DocRow>
        {
            public DocRegion(Doc doc) : base(doc)
            {
            }

            public object RegionStore => Store;
        }

        private static Database NewDatabase() => new(new Settings(disableNdm: true), Database.Doc);

        [Fact]
        public void InnerUpdate_FollowUpCall_WritesASecondChangeInTheSameTransaction()
        {
            // Adds a Created column with a getdate() default before RowID, so the test can check
            // that values filled in by the database are read back after the update.
            using var db = new Database(new Settings(disableNdm: true), Database.Doc.Replace("[RowID]", "[Created] datetime NULL DEFAULT (getdate()), [RowID]"));
            var doc = new Doc { FollowUpTitle = "b" };
            doc.Row.Title = "a";

            // InnerUpdate writes "a", then sets Title to FollowUpTitle and calls
            // InnerUpdateFollowUpCall, so the stored Title ends up as "b".
            doc.Update();
            Assert.Equal("b", db.Execute("SELECT [Title] FROM [Doc]"));
            Assert.NotNull(doc.Row.Created);

            doc.Row.Title = "c";
            doc.FollowUpTitle = "longer than ten";
            // The follow-up title is longer than nvarchar(10), so the update throws, and the write
            // of "c" is undone along with it, which leaves "b" in the table.
            Assert.Throws<CharacterMaxLengthExceededException>(() => doc.Update());
            Assert.Equal("b", db.Execute("SELECT [Title] FROM [Doc]"));
        }

        [Fact]
        public void InnerUpdate_BaseTwice_Throws()
        {
            using var db = NewDatabase();
            var doc = new Doc { CallBaseInnerUpdateTwice = true };

            // The second base call throws and nothing is inserted; once the flag is cleared, the
            // same object updates normally.
            Assert.Throws<InvalidOperationException>(() => doc.Update());
            Assert.Equal(0, db.Execute("SELECT COUNT(*) FROM [Doc]"));

            doc.CallBaseInnerUpdateTwice = false;
            doc.Update();
            Assert.False(doc.IsNewRow);
        }

        [Fact]
        public void InnerNewRow_GetStore_AreCalledWhereTheLibrarySays()
        {
            using var db = NewDatabase();
            var context = new NewRowContext();

            // A context passed in reaches InnerNewRow unchanged, the parameterless constructor
            // creates a NewRowContext, and NoNewRow skips the hook, so the field stays null.
            Assert.Same(context, new Doc(context).NewRowContext);
            Assert.IsType<NewRowContext>(new Doc().NewRowContext);
            Assert.Null(new Doc(DbObjectArgs.NoNewRow).NewRowContext);
            var doc = new Doc();
            // GetStore runs once and its result is kept, so both reads give the same instance.
            Assert.Same(doc.DocStore, doc.DocStore);
        }

        [Fact]
        public void Clone_IsIndependentWithTheSameState()
        {
            using var db = NewDatabase();
            var doc = new Doc();
            doc.Update();
            doc.Row.Title = "changed";

            var clone = (Doc)doc.Clone();

            Assert.NotSame(doc.Row, clone.Row);
            // The clone has its own Row but the same Id, existence and pending change, and
            // InnerClone sets ClonedFrom to the source object.
            Assert.Equal((doc.Id, true, false, true, "changed"), (clone.Id, clone.Exists, clone.IsNewRow, clone.IsChanged(), clone.Row.Title));
            Assert.Same(doc, clone.ClonedFrom);
            clone.Row.Title = "other";
            Assert.Equal("changed", doc.Row.Title);
        }

        [Fact]
        public void CopyTo_CopiesTheMappedColumns()
        {
            using var db = NewDatabase();
            var doc = new Doc();
            doc.Row.Title = "a";
            var row = new DocRow();

            // The mapping lists each column with a flag saying whether to copy it: false leaves
            // Title unset and true copies it.
            doc.CopyTo(row, new Dictionary<string, bool> { ["Title"] = false });
            Assert.Null(row.Title);
            doc.CopyTo(row, new Dictionary<string, bool> { ["Title"] = true });
            Assert.Equal("a", row.Title);

            // A mapping that leaves out Title and names the unknown column Name fails, and the
            // message lists both.
            var message = Assert.Throws<InvalidOperationException>(() => doc.CopyTo(row, new Dictionary<string, bool> { ["Name"] = true })).Message;
            Assert.Contains("Missing columns: Title", message);
            Assert.Contains("Unknown columns: Name", message);
        }

        [Fact]
        public void Region_GivesRowAndStore_ResetStore()
        {
            using var db = NewDatabase();
            var doc = new Doc();
            // Resetting before any store exists does not call the action, because the throwing
            // lambda is not run here.
            doc.ResetStoreValue<DocStore>(store => throw new InvalidOperationException("no store yet"));
            var region = new DocRegion(doc);

            Assert.Same(doc, region.DbObject);
            Assert.Same(doc.Row, region.Row);
            var store = Assert.IsType<DocStore>(region.RegionStore);
            Assert.Same(doc.DocStore, store);

            // Once the store exists, ResetStoreValue runs the action on it, while ResetStore drops
            // it, so the next read builds a new store.
            doc.ResetStoreValue<DocStore>(store => store.Value = "reset");
            Assert.Equal("reset", store.Value);
            doc.ResetStore();
            Assert.NotSame(store, doc.DocStore);
        }
    }
}

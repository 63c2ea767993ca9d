/*
 * Tests the helpers that save and delete lists of child Line objects, and the helper that clones a
 * store list so it can be edited and then committed. UpdateDbObjects gets one setter for the
 * parent key and one for the sort order. The Lines query prints each row as Id:DocId:Sort, so the
 * expected strings show which rows were inserted, kept or deleted.
 */
using PELNOVAN.Data.Dbo.Context;
using PELNOVAN.Data.Dbo.Internal;
using PELNOVAN.Tools.Collections.ChangeTrackingList;

namespace PELNOVAN.Data.Dbo.Tests
{
    public class ChildListTests
    {
        /// <summary>
        /// group_concat joins the rows, ordered by Id, with spaces, giving for example "1:7:0
        /// 2:7:1" for two lines of doc 7.
        /// </summary>
        private const string Lines = "SELECT group_concat([Id] || ':' || [DocId] || ':' || [Sort], ' ') FROM (SELECT * FROM [Line] ORDER BY [Id])";

        [Fact]
        public void UpdateDbObjects_InsertsAddedDeletesRemovedAndSorts()
        {
            using var db = new Database(Database.Line);
            var lines = new LineList { new Line(), new Line() };

            // Both lines are new, so both are inserted with DocId 7 and their list index as Sort,
            // and they get identities 1 and 2.
            DbObjectHelper.UpdateDbObjects(lines, line => line.Row.DocId = 7, line => line.Row.Sort = lines.IndexOf(line), new UpdateContext());
            Assert.Equal("1:7:0 2:7:1", db.Execute(Lines));

            var loaded = Factory.GetAll<Line, LineRow, LineList>("SELECT * FROM [Line] ORDER BY [Sort]");
            loaded.RemoveAt(0);
            loaded.Add(new Line());
            // Row 1 was removed and a new line added; the expected "2:7:0 3:8:1" shows row 1
            // deleted, row 2 kept with DocId 7 even though the key setter gives 8, its Sort
            // rewritten from 1 to 0, and the new row 3 inserted with DocId 8.
            DbObjectHelper.UpdateDbObjects(loaded, line => line.Row.DocId = 8, line => line.Row.Sort = loaded.IndexOf(line), new UpdateContext());
            Assert.Equal("2:7:0 3:8:1", db.Execute(Lines));
        }

        [Fact]
        public void DeleteDbObjects_DeletesThemAll()
        {
            using var db = new Database(Database.Line, "INSERT INTO [Line] ([DocId], [Sort]) VALUES (7, 0), (7, 1)");
            var lines = Factory.GetAll<Line, LineRow, LineList>("SELECT * FROM [Line]");
            lines.Add(new Line());

            // The unsaved line added to the list is dropped as well, so afterwards the list is
            // empty and the table has no rows.
            DbObjectHelper.DeleteDbObjects(lines);

            Assert.Empty(lines);
            Assert.Equal(0, db.Execute("SELECT COUNT(*) FROM [Line]"));
        }

        [Fact]
        public void ChangeTrackingListCloneHelper_ClonesTheStoresListAndCommitsIt()
        {
            var doc = new Doc(DbObjectArgs.NoNewRow);
            var lines = doc.DocStore.Lines;
            lines.Add(new Line(DbObjectArgs.NoNewRow));

            var helper = new ChangeTrackingListCloneHelper<Line, LineRow, int, LineList>(doc, lines, "Lines");
            // Clearing the clone leaves the store's list with its one line, and the clone's change
            // log lists Added and then Removed.
            helper.ClonedList.Clear();

            Assert.Single(lines);
            Assert.Equal(new[] { ChangeAction.Added, ChangeAction.Removed }, helper.ClonedList.Changes.Select(change => change.Action));
            // Commit puts the cloned list into the store in place of the original.
            helper.Commit();
            Assert.Same(helper.ClonedList, doc.DocStore.Lines);
            // The name has to name a list member of the store: "Missing" names nothing and "Value"
            // names a string field, and both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new ChangeTrackingListCloneHelper<Line, LineRow, int, LineList>(doc, lines, "Missing"));
            Assert.Throws<ArgumentException>(() => new ChangeTrackingListCloneHelper<Line, LineRow, int, LineList>(doc, lines, "Value"));
        }
    }
}

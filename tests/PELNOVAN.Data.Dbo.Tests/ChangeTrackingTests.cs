/*
 * Checks per-column change tracking on a Person: after Update the object counts as unchanged, and
 * each later edit is compared with the value it had at that Update, one column at a time.
 */
namespace PELNOVAN.Data.Dbo.Tests
{
    public class ChangeTrackingTests
    {
        [Fact]
        public void ChangesAreTrackedPerColumn()
        {
            using var db = new Database(Database.Person);
            var person = new Person();
            person.Row.Name = "Ann";
            person.Row.Note = null;
            person.Row.Data = new byte[] { 1, 2 };
            person.Update();
            Assert.False(person.IsChanged());

            // Changing a byte inside the existing array, without assigning a new one, already
            // counts as a change of Data, so the comparison looks at the array contents.
            person.Row.Data[0] = 9;
            Assert.True(person.ValueChanged("Data"));

            // Putting back an equal array and turning the saved null Note into an empty string
            // leaves the object unchanged, so the test expects equal bytes and null against "" to
            // compare as the same.
            person.Row.Data = new byte[] { 1, 2 };
            person.Row.Note = "";
            Assert.False(person.IsChanged());

            person.Row.Name = "Bob";
            Assert.True(person.IsChanged());
            Assert.True(person.ValueChanged("Name") && person.ValueChanged(r => r.Name));
            Assert.False(person.ValueChanged(r => r.Data));
            // ValueChangedExt pairs the current value with the one from the last Update, here Bob
            // against Ann.
            var name = person.ValueChangedExt("Name");
            Assert.Equal((true, "Bob", "Ann"), (name.Changed, name.Value, name.ValueOriginal));
            var row = person.IsChangedExt();
            Assert.True(row.Changed);
            Assert.Equal(new[] { "Name" }, row.ValueChangedInfos.Where(info => info.Changed).Select(info => info.ColumnName));
        }
    }
}

/*
 * Tests that primary keys taken from loaded Person objects compare and sort by their integer
 * value. Both the public Pk<Person> and the Internal.Pk<Person, int> forms are checked, and so is
 * the case where an object without an id cannot give a key.
 */
namespace PELNOVAN.Data.Dbo.Tests
{
    public class PkTests
    {
        /// <summary>
        /// Builds a Person without a new row and loads a row carrying the given id, so GetPk has a
        /// value to read.
        /// </summary>
        internal static Person Loaded(int id)
        {
            var person = new Person(DbObjectArgs.NoNewRow);
            person.Load(new PersonRow { Id = id }, id);
            return person;
        }

        [Fact]
        public void GetPk_IsEqualAndOrderedByValue()
        {
            Assert.Equal(new Pk<Person>(5), Loaded(5).GetPk());
            Assert.True(Loaded(5).GetPk() != Loaded(6).GetPk());
            Assert.True(Loaded(5).GetPk() < Loaded(6).GetPk());
            Assert.Equal(new[] { 1, 2, 3 }, new[] { Loaded(3), Loaded(1), Loaded(2) }.Select(p => p.GetPk()).Order().Select(pk => pk.Value));
        }

        [Fact]
        public void InternalGetPk_IsEqualAndOrderedByValue()
        {
            Assert.Equal(new Internal.Pk<Person, int>(5), Internal.PkExtensions.GetPk<Person, int>(Loaded(5)));
            Assert.True(Internal.PkExtensions.GetPk<Person, int>(Loaded(7)) > new Internal.Pk<Person, int>(6));
        }

        [Fact]
        public void GetPk_WithoutId_Throws()
        {
            var person = new Person(DbObjectArgs.NoNewRow);

            // A person that was never loaded has no id, so both key forms reject it with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => person.GetPk());
            Assert.Throws<ArgumentException>(() => Internal.PkExtensions.GetPk<Person, int>(person));
        }
    }
}

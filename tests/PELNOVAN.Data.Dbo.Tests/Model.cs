namespace PELNOVAN.Data.Dbo.Tests
{
    // The caller's mapped rows and db-objects.
    public class PersonRow
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public Guid Code { get; set; }
        public DateTime? Created { get; set; }
        public bool Active { get; set; }
        public decimal? Amount { get; set; }
        public byte[] Data { get; set; }
    }

    [DbMapping("Person", "Id")]
    public class Person : DbObject<PersonRow>
    {
        public Person()
        {
        }

        public Person(DbObjectArgs args) : base(args)
        {
        }

        public string Name => Row.Name;

        public Guid Code => Row.Code;
    }

    public class ItemRow
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public byte[] RowID { get; set; }
    }

    [DbMapping("Item", "Id", concurrencyStrategy: ConcurrencyStrategy.RowVersion)]
    public class Item : DbObject<ItemRow>
    {
        public Item()
        {
        }

        public Item(DbObjectArgs args) : base(args)
        {
        }
    }

    public class TagRow
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [DbMapping("Tag", "Id", identityPrimaryKey: false)]
    public class Tag : DbObject<TagRow>
    {
        public Tag()
        {
        }

        public Tag(DbObjectArgs args) : base(args)
        {
        }
    }
}

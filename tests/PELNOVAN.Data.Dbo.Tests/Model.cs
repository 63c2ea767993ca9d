/*
 * Declares the rows and db-objects used by the tests: each row class has one property per table
 * column, and each DbObject subclass names its table and key with DbMapping. Person, Item and Tag
 * cover an identity key, rowversion concurrency and a key without identity. ArchivedPerson reads
 * the Person table through the "archive" context, Doc overrides the hooks and carries a store of
 * lines, and Line is a child row collected in LineList.
 */
using PELNOVAN.Data.Dbo.Context;
using PELNOVAN.Data.Management.ChildrenInfo;
using PELNOVAN.Tools.Collections.ChangeTrackingList;

namespace PELNOVAN.Data.Dbo.Tests
{
    // The caller's mapped rows and db-objects.
    public class PersonRow
    {
        /// <summary>
        /// Nullable, so a new row has no Id until it is inserted.
        /// </summary>
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Filled from the newid() default when a new row is created.
        /// </summary>
        public Guid Code { get; set; }
        public DateTime? Created { get; set; }
        public bool Active { get; set; }
        public decimal? Amount { get; set; }
        public byte[] Data { get; set; }
    }

    [DbMapping("Person", "Id")]
    public class Person : DbObject<PersonRow>
    {
        /// <summary>
        /// Every db-object here has a parameterless constructor, which starts a new row, and one
        /// that takes DbObjectArgs, which the tests call with NoNewRow to get an object without a
        /// row.
        /// </summary>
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

    /// <summary>
    /// Concurrency goes by rowversion, and RowID holds that value as bytes.
    /// </summary>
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

    /// <summary>
    /// The table does not generate the key, so an insert takes the highest Id plus one; in the Tag
    /// test an existing 7 gives 8.
    /// </summary>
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

    /// <summary>
    /// Same table as Person, but resolved through the scope's named context "archive".
    /// </summary>
    [DbMapping("Person", "Id", dbContextName: "archive")]
    public class ArchivedPerson : DbObject<PersonRow>
    {
        public ArchivedPerson()
        {
        }

        public ArchivedPerson(DbObjectArgs args) : base(args)
        {
        }
    }

    public class DocRow
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public Guid? ObjectGUID { get; set; }
        public byte[] RowID { get; set; }
        /// <summary>
        /// Filled only when the table has the extra Created column that one hook test adds.
        /// </summary>
        public DateTime? Created { get; set; }
    }

    public class DocStore
    {
        /// <summary>
        /// Read through DocStore.Lines, and replaced by name when ChangeTrackingListCloneHelper
        /// commits.
        /// </summary>
        public LineList Lines = new();
        public string Value;
    }

    /// <summary>NDM-managed, with a rowversion; overrides the hooks as a caller would.</summary>
    [DbMapping("Doc", "Id", ndmObjectManaged: true, concurrencyStrategy: ConcurrencyStrategy.RowVersion)]
    public class Doc : DbObject<DocRow>, IChildrenInfo
    {
        /// <summary>
        /// Public switches and records for the tests: the context InnerNewRow received, whether a
        /// new row gets a change log, a title for a follow-up write, the double base call, the
        /// clone's source and the child Guids handed to NDM.
        /// </summary>
        public INewRowContext NewRowContext;
        public bool LogNewRow;
        public string FollowUpTitle;
        public bool CallBaseInnerUpdateTwice;
        public Doc ClonedFrom;
        public List<Guid> Children = new();

        public Doc()
        {
        }

        public Doc(DbObjectArgs args) : base(args)
        {
        }

        public override bool GenerateChangeLogForNewRow => LogNewRow;

        public DocStore DocStore => (DocStore)Store;

        /// <summary>
        /// ToList copies the Guids, so the info keeps them as they are at the time of the update.
        /// </summary>
        public Info GetChildrenInfo(IUpdateContext context) => new(Children.ToList());

        /// <summary>
        /// This method and the next two make protected members reachable from the tests.
        /// </summary>
        public void CopyTo(DocRow row, IDictionary<string, bool> copyMapping) => InnerCopyTo(row, copyMapping);

        public UpdateContext NewUpdateContext(IContext context) => GetNewUpdateContext(context);

        public DeleteContext NewDeleteContext(IContext context) => GetNewDeleteContext(context);

        protected override void InnerNewRow(INewRowContext context) => NewRowContext = context;

        /// <summary>
        /// The base call does the write; when FollowUpTitle is set, the title is changed and
        /// written again within the same update.
        /// </summary>
        protected override void InnerUpdate(IUpdateContext context)
        {
            base.InnerUpdate(context);
            if (CallBaseInnerUpdateTwice)
            {
                base.InnerUpdate(context);
            }
            if (FollowUpTitle != null)
            {
                Row.Title = FollowUpTitle;
                InnerUpdateFollowUpCall(context);
            }
        }

        /// <summary>
        /// Gives the clone a link back to the object it was cloned from.
        /// </summary>
        protected override void InnerClone(Internal.DbObject<DocRow, int> clone) => ((Doc)clone).ClonedFrom = this;

        /// <summary>
        /// Builds the store that Store returns.
        /// </summary>
        protected override object GetStore() => new DocStore();
    }

    /// <summary>
    /// Same NDM-managed table but without IChildrenInfo, for the test that expects
    /// ChangeLogWithChildren to throw.
    /// </summary>
    [DbMapping("Doc", "Id", ndmObjectManaged: true)]
    public class DocWithoutChildrenInfo : DbObject<DocRow>
    {
        public DocWithoutChildrenInfo()
        {
        }

        public DocWithoutChildrenInfo(DbObjectArgs args) : base(args)
        {
        }
    }

    public class LineRow
    {
        public int Id { get; set; }
        public int DocId { get; set; }
        public int Sort { get; set; }
    }

    [DbMapping("Line", "Id")]
    public class Line : DbObject<LineRow>
    {
        public Line()
        {
        }

        public Line(DbObjectArgs args) : base(args)
        {
        }
    }

    /// <summary>
    /// Change-tracking list of lines, used as the list type by the child-list helpers.
    /// </summary>
    public class LineList : ChangeTrackingList<Line>
    {
    }
}

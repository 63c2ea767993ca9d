/*
 * Manages the full lifecycle of one database row of type TRow, keyed by a value-type id TId:
 * loading, creating, inserting, updating, deleting and detecting changes. Every Load overload and
 * NewRow ends by assigning the Row property, which takes a snapshot of the row and clears the
 * cached NDM object, store and deleted-object reference. Update and Delete open a combined
 * database-and-NDM transaction and call the overridable InnerUpdate or InnerDelete hooks. When NDM
 * management is on, they log a generation according to the table's ChangeManagement, commit, and
 * then reload the row by Id. Change detection compares the live row against the snapshot, so
 * changes made since the last load or save drive the UPDATE and the change log.
 */
using Dapper;
using FastExpressionCompiler;
using PELNOVAN.Data.Dbo.Context;
using PELNOVAN.Data.Dbo.Internal.Expressions;
using PELNOVAN.Data.Dbo.Schema;
using PELNOVAN.Data.Factory;
using PELNOVAN.Data.Management;
using PELNOVAN.Data.Management.ChangeLog;
using PELNOVAN.Data.Management.ChildrenInfo;
using PELNOVAN.Data.Transactions;
using PELNOVAN.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PELNOVAN.Data.Dbo.Internal
{
    /// <summary>
    /// TRow needs a public parameterless constructor because NewRow creates an empty instance. TId
    /// is a struct so that Id can be null while a new row has not yet been saved.
    /// </summary>
    public class DbObject<TRow, TId> : IDbObject<TRow, TId>, IDbObject<TId>, IDbObject, ICloneable
        where TRow : class, new()
        where TId : struct
    {
        /// <summary>
        /// A shared non-null marker returned by the default GetStore, so the ?? in Store caches it
        /// and does not call GetStore again on each access.
        /// </summary>
        private static readonly object EmptyStore = new object();

        private TRow _row;
        /// <summary>
        /// The row as it was when Row was last assigned; IsChanged, ValueChanged and the update and
        /// delete commands compare against it.
        /// </summary>
        private TRow _rowSnapshot;
        private DbMapping _dbMapping; // lazy
        private ITable _schema; // lazy
        private IObject _ndmObject; // lazy
        /// <summary>
        /// Filled on first access to Store and cleared by ResetStore, which Reset calls whenever
        /// Row is reassigned.
        /// </summary>
        private object _store; // wrapper ndm data object
        /// <summary>
        /// Set by the first InnerUpdate call in an Update and cleared in Update's finally block; it
        /// stops a second InnerUpdate and permits InnerUpdateFollowUpCall.
        /// </summary>
        private bool _innerUpdateCalled;

        public DbObject() : this(DbObjectArgs.Default)
        {
        }

        /// <summary>
        /// When args.NewRow is set the object starts as an unsaved row with schema defaults
        /// applied. Clone passes DbObjectArgs.NoNewRow so that it can copy state in instead.
        /// </summary>
        public DbObject(DbObjectArgs args)
        {
            this._innerUpdateCalled = false;

            if (args.NewRow)
            {
                this.NewRow(args.NewRowContext);
            }
        }

        /// <summary>
        /// Null after NewRow until Update assigns it, either from GetNextId or from the identity
        /// value returned by the insert.
        /// </summary>
        public TId? Id { get; private set; }

        /// <summary>
        /// Reading Row on a missing row throws instead of returning null, so callers must check
        /// Exists first.
        /// </summary>
        public TRow Row
        {
            get
            {
                if (!this.Exists)
                {
                    throw new DbObjectNotExistsException(this);
                }

                return this._row;
            }

            // A null value only clears Exists; _row and _rowSnapshot keep their earlier contents,
            // and every public reader checks Exists before using them.
            protected set
            {
                if (value == null)
                {
                    this.Exists = false;
                }
                else
                {
                    this._row = value;
                    // The snapshot taken here is the baseline for all later change checks on this
                    // row.
                    this._rowSnapshot = RowSnapshot<TRow>.Delegate(value);
                    this.Exists = true;
                }

                // Runs for both null and non-null values, so any reload drops the cached NDM
                // object, the DeletedDbObject reference and the store.
                this.Reset();
            }
        }

        public bool Exists { get; protected set; }

        public bool IsNewRow { get; private set; }

        object IDbObject.Id
        {
            get { return this.Id; }
        }

        object IDbObject.Row
        {
            get { return this.Row; }
        }

        /// <summary>
        /// Resolved once per instance from the runtime type, so a subclass gets its own mapping
        /// rather than the mapping of the generic base.
        /// </summary>
        public DbMapping DbMapping =>
            this._dbMapping ?? (this._dbMapping = DbContext.DbMappingProvider.GetDbMapping(this.GetType()));

        /// <summary>
        /// Not cached: each access looks up the scoped context again, either the default one or the
        /// one named in the mapping.
        /// </summary>
        public DbContext DbContext
        {
            get
            {
                var dbContextName = this.DbMapping.DbContextName;

                if (dbContextName == null)
                {
                    return DbContext.Scope.GetDbContext();
                }

                return DbContext.Scope.GetNamedDbContext(dbContextName);
            }
        }

        /// <summary>
        /// Cached after the first call; it depends on DbMapping and on the context that is current
        /// at that moment.
        /// </summary>
        public ITable Schema => this._schema ?? (this._schema = this.DbContext.SchemaProvider.GetSchema(this.DbMapping));

        /// <summary>
        /// Returns null when NDM is disabled in the context settings or the mapping is not
        /// NDM-managed. Otherwise it loads the object once, by the Guid held in the NDM object
        /// column, and returns null when that column is empty.
        /// </summary>
        public IObject NdmObject
        {
            get
            {
                if (!this.Exists)
                {
                    throw new DbObjectNotExistsException(this);
                }

                if (!this.IsNdmObjectManaged())
                {
                    return null;
                }

                if (this._ndmObject == null)
                {
                    var objectGuid = (Guid?)Row<TRow>.GetValue(this._row, this.DbMapping.NdmObjectColumnName, false);
                    this._ndmObject = objectGuid.HasValue ? Management.DbContext.Repository.GetObject(objectGuid.Value) : null;
                }

                return this._ndmObject;
            }
        }

        /// <summary>
        /// With no context given, a fresh DeleteContext is passed to the overridable check.
        /// </summary>
        public DeletableInfo DeletableInfo(IDeleteContext context = null)
        {
            if (context == null) context = new DeleteContext();

            return this.InnerDeletableInfo(context);
        }

        /// <summary>
        /// By default every object is deletable; subclasses override this to block Delete unless
        /// SkipDeletableInfoValidation is set.
        /// </summary>
        protected virtual DeletableInfo InnerDeletableInfo(IDeleteContext context)
        {
            return Dbo.DeletableInfo.Deletable;
        }

        public virtual bool GenerateChangeLogForNewRow => false;

        public IDbObject DeletedDbObject { get; private set; }

        /// <summary>
        /// Built on first use by the overridable GetStore and reset whenever Row is reassigned.
        /// </summary>
        protected internal object Store => this._store ?? (this._store = this.GetStore());

        object IDbObject.Store => this.Store;

        /// <summary>
        /// IsNewRow is cleared before Row is set. If no row matches the id, GetRow returns null, so
        /// Exists becomes false without an exception.
        /// </summary>
        public void Load(TId id)
        {
            this.Id = id;
            this.IsNewRow = false;
            this.Row = this.GetRow(id);
        }

        public async Task LoadAsync(TId id)
        {
            this.Id = id;
            this.IsNewRow = false;
            this.Row = await this.GetRowAsync(id).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the id from the row's primary-key column and casts it to TId; an empty or
        /// mismatched key value fails in that cast.
        /// </summary>
        public void Load(TRow row)
        {
            this.Load(
                row: row,
                id: this.GetIdFromRow(row));
        }

        public void Load(TRow row, TId id)
        {
            this.Id = id;
            this.IsNewRow = false;
            this.Row = row;
        }

        /// <summary>
        /// The empty TRow is snapshotted when Row is assigned, before defaults are written. The
        /// atomic defaults set afterwards therefore count as changes, while non-atomic defaults are
        /// left for the database and read back in InnerUpdateFollowUpCall.
        /// </summary>
        public void NewRow(INewRowContext context = null)
        {
            this.Id = null;
            this.IsNewRow = true;
            this.Row = new TRow();

            foreach (var column in this.Schema.Columns.Where(col => col.DefaultValue != null && col.DefaultValue.IsAtomic))
            {
                Row<TRow>.SetValue(
                    row: this.Row,
                    columnName: column.ColumnName,
                    value: column.DefaultValue.GetDefaulValue());
            }

            // The hook runs after defaults are applied, so subclasses see and may override them.
            if (context == null) context = new NewRowContext();

            this.InnerNewRow(context);
        }

        /// <summary>
        /// Either inserts or updates depending on IsNewRow. All statements and NDM logging share
        /// one transaction, and afterwards the object is reloaded from the database by Id. That
        /// reload also refreshes the snapshot, so IsChanged is false again.
        /// </summary>
        public void Update(IUpdateContext context = null)
        {
            if (context == null) context = new UpdateContext();

            try
            {
                // Commit is called only at the end of the using block, so an exception anywhere
                // before it disposes the transaction without committing.
                using (var dboAndNdmTransaction = DbObject<TRow, TId>.ConditionalDboAndNdmTransaction.GetTransaction(this))
                {
                    IGeneration ndmGeneration = null;
                    var ndmIsManaged = this.IsNdmObjectManaged();

                    if (this.IsNewRow)
                    {
                        // With a non-identity key the id must come from GetNextId; the base
                        // version throws NotSupportedException, so such subclasses must override
                        // it. The id is written into the row so that the insert includes it.
                        if (!this.DbMapping.IdentityPrimaryKey)
                        {
                            this.Id = this.GetNextId();
                            Row<TRow>.SetValue(this.Row, this.DbMapping.PrimaryKeyColumnName, this.Id);
                        }

                        if (ndmIsManaged)
                        {
                            // A caller can fix the NDM object's Guid through
                            // IUpdateContextWithObjectGuid; otherwise a new Guid is created.
                            var objectGuid = context is IUpdateContextWithObjectGuid updateContextWithObjectGuid
                                ? updateContextWithObjectGuid.ObjectGuid
                                : Guid.NewGuid();

                            this._ndmObject = Management.DbContext.Repository.CreateObject(
                                this.DbMapping.TableName.ToString(false), objectGuid);

                            Row<TRow>.SetValue(this.Row, this.DbMapping.NdmObjectColumnName, this._ndmObject.Guid);
                        }

                        // Es wird das GetChildrenInfo vor dem Insert ausgeführt damit diese bei einem Insert dieselben sind wie bei einem darauf folgenden Update
                        Management.ChildrenInfo.Info childrenInfo = null;
                        // NdmObject here returns the object that was just created and cached in
                        // _ndmObject, not one loaded from the row.
                        if (ndmIsManaged && this.NdmObject.Table.ChangeManagement == ChangeManagement.ChangeLogWithChildren)
                        {
                            childrenInfo = this.GetChildrenInfo(context);
                        }

                        // For a new row this performs the INSERT; for an identity key it also sets
                        // Id from the generated value.
                        this.InnerUpdate(context);

                        if (ndmIsManaged)
                        {
                            // Every generation in one Update uses the transaction start time, so
                            // related entries share a timestamp.
                            var now = this.DbContext.DataFactory.TransactionStartDate.Value;

                            switch (this.NdmObject.Table.ChangeManagement)
                            {
                                case ChangeManagement.None:
                                    // There is no need for change management.
                                    break;
                                case ChangeManagement.Changes:
                                    ndmGeneration = Management.DbContext.Repository.LogGeneration(
                                        objectGuid: this.NdmObject.Guid,
                                        actionType: ActionType.INSERT,
                                        time: now);
                                    break;
                                case ChangeManagement.ChangeLog:
                                case ChangeManagement.ChangeLogWithChildren:
                                    Management.ChangeLog.ChangeLog changeLog = null;
                                    // Off by default; a subclass must override
                                    // GenerateChangeLogForNewRow to get a column-level log for
                                    // inserts.
                                    if (this.GenerateChangeLogForNewRow)
                                    {
                                        // In case of inserting a new row there is no value changed record, but the ChangeLog is created with all columns changed.
                                        var rowChanges = this.IsChangedExt();
                                        changeLog = this.GetChangeLog(rowChangedInfo: rowChanges);
                                    }

                                    ndmGeneration = Management.DbContext.Repository.LogGeneration(
                                        objectGuid: this.NdmObject.Guid,
                                        actionType: ActionType.INSERT,
                                        time: now,
                                        changeLog: changeLog);

                                    if (this.NdmObject.Table.ChangeManagement == ChangeManagement.ChangeLogWithChildren)
                                    {
                                        this.UpdateChildrenInfo(childrenInfo);
                                    }
                                    break;
                                case ChangeManagement.ChangeLogWithFieldDefinition:
                                    throw new NotSupportedException();
                                default:
                                    throw new Tools.UnhandledEnumValueException(this.NdmObject.Table.ChangeManagement);
                            }
                        }
                    }
                    else
                    {
                        // Es wird das GetChildrenInfo vor dem Update ausgeführt damit die Veränderung von geänderten oder enfernten Child Objects erfasst werden.
                        Management.ChildrenInfo.Info childrenInfo = null;
                        if (ndmIsManaged && this.NdmObject.Table.ChangeManagement == ChangeManagement.ChangeLogWithChildren)
                        {
                            childrenInfo = this.GetChildrenInfo(context);
                        }

                        this.InnerUpdate(context);

                        if (ndmIsManaged)
                        {
                            // Computed before the reload at the end of Update, so it still
                            // reflects the difference between the saved values and the snapshot
                            // taken at load time.
                            var rowChanges = this.IsChangedExt();

                            if (rowChanges.Changed)
                            {
                                var now = this.DbContext.DataFactory.TransactionStartDate.Value;

                                switch (this.NdmObject.Table.ChangeManagement)
                                {
                                    case ChangeManagement.None:
                                        // There is no need for change management.
                                        break;
                                    case ChangeManagement.Changes:
                                        ndmGeneration = Management.DbContext.Repository.LogGeneration(
                                            objectGuid: this.NdmObject.Guid,
                                            actionType: ActionType.UPDATE,
                                            time: now);
                                        break;
                                    case ChangeManagement.ChangeLog:
                                        ndmGeneration = Management.DbContext.Repository.LogGeneration(
                                            objectGuid: this.NdmObject.Guid,
                                            actionType: ActionType.UPDATE,
                                            time: now,
                                            changeLog: this.GetChangeLog(rowChangedInfo: rowChanges));
                                        break;
                                    case ChangeManagement.ChangeLogWithChildren:
                                        ndmGeneration = Management.DbContext.Repository.LogGeneration(
                                            objectGuid: this.NdmObject.Guid,
                                            actionType: ActionType.UPDATE,
                                            time: now,
                                            changeLog: this.GetChangeLog(rowChangedInfo: rowChanges));

                                        // Der Aufruf von Update ist notwendig, weil die Children-Tabellen am aktuellen DbObject (this) nicht aktualisiert werden.
                                        this.UpdateChildrenInfo(childrenInfo);
                                        break;
                                    case ChangeManagement.ChangeLogWithFieldDefinition:
                                        throw new NotSupportedException();
                                    default:
                                        throw new Tools.UnhandledEnumValueException(this.NdmObject.Table.ChangeManagement);
                                }
                            }
                            else if (this.NdmObject.Table.ChangeManagement == ChangeManagement.ChangeLogWithChildren)
                            {
                                // Even when no column of this row changed, child objects may have
                                // changed, so the children info is still compared and written.
                                this.UpdateChildrenInfo(childrenInfo);
                            }
                        }
                    }

                    // The generation is handed back through the context so the caller can see what
                    // was logged.
                    if (ndmGeneration != null)
                    {
                        context.NdmGenerations.Add(ndmGeneration);
                    }

                    // The NDM transaction is committed before the database transaction.
                    dboAndNdmTransaction.Commit();
                }

                // Reached only after a successful commit; it clears IsNewRow and takes a new
                // snapshot from the stored row.
                this.Load(id: this.Id.Value);
            }
            finally
            {
                // Runs even when the update fails, so a retried Update may call InnerUpdate again.
                this._innerUpdateCalled = false;
            }
        }

        /// <summary>
        /// Checks deletability, deletes inside the combined transaction, logs an NDM DELETE
        /// generation when managed, and then reloads by Id.
        /// </summary>
        public void Delete(IDeleteContext context = null)
        {
            if (context == null) context = new DeleteContext();

            IDbObject deletedDbObject;

            using (var dboAndNdmTransaction = DbObject<TRow, TId>.ConditionalDboAndNdmTransaction.GetTransaction(this))
            {
                IGeneration ndmGeneration = null;

                // When the check is not skipped, a non-deletable object throws before anything is
                // written, and the message includes the reason.
                if (!context.SkipDeletableInfoValidation)
                {
                    var deletableInfo = this.DeletableInfo(context);

                    if (!deletableInfo.IsDeletable)
                    {
                        throw new InvalidOperationException(
                            $"The DbObject cannot be deleted.\r\n" +
                            $"The DeleteableInfo validation prevents this process:\r\n" +
                            $"{deletableInfo.Reason}");
                    }
                }

                // The clone is taken before the delete, so it keeps the row as it was while this
                // instance is reloaded afterwards.
                deletedDbObject = (IDbObject)this.Clone();

                this.InnerDelete(context);

                if (this.IsNdmObjectManaged())
                {
                    // ChangeManagement.None has no case here, so no generation is logged for it.
                    switch (this.NdmObject.Table.ChangeManagement)
                    {
                        case ChangeManagement.Changes:
                        case ChangeManagement.ChangeLog:
                        case ChangeManagement.ChangeLogWithChildren:
                            ndmGeneration = Management.DbContext.Repository.LogGeneration(
                                objectGuid: this.NdmObject.Guid,
                                actionType: ActionType.DELETE,
                                time: this.DbContext.DataFactory.TransactionStartDate.Value);
                            break;
                        case ChangeManagement.ChangeLogWithFieldDefinition:
                            throw new NotSupportedException();
                    }

                    if (ndmGeneration != null)
                    {
                        context.NdmGenerations.Add(ndmGeneration);
                    }
                }

                dboAndNdmTransaction.Commit();
            }

            // After a successful delete the reload normally finds no row, so Exists becomes false;
            // DeletedDbObject is set afterwards because the Row setter's Reset clears it.
            this.Load(id: this.Id.Value);
            this.DeletedDbObject = deletedDbObject;
        }

        /// <summary>
        /// Only allowed for an existing, saved row, since a new row has no Id to reload.
        /// </summary>
        public void Refresh()
        {
            this.CheckIfRefreshIsAllowed();

            this.Load(id: this.Id.Value);
        }

        public async Task RefreshAsync()
        {
            this.CheckIfRefreshIsAllowed();

            await this.LoadAsync(id: this.Id.Value);
        }

        /// <summary>
        /// True when any column differs from the snapshot taken at the last load or save.
        /// </summary>
        public bool IsChanged()
        {
            return this.IsChanged(this._rowSnapshot);
        }

        public RowChangedInfo IsChangedExt()
        {
            if (!this.Exists)
            {
                throw new DbObjectNotExistsException(this);
            }

            return Row<TRow>.Changed(this._row, this._rowSnapshot);
        }

        public bool ValueChanged(string column)
        {
            if (!this.Exists)
            {
                throw new DbObjectNotExistsException(this);
            }

            return Row<TRow>.ValueChanged(this._row, this._rowSnapshot, column);
        }

        /// <summary>
        /// Reads the property name from a lambda such as r =&gt; r.Name and checks it as a column
        /// name.
        /// </summary>
        public bool ValueChanged<TProperty>(Expression<Func<TRow, TProperty>> property)
        {
            return this.ValueChanged(
                column: Expressions.Helper.GetPropertyInfo(property).Name);
        }

        public ValueChangedInfo ValueChangedExt(string column)
        {
            if (!this.Exists)
            {
                throw new DbObjectNotExistsException(this);
            }

            return Row<TRow>.ValueChangedExt(this._row, this._rowSnapshot, column);
        }

        /// <summary>
        /// The subclass is created through Activator with a DbObjectArgs argument, so every
        /// subclass needs a public constructor that accepts one.
        /// </summary>
        public object Clone()
        {
            var clone = (DbObject<TRow, TId>)Activator.CreateInstance(this.GetType(), DbObjectArgs.NoNewRow);

            if (this._row != null)
            {
                // The clone gets its own row from RowSnapshot, while the snapshot reference is
                // assigned as is; lazy caches are not copied and rebuild on demand.
                clone._row = RowSnapshot<TRow>.Delegate(this._row);
            }

            clone._rowSnapshot = this._rowSnapshot;
            clone.Id = this.Id;
            clone.Exists = this.Exists;
            clone.IsNewRow = this.IsNewRow;

            // Lets subclasses copy their own state into the clone.
            this.InnerClone(clone: clone);

            return clone;
        }

        public void ResetStore()
        {
            this._store = null;
        }

        /// <summary>
        /// Does nothing when the store has not been built yet; otherwise the cast to TStore throws
        /// if the store is a different type.
        /// </summary>
        public void ResetStoreValue<TStore>(Action<TStore> action)
        {
            if (this._store == null)
            {
                return;
            }

            action((TStore)this._store);
        }

        /// <summary>
        /// Dapper's QuerySingleOrDefault returns null when nothing matches and throws when more
        /// than one row matches.
        /// </summary>
        protected virtual TRow GetRow(TId id)
        {
            return this.DbContext.DataFactory.Connection.QuerySingleOrDefault<TRow>(
                command: this.GetRowCommand(id));
        }

        protected virtual Task<TRow> GetRowAsync(TId id)
        {
            return this.DbContext.DataFactory.Connection.QuerySingleOrDefaultAsync<TRow>(
                command: this.GetRowCommand(id));
        }

        /// <summary>
        /// Selects every column by primary key through a parameter and uses the current
        /// transaction, so reads inside Update see the rows it has just written.
        /// </summary>
        protected virtual CommandDefinition GetRowCommand(TId id)
        {
            var dbMapping = this.DbMapping;

            var sql = $"SELECT * FROM {dbMapping.TableName.ToString()} WHERE [{dbMapping.PrimaryKeyColumnName}] = @Id";

            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("Id", id);
            return new CommandDefinition(
                commandText: sql,
                parameters: dynamicParameters,
                transaction: this.DbContext.DataFactory.Transaction);
        }

        protected virtual void InnerNewRow(INewRowContext context)
        {
        }

        /// <summary>
        /// The cast to TId is an unboxing cast, so the column's runtime type must match TId
        /// exactly.
        /// </summary>
        protected virtual TId GetIdFromRow(TRow row)
        {
            return (TId) Row<TRow>.GetValue(row, this.DbMapping.PrimaryKeyColumnName, false);
        }

        /// <summary>
        /// Subclasses that cache values derived from the row should override this and call the
        /// base.
        /// </summary>
        protected virtual void Reset()
        {
            this._ndmObject = null;
            this.DeletedDbObject = null;
            this.ResetStore();
        }

        /// <summary>
        /// Treats zero affected rows as a concurrency conflict; the command's WHERE clause is built
        /// from the snapshot values passed as objectValuesBefore.
        /// </summary>
        protected virtual void ExecuteCommandWithDbConcurrencyCheck(DbCommand cmd)
        {
            var affectedRows = cmd.ExecuteNonQuery();

            this.DbConcurrencyCheck(affectedRows);
        }

        /// <summary>
        /// Any count other than zero is accepted; for example, 0 raises DBConcurrencyException.
        /// </summary>
        protected void DbConcurrencyCheck(int affectedRows)
        {
            if (affectedRows == 0)
            {
                throw new DBConcurrencyException();
            }
        }

        /// <summary>
        /// Only called by Update for new rows when the key is not an identity column.
        /// </summary>
        protected virtual TId GetNextId()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A subclass overriding this must call the base exactly once. For further writes in the
        /// same Update it must use InnerUpdateFollowUpCall instead of a second base call.
        /// </summary>
        protected virtual void InnerUpdate(IUpdateContext context)
        {
            if (this._innerUpdateCalled)
            {
                throw new InvalidOperationException(
                    $"The base.InnerUpdate() can only be called once.\r\n" +
                    $"For additional updates InnerUpdateFollowUpCall must be used.");
            }

            this._innerUpdateCalled = true;

            // The values are gathered once and used for both the length check and the command.
            var rowValues = Row<TRow>.GetValues(this._row, true);

            // Length violations throw before any SQL is sent.
            this.CheckIfCharacterMaxLengthIsExceeded(rowValues);

            if (this.IsNewRow)
            {
                // An insert that affects no rows raises the same DBConcurrencyException as an
                // update.
                using (var cmd = this.Schema.InsertCommand.GetCommand(
                    objectValues: rowValues,
                    context: this.DbContext.DataFactory))
                {
                    this.ExecuteCommandWithDbConcurrencyCheck(cmd);

                    // The identity value is read from the same command, so Id is set before the
                    // reload at the end of Update.
                    if (this.DbMapping.IdentityPrimaryKey)
                    {
                        this.Id = (TId)this.Schema.InsertCommand.GetIdentityValue(cmd);
                    }
                }
            }
            else if (this.IsChanged())
            {
                // The update is skipped when nothing differs from the snapshot, so saving an
                // unchanged existing row sends no SQL.
                using (var cmd = this.Schema.UpdateCommand.GetCommand(
                    objectValues: rowValues,
                    objectValuesBefore: Row<TRow>.GetValues(this._rowSnapshot, false),
                    context: this.DbContext.DataFactory))
                {
                    this.ExecuteCommandWithDbConcurrencyCheck(cmd);
                }
            }
        }

        /// <summary>
        /// Re-syncs the in-memory row with what the first write stored, then writes any remaining
        /// differences. It uses the freshly read database row as the before-values, so the
        /// concurrency check matches the current stored state.
        /// </summary>
        protected void InnerUpdateFollowUpCall(IUpdateContext context)
        {
            if (!this._innerUpdateCalled)
            {
                throw new InvalidOperationException(
                    $"InnerUpdateFollowUpCall can only be called after base.InnerUpdate().");
            }

            // Reads inside the open transaction, so it sees the row that InnerUpdate just inserted
            // or updated.
            var rowFromDatabase = this.GetRow(id: this.Id.Value);

            if (this.DbMapping.IdentityPrimaryKey)
            {
                // For an identity key the generated Id is only held in the Id property until this
                // point; writing it into the row keeps the row from differing from the database on
                // the key.
                Row<TRow>.SetValue(this._row, this.DbMapping.PrimaryKeyColumnName, this.Id.Value);
            }

            if (this.IsNewRow)
            {
                // The insert left the columns without value and with a non-atomic default to the database (see InsertCommand).
                foreach (var column in this.Schema.Columns.Where(col => col.DefaultValue != null && !col.DefaultValue.IsAtomic && Row<TRow>.GetValue(this._row, col.ColumnName) == null))
                {
                    Row<TRow>.SetValue(this._row, column.ColumnName, Row<TRow>.GetValue(rowFromDatabase, column.ColumnName));
                }
            }

            if(this.DbMapping.ConcurrencyStrategy == ConcurrencyStrategy.RowVersion)
            {
                // The database changes the row version on every write; copying it in keeps the
                // follow-up update from failing the concurrency check.
                var rowVersion = Row<TRow>.GetValue(rowFromDatabase, this.DbMapping.RowVersionColumnName, true);
                Row<TRow>.SetValue(this._row, this.DbMapping.RowVersionColumnName, rowVersion);
            }

            // Comparing with the database row rather than the snapshot means only values changed
            // after the first write are sent.
            if (this.IsChanged(rowSnapshot: rowFromDatabase))
            {
                var rowValues = Row<TRow>.GetValues(this._row, true);

                this.CheckIfCharacterMaxLengthIsExceeded(rowValues);

                using (var cmd = this.Schema.UpdateCommand.GetCommand(
                    objectValues: rowValues,
                    objectValuesBefore: Row<TRow>.GetValues(rowFromDatabase, false),
                    context: this.DbContext.DataFactory))
                {
                    this.ExecuteCommandWithDbConcurrencyCheck(cmd);
                }
            }
        }

        /// <summary>
        /// Uses the snapshot as before-values, so a row changed elsewhere since loading deletes
        /// zero rows and raises DBConcurrencyException.
        /// </summary>
        protected virtual void InnerDelete(IDeleteContext context)
        {
            using (var cmd = this.Schema.DeleteCommand.GetCommand(
                        objectValues: Row<TRow>.GetValues(this._row, true),
                        objectValuesBefore: Row<TRow>.GetValues(this._rowSnapshot, false),
                        context: this.DbContext.DataFactory))
            {
                this.ExecuteCommandWithDbConcurrencyCheck(cmd);
            }
        }

        /// <summary>
        /// Subclasses return their own data object, which Store caches until the next reset.
        /// </summary>
        protected virtual object GetStore()
        {
            return DbObject<TRow, TId>.EmptyStore;
        }

        protected virtual void InnerCopyTo(TRow destinationRow, IDictionary<string, bool> copyMapping)
        {
            this.InnerCopyTo<TRow>(destinationRow, copyMapping);
        }

        /// <summary>
        /// Copies only the columns whose mapping value is true, after checking that the mapping
        /// covers the schema exactly.
        /// </summary>
        protected virtual void InnerCopyTo<TDestinationRow>(
            TDestinationRow destinationRow,
            IDictionary<string, bool> copyMapping)
            where TDestinationRow : class, new()
        {
            if (destinationRow == null)
            {
                throw new ArgumentNullException(paramName: nameof(destinationRow));
            }

            this.CheckCopyMapping(copyMapping);

            // For example, a mapping with Name true and Price false copies Name into the
            // destination and leaves Price untouched.
            foreach (var propertyMapping in copyMapping)
            {
                if (propertyMapping.Value)
                {
                    var value = Row<TRow>.GetValue(
                        row: this.Row,
                        columnName: propertyMapping.Key);

                    Row<TDestinationRow>.SetValue(
                        row: destinationRow,
                        columnName: propertyMapping.Key,
                        value: value);
                }
            }
        }

        /// <summary>
        /// Each schema column except the primary key, the NDM object column and the row-version
        /// column must appear in the mapping, and no mapping key may be unknown; key comparison
        /// ignores case.
        /// </summary>
        protected virtual void CheckCopyMapping(IDictionary<string, bool> copyMapping)
        {
            if (copyMapping == null)
            {
                throw new ArgumentNullException(paramName: nameof(copyMapping));
            }

            var schemaColumns = new HashSet<string>(this.Schema.Columns.Select(col => col.ColumnName), StringComparer.OrdinalIgnoreCase);
            var copyMappingColumns = new HashSet<string>(copyMapping.Keys, StringComparer.OrdinalIgnoreCase);

            // For example, with schema columns Id, Name and Price and the mapping { Name }, Price
            // is reported missing, while Id is removed below as the primary key.
            var missingColumns = schemaColumns.Where(col => !copyMappingColumns.Contains(col)).OrderBy(col => col).ToList();
            missingColumns.Remove(this.DbMapping.PrimaryKeyColumnName);

            if (this.DbMapping.NdmObjectManaged)
            {
                missingColumns.Remove(this.DbMapping.NdmObjectColumnName);
            }

            if (this.DbMapping.ConcurrencyStrategy == ConcurrencyStrategy.RowVersion)
            {
                missingColumns.Remove(this.DbMapping.RowVersionColumnName);
            }

            // Sorted so that the error message lists columns in a stable order.
            var unknownColumns = copyMappingColumns.Where(col => !schemaColumns.Contains(col)).OrderBy(col => col).ToList();

            if (missingColumns.Count > 0 || unknownColumns.Count > 0)
            {
                var msg = $"Invalid copy mapping definition. The definition dosn't match with the table schema.";

                if (missingColumns.Count > 0) msg += $"\r\nMissing columns: {string.Join(", ", missingColumns)}";
                if (unknownColumns.Count > 0) msg += $"\r\nUnknown columns: {string.Join(", ", unknownColumns)}";

                throw new InvalidOperationException(msg);
            }
        }

        /// <summary>
        /// Goes through Row, so it throws when the object does not exist.
        /// </summary>
        protected object GetRowValue(string columnName)
        {
            return Row<TRow>.GetValue(row: this.Row, columnName: columnName);
        }

        protected void SetRowValue(string columnName, object value)
        {
            Row<TRow>.SetValue(row: this.Row, columnName: columnName, value: value);
        }

        /// <summary>
        /// Called by Clone after the base fields are copied; subclasses copy their extra state
        /// here.
        /// </summary>
        protected virtual void InnerClone(DbObject<TRow, TId> clone)
        {
        }

        /// <summary>
        /// The new context carries the chain of earlier contexts plus this object, so nested
        /// deletes can see who triggered them.
        /// </summary>
        protected DeleteContext GetNewDeleteContext(IContext currentContext)
        {
            var previousContexts = Context.Helper.GetPreviousContextsAndSelf(dbObject: this, context: currentContext);

            return new DeleteContext(previousContexts);
        }

        /// <summary>
        /// Same chain as above, but the caller builds its own IDeleteContext type from it.
        /// </summary>
        protected IDeleteContext GetNewDeleteContext<T>(
            IContext currentContext,
            Func<IReadOnlyList<PreviousContext>, T> getDeleteContext) where T : IDeleteContext
        {
            IReadOnlyList<PreviousContext> previousContexts = Context.Helper.GetPreviousContextsAndSelf(dbObject: this, context: currentContext);

            return getDeleteContext(previousContexts);
        }

        protected UpdateContext GetNewUpdateContext(IContext currentContext)
        {
            var previousContexts = Context.Helper.GetPreviousContextsAndSelf(dbObject: this, context: currentContext);

            return new UpdateContext(previousContexts);
        }

        protected IUpdateContext GetNewUpdateContext<T>(
            IContext currentContext,
            Func<IReadOnlyList<PreviousContext>, T> getUpdateContext) where T : IUpdateContext
        {
            IReadOnlyList<PreviousContext> previousContexts = Context.Helper.GetPreviousContextsAndSelf(dbObject: this, context: currentContext);

            return getUpdateContext(previousContexts);
        }

        /// <summary>
        /// Builds one change-log column per changed value, with old and new values converted
        /// through CommandHelper.ToDbValue and the CLR type taken from the schema.
        /// </summary>
        private Management.ChangeLog.ChangeLog GetChangeLog(RowChangedInfo rowChangedInfo)
        {

            var columns = new List<Management.ChangeLog.Column>();
            IReadOnlyList<ValueChangedInfo> valueChangedInfos = rowChangedInfo.ValueChangedInfos;
            // The row-version column is left out because the database changes it on every write
            // and InnerUpdateFollowUpCall copies it into the row, so it would otherwise always
            // appear as changed.
            if (DbMapping.ConcurrencyStrategy == ConcurrencyStrategy.RowVersion)
            {
                valueChangedInfos = valueChangedInfos.Where(valueChangedInfo =>
                    valueChangedInfo.ColumnName != DbMapping.RowVersionColumnName).ToList();
            }

            var schema = this.Schema;
            foreach (var valueChangedInfo in valueChangedInfos)
            {
                // Unchanged columns in the info are skipped.
                if (valueChangedInfo.Changed)
                {
                    var column = schema.GetColumn(name: valueChangedInfo.ColumnName);

                    columns.Add(item: new Management.ChangeLog.Column(
                        propertyType: column.ClrType,
                        name: valueChangedInfo.ColumnName,
                        valueOld: CommandHelper.ToDbValue(value: valueChangedInfo.ValueOriginal),
                        valueNew: CommandHelper.ToDbValue(value: valueChangedInfo.Value)));
                }
            }
            return new Management.ChangeLog.ChangeLog(columns: columns, unmanagedHints: new List<UnmanagedHint>());
        }

        /// <summary>
        /// Only valid for objects that implement IChildrenInfo; this is required whenever the table
        /// uses ChangeLogWithChildren.
        /// </summary>
        private Management.ChildrenInfo.Info GetChildrenInfo(IUpdateContext context)
        {
            var dbObjectAsIChildrenInfo = this as IChildrenInfo;
            if (!(this is IChildrenInfo))
            {
                throw new InvalidOperationException($"The DbObject must implement {nameof(IChildrenInfo)} when the NDM-ChangeManagement is set to {ChangeManagement.ChangeLogWithChildren}");
            }

            return dbObjectAsIChildrenInfo.GetChildrenInfo(context);
        }

        /// <summary>
        /// Compares the new children info with the NDM object's stored info by their XML form, and
        /// writes to the repository only when they differ.
        /// </summary>
        private void UpdateChildrenInfo(Management.ChildrenInfo.Info childrenInfo)
        {
            var childrenInfoString = Info.GetChildrenInfoXml(childrenInfo);
            var childrenInfoStringFromNdmObject = Info.GetChildrenInfoXml(this.NdmObject.ChildrenInfo);

            if (childrenInfoString != childrenInfoStringFromNdmObject)
            {
                Management.DbContext.Repository.UpdateChildrenInfo(this.NdmObject.Guid, childrenInfo);
            }
        }

        private void CheckIfRefreshIsAllowed()
        {
            if (!this.Exists)
            {
                throw new DbObjectNotExistsException(this);
            }

            if (this.IsNewRow)
            {
                throw new InvalidOperationException(
                    $"The refresh cannot be performed if the object is in new row mode.");
            }
        }

        /// <summary>
        /// Equality is decided by Row&lt;TRow&gt;.Equals, not by reference.
        /// </summary>
        private bool IsChanged(TRow rowSnapshot)
        {
            if (!this.Exists)
            {
                throw new DbObjectNotExistsException(this);
            }

            return !Row<TRow>.Equals(this._row, rowSnapshot);
        }

        /// <summary>
        /// Only string and byte[] columns are supported, and a null value counts as length 0. For
        /// example, with a maximum of 10, the string "Hello World" has length 11 and throws
        /// CharacterMaxLengthExceededException.
        /// </summary>
        private void CheckIfCharacterMaxLengthIsExceeded(IDictionary<string, object> rowValues)
        {
            foreach (var column in this.Schema.ColumnsWithCharacterMaxLength)
            {
                int actualLength;

                if (column.ClrType == typeof(string))
                {
                    actualLength = ((string)rowValues[column.ColumnName])?.Length ?? 0;
                }
                else if (column.ClrType == typeof(byte[]))
                {
                    actualLength = ((byte[])rowValues[column.ColumnName])?.Length ?? 0;
                }
                else
                {
                    throw new InvalidOperationException($"Unknown Datatyp \"{column.ClrType.FullName}\" for the character max length check.\r\n" +
                        $"Column: \"{column.ColumnName}\"");
                }

                if (actualLength > column.CharacterMaxLength.Value)
                {
                    throw new CharacterMaxLengthExceededException(
                        column: column,
                        value: rowValues[column.ColumnName],
                        valueLength: actualLength);
                }
            }
        }

        /// <summary>
        /// The context setting overrides the mapping, so disabling NDM turns off NDM objects,
        /// logging and the NDM transaction for every mapping.
        /// </summary>
        private bool IsNdmObjectManaged()
        {
            if (this.DbContext.Settings.DisableNdm) return false;

            return this.DbMapping.NdmObjectManaged;
        }

        /// <summary>
        /// Pairs the row's database transaction with an optional NDM transaction so that Update and
        /// Delete commit or dispose both together.
        /// </summary>
        protected class ConditionalDboAndNdmTransaction : IConditionalTransaction, IDisposable
        {
            public static ConditionalDboAndNdmTransaction GetTransaction(DbObject<TRow, TId> dbObject)
            {
                var dboTransaction = new ConditionalTransaction(transactionStore: dbObject.DbContext.DataFactory);
                var ndmTransaction = ConditionalDboAndNdmTransaction.GetNdmTransaction(dbObject: dbObject);

                return new ConditionalDboAndNdmTransaction(
                     dboTransaction: dboTransaction, ndmTransaction: ndmTransaction);
            }

            /// <summary>
            /// Returns null when NDM is not managed or when the NDM context already has an open
            /// transaction; Commit and Dispose then skip it through the ?. operator.
            /// </summary>
            private static ConditionalTransaction GetNdmTransaction(DbObject<TRow, TId> dbObject)
            {
                if (!dbObject.IsNdmObjectManaged())
                {
                    return null;
                }

                if (Management.DbContext.GetDbContext().DataFactory.Transaction != null)
                {
                    return null;
                }

                return new ConditionalTransaction(transactionStore: Management.DbContext.GetDbContext().DataFactory);
            }

            private readonly ConditionalTransaction _dboTransaction;
            private readonly ConditionalTransaction _ndmTransaction;

            public ConditionalDboAndNdmTransaction(
                ConditionalTransaction dboTransaction, ConditionalTransaction ndmTransaction)
            {
                this._dboTransaction = dboTransaction;
                this._ndmTransaction = ndmTransaction;
            }

            /// <summary>
            /// The NDM transaction is committed first and the row's database transaction second.
            /// </summary>
            public void Commit()
            {
                this._ndmTransaction?.Commit();
                this._dboTransaction.Commit();
            }
            /// <summary>
            /// Disposes the NDM transaction before the database transaction, in the same order as
            /// Commit.
            /// </summary>
            public void Dispose()
            {
                this._ndmTransaction?.Dispose();
                this._dboTransaction.Dispose();
            }
        }
    }
}

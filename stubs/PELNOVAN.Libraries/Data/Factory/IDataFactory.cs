// Stand-in for PELNOVAN.Data.Factory (another PELNOVAN library, not available here): the data factory interface.
using System.Data.Common;

namespace PELNOVAN.Data.Factory
{
    public interface IDataFactory
    {
        DbConnection Connection { get; }

        /// <summary>The open transaction, null outside a transaction.</summary>
        DbTransaction? Transaction { get; }

        /// <summary>The time the open transaction began, null outside a transaction.</summary>
        DateTime? TransactionStartDate { get; }

        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();
    }
}

// Stand-in for PELNOVAN.Data.Transactions (another PELNOVAN library, not available here):
// begins a transaction only where the data factory has none, and commits or rolls back only the one it began.
using PELNOVAN.Data.Factory;

namespace PELNOVAN.Data.Transactions
{
    public class ConditionalTransaction : IConditionalTransaction, IDisposable
    {
        private readonly IDataFactory _transactionStore;
        private bool _open;

        public ConditionalTransaction(IDataFactory transactionStore)
        {
            _transactionStore = transactionStore;

            if (transactionStore.Transaction == null)
            {
                transactionStore.BeginTransaction();
                _open = true;
            }
        }

        public void Commit()
        {
            if (_open)
            {
                _transactionStore.CommitTransaction();
                _open = false;
            }
        }

        public void Dispose()
        {
            if (_open)
            {
                _transactionStore.RollbackTransaction();
                _open = false;
            }
        }
    }
}

// Stand-in for PELNOVAN.Data.Factory (another PELNOVAN library, not available here): a data factory over one DbConnection.
using System.Data;
using System.Data.Common;

namespace PELNOVAN.Data.Factory
{
    public class DataFactory : IDataFactory
    {
        public DataFactory(DbConnection connection)
        {
            Connection = connection;

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        public DbConnection Connection { get; }

        public DbTransaction? Transaction { get; private set; }

        public DateTime? TransactionStartDate { get; private set; }

        public void BeginTransaction()
        {
            Transaction = Connection.BeginTransaction();
            TransactionStartDate = DateTime.Now;
        }

        public void CommitTransaction()
        {
            Transaction!.Commit();
            EndTransaction();
        }

        public void RollbackTransaction()
        {
            Transaction!.Rollback();
            EndTransaction();
        }

        private void EndTransaction()
        {
            Transaction!.Dispose();
            Transaction = null;
            TransactionStartDate = null;
        }
    }
}

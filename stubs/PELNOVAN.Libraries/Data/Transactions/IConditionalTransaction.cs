// Stand-in for PELNOVAN.Data.Transactions (another PELNOVAN library, not available here).
namespace PELNOVAN.Data.Transactions
{
    public interface IConditionalTransaction
    {
        void Commit();
    }
}

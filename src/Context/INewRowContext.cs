/*
 * A marker for new-row contexts that adds nothing to IContext.
 */
namespace PELNOVAN.Data.Dbo.Context
{
    public interface INewRowContext : IContext
    {
    }
}

/*
 * Pairs a db-object with the context of its call, forming one link in the chain that Helper builds
 * for nested calls.
 */
using PELNOVAN.Data.Dbo.Internal;

namespace PELNOVAN.Data.Dbo.Context
{
    public class PreviousContext
    {
        public PreviousContext(IDbObject dbObject, IContext context)
        {
            DbObject = dbObject;
            Context = context;
        }

        public IDbObject DbObject { get; }

        public IContext Context { get; }
    }
}

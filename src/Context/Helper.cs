/*
 * Builds the chain for a nested call by appending this object and its context to the context's
 * previous ones. It returns a new list and leaves the old one unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using PELNOVAN.Data.Dbo.Internal;

namespace PELNOVAN.Data.Dbo.Context
{
    public static class Helper
    {
        public static IReadOnlyList<PreviousContext> GetPreviousContextsAndSelf(IDbObject dbObject, IContext context) =>
            context.PreviousContexts.Append(new PreviousContext(dbObject, context)).ToList();
    }
}

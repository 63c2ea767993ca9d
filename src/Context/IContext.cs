using System.Collections.Generic;

namespace PELNOVAN.Data.Dbo.Context
{
    public interface IContext
    {
        /// <summary>The db-objects, with their contexts, whose calls led to this context.</summary>
        IReadOnlyList<PreviousContext> PreviousContexts { get; }
    }
}

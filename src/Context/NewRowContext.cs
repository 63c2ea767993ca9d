/*
 * A new-row context whose chain of previous contexts is always empty.
 */
using System;
using System.Collections.Generic;

namespace PELNOVAN.Data.Dbo.Context
{
    public class NewRowContext : INewRowContext
    {
        public IReadOnlyList<PreviousContext> PreviousContexts { get; } = Array.Empty<PreviousContext>();
    }
}

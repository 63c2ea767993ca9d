/*
 * Holds the state of one update call: the chain of previous contexts, empty by default, and a list
 * to which generations can be added during the update.
 */
using System;
using System.Collections.Generic;
using PELNOVAN.Data.Management;

namespace PELNOVAN.Data.Dbo.Context
{
    public class UpdateContext : IUpdateContext
    {
        public UpdateContext() : this(Array.Empty<PreviousContext>())
        {
        }

        public UpdateContext(IReadOnlyList<PreviousContext> previousContexts)
        {
            PreviousContexts = previousContexts;
        }

        public IReadOnlyList<PreviousContext> PreviousContexts { get; }

        public IList<IGeneration> NdmGenerations { get; } = new List<IGeneration>();
    }
}

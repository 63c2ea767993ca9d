/*
 * Holds the state of one delete call: the chain of previous contexts that led to it, a flag to
 * skip deletable-info validation, and a list that collects generations. The parameterless
 * constructor starts with an empty chain.
 */
using System;
using System.Collections.Generic;
using PELNOVAN.Data.Management;

namespace PELNOVAN.Data.Dbo.Context
{
    public class DeleteContext : IDeleteContext
    {
        public DeleteContext() : this(Array.Empty<PreviousContext>())
        {
        }

        public DeleteContext(IReadOnlyList<PreviousContext> previousContexts)
        {
            PreviousContexts = previousContexts;
        }

        public IReadOnlyList<PreviousContext> PreviousContexts { get; }

        public bool SkipDeletableInfoValidation { get; set; }

        public IList<IGeneration> NdmGenerations { get; } = new List<IGeneration>();
    }
}

using System.Collections.Generic;
using PELNOVAN.Data.Management;

namespace PELNOVAN.Data.Dbo.Context
{
    /// <summary>
    /// Update appends the generation it logs, so one context shared by several updates collects all
    /// of them.
    /// </summary>
    public interface IUpdateContext : IContext
    {
        /// <summary>The NDM generations that the updates in this context logged.</summary>
        IList<IGeneration> NdmGenerations { get; }
    }
}

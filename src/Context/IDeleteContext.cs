using System.Collections.Generic;
using PELNOVAN.Data.Management;

namespace PELNOVAN.Data.Dbo.Context
{
    /// <summary>
    /// Passed through Delete, DeletableInfo and InnerDelete. Delete adds a generation here when the
    /// NDM table logs one.
    /// </summary>
    public interface IDeleteContext : IContext
    {
        /// <summary>Deletes without asking the db-object's DeletableInfo.</summary>
        bool SkipDeletableInfoValidation { get; }

        /// <summary>The NDM generations that the deletes in this context logged.</summary>
        IList<IGeneration> NdmGenerations { get; }
    }
}

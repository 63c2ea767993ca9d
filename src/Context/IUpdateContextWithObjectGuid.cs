using System;

namespace PELNOVAN.Data.Dbo.Context
{
    /// <summary>
    ///   An update context that gives the GUID of the NDM object to create for a new row.
    /// </summary>
    public interface IUpdateContextWithObjectGuid : IUpdateContext
    {
        /// <summary>
        /// Read only when the row is new and NDM-managed; otherwise a fresh GUID is used.
        /// </summary>
        Guid ObjectGuid { get; }
    }
}

using PELNOVAN.Data.Dbo.Context;

namespace PELNOVAN.Data.Dbo
{
  /// <summary>
  ///   Implemented by a DbObject whose NDM table has the change management ChangeLogWithChildren.
  /// </summary>
  public interface IChildrenInfo
  {
    /// <summary>
    /// Called before InnerUpdate on both insert and update, with the update's own context.
    /// </summary>
    Management.ChildrenInfo.Info GetChildrenInfo( IUpdateContext context );
  }
}

/*
 * Carries whether a new row is created, plus an optional new-row context; converting a
 * NewRowContext implicitly always sets NewRow to true.
 */
using PELNOVAN.Data.Dbo.Context;
using JetBrains.Annotations;

namespace PELNOVAN.Data.Dbo
{
  public class DbObjectArgs
  {
    /// <summary>
    /// Default and NoNewRow are shared instances that differ only in NewRow.
    /// </summary>
    public static readonly DbObjectArgs Default = new(true);


    public static readonly DbObjectArgs NoNewRow = new(false);


    public static implicit operator DbObjectArgs(NewRowContext newRowContext) => new( true, newRowContext );


    public DbObjectArgs( bool newRow = true, INewRowContext? newRowContext = null )
    {
      NewRow = newRow;
      NewRowContext = newRowContext;
    }


    public bool NewRow
    {
      get;
    }


    public INewRowContext? NewRowContext
    {
      get;
    }
  }
}

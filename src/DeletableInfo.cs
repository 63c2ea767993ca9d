/*
 * Reports whether an object may be deleted and, if not, why; Deletable is one shared instance for
 * the allowed case.
 */
namespace PELNOVAN.Data.Dbo
{
  public class DeletableInfo
  {
    public static readonly DeletableInfo Deletable;


    static DeletableInfo()
    {
      Deletable = new (true);
    }


    public DeletableInfo(bool isDeletable)
    {
      IsDeletable = isDeletable;
    }


    public DeletableInfo(bool isDeletable, string? reason)
    {
      IsDeletable = isDeletable;

      // A refusal needs a reason: a null or empty reason throws.
      if ( !isDeletable && string.IsNullOrEmpty( reason ) )
      {
        throw new ArgumentNullException("reason");
      }

      Reason = reason;
    }


    public bool IsDeletable
    {
      get;
    }


    public string? Reason
    {
      get;
    }
  }
}

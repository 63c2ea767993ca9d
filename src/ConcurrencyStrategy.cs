namespace PELNOVAN.Data.Dbo
{
  /// <summary>
  ///   How an update or delete recognizes that the row has changed in the database since it was read.
  /// </summary>
  public enum ConcurrencyStrategy
  {
    /// <summary>Every column must still hold the value that was read.</summary>
    Query,

    /// <summary>The rowversion column must still hold the value that was read.</summary>
    RowVersion
  }
}

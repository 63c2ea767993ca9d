/*
 * Builds an exception whose message lists the column name, its maximum character length and the
 * offending length, each on its own line, and keeps the column and raw value.
 */
using PELNOVAN.Data.Dbo.Schema;

namespace PELNOVAN.Data.Dbo
{
  public class CharacterMaxLengthExceededException : Exception
  {
    public CharacterMaxLengthExceededException( IColumn column, object value, int valueLength ) : base( $"The value exceeds the maximum character length.\r\nColumn: {column.ColumnName}\r\nCharacterMaxLength: {column.CharacterMaxLength}\r\nValue length: {valueLength}" )
    {
      // Exposes the column and the value that failed, so handlers can inspect them without parsing
      // the message.
      Column = column;
      Value = value;
    }


    public IColumn Column
    {
      get;
    }


    public object Value
    {
      get;
    }
  }
}

/*
 * Describes one command parameter and the column it maps to; DeleteCommand and InsertCommand read
 * these values when building a command.
 */
using System.Data;

namespace PELNOVAN.Data.Dbo.Schema
{
    public class Parameter : IParameter
    {
        public Parameter(string parameterName, DbType dbType, int? size, byte? precision, byte? scale, ParameterDirection direction, IColumn column)
        {
            ParameterName = parameterName;
            DbType = dbType;
            Size = size;
            Precision = precision;
            Scale = scale;
            Direction = direction;
            Column = column;
        }

        public string ParameterName { get; set; }

        public DbType DbType { get; set; }

        public int? Size { get; set; }

        /// <summary>
        /// Precision and Scale can be set only in the constructor, while name, type, size and
        /// direction can be changed later.
        /// </summary>
        public byte? Precision { get; }

        public byte? Scale { get; }

        public ParameterDirection Direction { get; set; }

        public IColumn Column { get; }
    }
}

/*
 * Describes one command parameter: its name, database type, size, precision, scale, direction and
 * the column it belongs to.
 */
using System.Data;

namespace PELNOVAN.Data.Dbo.Schema
{
    public interface IParameter
    {
        string ParameterName { get; }

        DbType DbType { get; }

        int? Size { get; }

        byte? Precision { get; }

        byte? Scale { get; }

        ParameterDirection Direction { get; }

        IColumn Column { get; }
    }
}

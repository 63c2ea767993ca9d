/*
 * Copies a parameter description onto a provider DbParameter before a value is assigned.
 */
using System.Data.Common;

namespace PELNOVAN.Data.Dbo.Schema
{
    public static class ParameterExtensions
    {
        public static void CopyValues(this IParameter parameter, DbParameter dbParameter)
        {
            dbParameter.ParameterName = parameter.ParameterName;
            dbParameter.DbType = parameter.DbType;
            dbParameter.Direction = parameter.Direction;
            // Size, Precision and Scale are copied only when set, so a null leaves the
            // DbParameter's own value in place, for example the size the provider works out
            // itself.
            if (parameter.Size.HasValue)
            {
                dbParameter.Size = parameter.Size.Value;
            }
            if (parameter.Precision.HasValue)
            {
                dbParameter.Precision = parameter.Precision.Value;
            }
            if (parameter.Scale.HasValue)
            {
                dbParameter.Scale = parameter.Scale.Value;
            }
        }
    }
}

/*
 * Turns a C# null into DBNull.Value for ADO.NET parameters and returns any other value unchanged.
 */
using System;

namespace PELNOVAN.Data.Dbo.Schema
{
    public static class CommandHelper
    {
        public static object ToDbValue(this object? value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            return value;
        }
    }
}

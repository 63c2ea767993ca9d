/*
 * Looks up the DbMapping for a given CLR type.
 */
using System;

namespace PELNOVAN.Data.Dbo.Mapping
{
    public interface IDbMappingProvider
    {
        DbMapping GetDbMapping(Type type);
    }
}

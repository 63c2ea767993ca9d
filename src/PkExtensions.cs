/*
 * Builds a typed Pk from an object's nullable Id, and fails when no Id has been assigned yet.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PELNOVAN.Data.Dbo.Internal;

namespace PELNOVAN.Data.Dbo
{
    [SuppressMessage("Globalization", "CA1303:Don't pass literals as localized parameters", Justification = "Es handelt sich um Programmtext, welcher nicht übersetzt werden muss.")]
    public static class PkExtensions
    {
        public static Pk<TDbo> GetPk<TDbo>(this TDbo dbObject) where TDbo : class, Internal.IDbObject<int>
        {
            // A null Id throws ArgumentException instead of producing a Pk with a made-up value.
            if (!dbObject.Id.HasValue)
            {
                throw new ArgumentException("DbObject-Id is null.");
            }
            return new Pk<TDbo>(dbObject.Id.Value);
        }
    }
}

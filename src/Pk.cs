/*
 * Holds an int primary key as a readonly struct typed by TDbo, so keys of different object types
 * are distinct types even when their numbers match. Equality, hashing and ordering all use only
 * Value. A default(Pk<TDbo>) has Value 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELNOVAN.Data.Dbo.Internal;

namespace PELNOVAN.Data.Dbo
{
    // TDbo never appears in any member; it exists only so that Pk<A> and Pk<B> cannot be mixed up,
    // and the operators below accept only two keys of the same TDbo.
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1720:Identifier enthält Typname")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1000:Keine statischen Member in generischen Typen deklarieren", Justification = "Extension-Method ist nicht akzeptabel (Als Value soll das Primary-Key nach Möglichkeit nach aussen nicht bekannt sein).")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S2326:Unused type parameters should be removed", Justification = "Es wird ein zusätzlicher Typ verwendet, um gleiche IDs von verschiedenen Klassen zu unterscheiden.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Pk ist ein structure und somit kann dieser nicht null sein.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1307:Specify StringComparison for clarity", Justification = "Wird für den Type-Vergleich verwendet welches Culture-Agnostic sein sollte.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1310:Specify StringComparison for correctness", Justification = "Ist culture-agnostic, da es sich sowohl bei type.Name als auch bei _type.Name um die Namen der gleichen type mit englischen Bezeichnern handelt.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Der arg is null bedingte parameter wird nicht verwendet.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ErrorProne", "CA1303:Do not pass literals as localized parameters", Justification = "Parameter is not meant to be shown to the user.")]
#pragma warning disable CA1062 // Validate arguments of public methods
#pragma warning disable CA1307 // Specify StringComparison for clarity
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
    public readonly struct Pk<TDbo> : IEquatable<Pk<TDbo>>, IComparable<Pk<TDbo>> where TDbo : Internal.IDbObject<int>
    {
        // Equality compares only Value, so new Pk<T>(5) == new Pk<T>(5) is true no matter where
        // either key came from.
        public static bool operator ==(Pk<TDbo> left, Pk<TDbo> right) => left.Equals(right);

        public static bool operator !=(Pk<TDbo> left, Pk<TDbo> right) => !left.Equals(right);

        // Ordering follows the int order of Value, for example Pk 3 < Pk 7, which gives keys a
        // natural sort in sorted collections.
        public static bool operator <(Pk<TDbo> left, Pk<TDbo> right) => left.CompareTo(right) < 0;

        public static bool operator >(Pk<TDbo> left, Pk<TDbo> right) => left.CompareTo(right) > 0;

        public static bool operator <=(Pk<TDbo> left, Pk<TDbo> right) => left.CompareTo(right) <= 0;

        public static bool operator >=(Pk<TDbo> left, Pk<TDbo> right) => left.CompareTo(right) >= 0;

        // The constructor accepts any int, including 0 and negative numbers.
        public Pk(int value) => Value = value;

        public int Value { get; }

        public bool Equals(Pk<TDbo> other) => Value.Equals(other.Value);

        public override bool Equals(object obj)
        {
            // A boxed key with a different TDbo fails the pattern match and compares unequal even
            // when the numbers match; so does null or any other type.
            if (obj is Pk<TDbo> other)
                return Equals(other);
            return false;
        }

        // Uses the int hash, which agrees with Equals, so equal keys land in the same dictionary
        // bucket.
        public override int GetHashCode() => Value.GetHashCode();

        // Comparer<int>.Default gives negative, zero or positive exactly as Value compares.
        public int CompareTo(Pk<TDbo> other) => Comparer<int>.Default.Compare(Value, other.Value);

        public override string ToString() => Value.ToString();

        // Shown in the debugger through the DebuggerDisplay attribute; nq removes the quotes
        // around the string.
        private string DebuggerDisplay
        {
            get
            {
                // The single generic argument of Pk<TDbo> is TDbo itself, so for a TDbo named
                // Customer in namespace A.B with Value 5 the display reads "A.B.Customer: 5".
                var type = GetType().GetGenericArguments().First();
                return type.Namespace + "." + type.Name + ": " + ToString();
            }
        }
    }
#pragma warning restore CA1307 // Specify StringComparison for clarity
#pragma warning restore CA1062 // Validate arguments of public methods
}

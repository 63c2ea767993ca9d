/*
 * Wraps an id in a value type tagged with the database-object type, so ids of different object
 * types are distinct types even when the underlying id type is the same. Equality, hashing,
 * ordering and the comparison operators all delegate to the wrapped TId. GetPk builds a key from
 * an object's nullable Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PELNOVAN.Data.Dbo.Internal
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public readonly struct Pk<TDbo, TId> : IEquatable<Pk<TDbo, TId>>, IComparable<Pk<TDbo, TId>> where TDbo : class, IDbObject<TId> where TId : struct
    {

        public static bool operator ==(Pk<TDbo, TId> left, Pk<TDbo, TId> right) => left.Equals(right);
        public static bool operator !=(Pk<TDbo, TId> left, Pk<TDbo, TId> right) => !left.Equals(right);
        public static bool operator <(Pk<TDbo, TId> left, Pk<TDbo, TId> right) => left.CompareTo(right) < 0;
        public static bool operator >(Pk<TDbo, TId> left, Pk<TDbo, TId> right) => left.CompareTo(right) > 0;
        public static bool operator <=(Pk<TDbo, TId> left, Pk<TDbo, TId> right) => left.CompareTo(right) <= 0;
        public static bool operator >=(Pk<TDbo, TId> left, Pk<TDbo, TId> right) => left.CompareTo(right) >= 0;

        public Pk(TId value)
        {
            this.Value = value;
        }

        public TId Value { get; }

        /// <summary>
        /// TDbo never takes part in comparisons; two keys of the same TDbo compare only by Value.
        /// </summary>
        public bool Equals(Pk<TDbo, TId> other) => Value.Equals(other.Value);

        public override bool Equals(object? obj) => obj is Pk<TDbo, TId> other && this.Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// Comparer&lt;TId&gt;.Default uses TId's IComparable&lt;TId&gt; or IComparable; a TId with
        /// neither throws when compared.
        /// </summary>
        public int CompareTo(Pk<TDbo, TId> other) => Comparer<TId>.Default.Compare(this.Value, other.Value);

        public override string ToString() => Value.ToString()!;

        /// <summary>
        /// Shows TDbo's namespace and name, a colon and the id value.
        /// </summary>
        private string DebuggerDisplay => this.GetType().GetGenericArguments().First().Namespace + "." + this.GetType().GetGenericArguments().First().Name + ": " + this.ToString();

    }

    public static class PkExtensions
    {
        public static Pk<TDbo, TId> GetPk<TDbo, TId>(this TDbo dbObject) where TDbo : class, IDbObject<TId> where TId : struct
        {
            // An object whose Id is null cannot yield a key, so this throws ArgumentException.
            if (!dbObject.Id.HasValue)
                throw new System.ArgumentException("DbObject-Id is null.");

            return new Pk<TDbo, TId>(dbObject.Id.Value);
        }
    }

}

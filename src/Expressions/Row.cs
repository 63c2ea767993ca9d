/*
 * Reflects once over TRow's public properties to build compiled getters and setters keyed by name,
 * then uses them to read, write and compare rows by property name. Getters are split into
 * array-typed and non-array groups: arrays are compared element by element, and other values use
 * object.Equals. Comparisons treat an empty string as null on both sides, so a value going from ""
 * to null does not count as a change. Equals, Changed, ValueChanged and ValueChangedExt each
 * compare a row with its snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using FastExpressionCompiler;

namespace PELNOVAN.Data.Dbo.Internal.Expressions
{
    public static class Row<TRow> where TRow : class
    {

        /// <summary>
        /// Union of the two dictionaries below; GetValue and GetValues look up names here.
        /// </summary>
        private static readonly Dictionary<string, Func<TRow, object?>> PropertyGetDelegates;
        private static readonly Dictionary<string, Func<TRow, object?>> PropertyGetDelegatesStructures;
        private static readonly Dictionary<string, Func<TRow, object?>> PropertyGetDelegatesArrays;
        /// <summary>
        /// Holds only properties with a public setter, so SetValue on a read-only property throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, Action<TRow, object?>> PropertySetDelegates;

        static Row()
        {
            (PropertyGetDelegates, PropertyGetDelegatesStructures, PropertyGetDelegatesArrays) = GetPropertyGetDelegates();
            PropertySetDelegates = GetPropertySetDelegates();
        }

        private static ( Dictionary<string, Func<TRow, object?>> PropertyGetDelegates, Dictionary<string, Func<TRow, object?>> PropertyGetDelegatesStructures, Dictionary<string, Func<TRow, object?>> PropertyGetDelegatesArrays) GetPropertyGetDelegates()
        {
            var propertyGetDelegates = new Dictionary<string, Func<TRow, object?>>();
            var propertyGetDelegatesStructures = new Dictionary<string, Func<TRow, object?>>();
            var propertyGetDelegatesArrays = new Dictionary<string, Func<TRow, object?>>();

            foreach (System.Reflection.PropertyInfo propertyInfo in typeof(TRow).GetProperties())
            {
                var func = GetPropertyGetDelegate(propertyInfo);
                propertyGetDelegates.Add(propertyInfo.Name, func);
                // string is not an array type, so string properties land in the structures group
                // and compare by value; a byte[] property goes to the arrays group.
                if (propertyInfo.PropertyType.IsArray)
                    propertyGetDelegatesArrays.Add(propertyInfo.Name, func);
                else
                    propertyGetDelegatesStructures.Add(propertyInfo.Name, func);
            }

            return (propertyGetDelegates, propertyGetDelegatesStructures, propertyGetDelegatesArrays);
        }

        private static Func<TRow, object?> GetPropertyGetDelegate(PropertyInfo propertyInfo)
        {
            var rowParam = Expression.Parameter(typeof(TRow), "row");

            // Boxes value-typed properties so one delegate shape fits every property; two boxed
            // ints are then compared through object.Equals, which compares their values.
            return Expression.Lambda<Func<TRow, object?>>(Expression.Convert(Expression.Property(rowParam, propertyInfo), typeof(object)), rowParam).CompileFast();
        }

        private static Dictionary<string, Action<TRow, object?>> GetPropertySetDelegates()
        {
            var propertySetDelegates = new Dictionary<string, Action<TRow, object?>>();

            foreach (System.Reflection.PropertyInfo propertyInfo in typeof(TRow).GetProperties())
            {
                var setMethod = propertyInfo.GetSetMethod();
                if (setMethod != null)
                    propertySetDelegates.Add(propertyInfo.Name, GetPropertySetDelegate(propertyInfo, setMethod));
            }

            return propertySetDelegates;
        }

        private static Action<TRow, object?> GetPropertySetDelegate(PropertyInfo propertyInfo, MethodInfo setMethod)
        {
            var rowParam = Expression.Parameter(typeof(TRow), "row");
            var valueParam = Expression.Parameter(typeof(object), "value");

            // The conversion unboxes or casts the object to the property type at call time. A
            // boxed long passed for an int property therefore throws InvalidCastException, and
            // null for a value-type property also throws.
            return Expression.Lambda<Action<TRow, object?>>(Expression.Call(rowParam, setMethod, Expression.Convert(valueParam, propertyInfo.PropertyType)), rowParam, valueParam).CompileFast();
        }

        public static bool Equals(TRow row, TRow rowSnapshot)
        {
            // Stops at the first differing property; use Changed when the full per-property result
            // is needed.
            foreach (Func<TRow, object?> @delegate in PropertyGetDelegatesStructures.Values)
            {
                var value = GetValue(row, @delegate, true);
                var valueSnapshot = GetValue(rowSnapshot, @delegate, true);

                if (!Equals(value, valueSnapshot))
                    return false;
            }

            foreach (Func<TRow, object?> @delegate in PropertyGetDelegatesArrays.Values)
            {
                // Array values skip the empty-string replacement because they are never strings.
                var value = (Array?) @delegate.Invoke(row);
                var valueSnapshot = (Array?) @delegate.Invoke(rowSnapshot);

                if (!ArrayEquals(value, valueSnapshot))
                    return false;
            }

            return true;
        }

        public static RowChangedInfo Changed(TRow row, TRow rowSnapshot)
        {
            var rowChanged = false;

            var valueChangedInfos = new List<ValueChangedInfo>();

            foreach (KeyValuePair<string, Func<TRow, object?>> item in PropertyGetDelegatesStructures)
            {
                var value = GetValue(row, item.Value, true);
                var valueSnapshot = GetValue(rowSnapshot, item.Value, true);

                var changed = !Equals(value, valueSnapshot);
                if (changed) rowChanged = true;

                // Every property gets an entry, changed or not, and non-array properties are
                // listed before array properties.
                valueChangedInfos.Add(new ValueChangedInfo(item.Key, changed, value, valueSnapshot));
            }

            foreach (KeyValuePair<string, Func<TRow, object?>> item in PropertyGetDelegatesArrays)
            {
                var value = (Array?) item.Value.Invoke(row);
                var valueSnapshot = (Array?) item.Value.Invoke(rowSnapshot);

                var changed = !ArrayEquals(value, valueSnapshot);
                if (changed) rowChanged = true;

                valueChangedInfos.Add(new ValueChangedInfo(item.Key, changed, value, valueSnapshot));
            }

            return new RowChangedInfo(rowChanged, valueChangedInfos);
        }

        public static bool ValueChanged(TRow row, TRow rowSnapshot, string columnName)
        {
            var value = GetValue(row, columnName, true);
            var valueSnapshot = GetValue(rowSnapshot, columnName, true);

            // The element-wise check applies only when both values are arrays. If either is null,
            // Equals decides, so null against an empty array counts as changed.
            if (value is Array valueRow && valueSnapshot is Array valueRowSnapshot)
                return !ArrayEquals(valueRow, valueRowSnapshot);

            return !Equals(value, valueSnapshot);
        }

        public static ValueChangedInfo ValueChangedExt(TRow row, TRow rowSnapshot, string column)
        {
            var value = GetValue(row, column, true);
            var valueSnapshot = GetValue(rowSnapshot, column, true);

            bool changed;

            if (value is Array valueRow && valueSnapshot is Array valueRowSnapshot)
                changed = !ArrayEquals(valueRow, valueRowSnapshot);
            else
                changed = !Equals(value, valueSnapshot);

            return new ValueChangedInfo(column, changed, value, valueSnapshot);
        }


        public static object? GetValue(TRow row, string columnName, bool replaceStringEmptyWithNull = true)
        {
            // Throws KeyNotFoundException for an unknown or differently cased name, since the
            // dictionary uses the default ordinal comparer.
            return GetValue(row, PropertyGetDelegates[columnName], replaceStringEmptyWithNull);
        }

        public static IDictionary<string, object?> GetValues(TRow row, bool replaceStringEmptyWithNull = true)
        {
            var values = new Dictionary<string, object?>();

            foreach (KeyValuePair<string, Func<TRow, object?>> item in PropertyGetDelegates)
            {
                values.Add(item.Key, GetValue(row, item.Value, replaceStringEmptyWithNull));
            }

            return values;
        }

        public static void SetValue(TRow row, string columnName, object? value)
        {
            // Passing null for a non-nullable value-type property fails inside the compiled
            // conversion, not here.
            PropertySetDelegates[columnName].Invoke(row, value);
        }


        private static object? GetValue(TRow row, Func<TRow, object?> propertyGetDelegate, bool replaceStringEmptyWithNull)
        {
            var value = propertyGetDelegate.Invoke(row);
            // Equals(value, string.Empty) is true only for a string with no characters, so
            // whitespace such as " " is kept.
            if (replaceStringEmptyWithNull && Equals(value, string.Empty))
                value = null;

            return value;
        }

        private static bool ArrayEquals(Array? valueRow, Array? valueRowSnapshot)
        {
            if (valueRow != null && valueRowSnapshot != null)
                return SequenceEqual(valueRow, valueRowSnapshot);

            // With at least one null, the two are equal only when both are null.
            return Equals(valueRow, valueRowSnapshot);
        }

        /// <summary>
        /// Enumerates both arrays in storage order, so a 2x3 and a 3x2 array holding the same six
        /// elements in that order compare equal. A difference in element count is caught by the
        /// MoveNext checks.
        /// </summary>
        private static bool SequenceEqual(Array first, Array second)
        {
            var firstEnumerator = first.GetEnumerator();
            var secondEnumerator = second.GetEnumerator();
            while (firstEnumerator.MoveNext())
            {
                if (!secondEnumerator.MoveNext() || !Equals(firstEnumerator.Current, secondEnumerator.Current))
                    return false;
            }
            if (secondEnumerator.MoveNext())
                return false;

            return true;
        }

    }

}

/*
 * Resolves a PropertyInfo either from a lambda such as x => x.Name or from a property name on a
 * type. When no suitable public property is found, it throws instead of returning null.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PELNOVAN.Data.Dbo.Internal.Expressions
{
    public static class Helper
    {
        public static PropertyInfo? GetPropertyInfo<TSource, TProperty>(Expression<Func<TSource, TProperty>> property)
        {
            var sourceType = typeof(TSource);
            if (!(property.Body is MemberExpression body))
                throw new ArgumentException($"Expression \"{property}\" refers to a method, not a property.");

            if (!(body.Member is PropertyInfo propertyInfo))
                throw new ArgumentException($"Expression \"{property}\" refers to a field, not a property.");

            // Accepts the property when it was reflected from TSource itself or from a base class
            // of TSource. A lambda reaching into another type, like x => x.Other.Id, fails here.
            if (sourceType != propertyInfo.ReflectedType && !sourceType.IsSubclassOf(propertyInfo.ReflectedType))
                throw new ArgumentException(
                    $"Expression \"{property}\" refers to a property that is not from type {sourceType}.");

            return propertyInfo;
        }

        public static PropertyInfo GetPropertyInfo<T>(string name)
        {
            var propertyInfo = typeof(T).GetProperty(name);
            if (propertyInfo == null)
                throw new InvalidOperationException("Property \"" + name + "\" does not exist.");

            return propertyInfo;
        }
    }

}

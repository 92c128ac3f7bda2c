using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Gallenex.Mobile.Core.Extensions
{
    public static class ReflectionExtensions
    {
        /// <summary>The type's attribute of that kind (inherited ones included), or null.</summary>
        public static TAttribute GetAttribute<TAttribute>(this Type type) where TAttribute : Attribute =>
            type?.GetCustomAttribute<TAttribute>(true);

        /// <summary>The public instance properties carrying an attribute of that kind or of a kind derived from it.</summary>
        public static IEnumerable<PropertyInfo> GetProperties<TAttribute>(this Type type) where TAttribute : Attribute =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.IsDefined(typeof(TAttribute), true));
    }
}

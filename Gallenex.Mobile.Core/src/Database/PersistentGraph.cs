using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Gallenex.Mobile.Core.Model;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Core.Database
{
    /// <summary>Walks objects and the objects their relationship properties hold (ManyToOne, OneToMany).</summary>
    internal static class PersistentGraph
    {
        private static readonly Dictionary<Type, (PropertyInfo property, RelationshipAttribute attribute)[]> relationships =
            new Dictionary<Type, (PropertyInfo, RelationshipAttribute)[]>();

        /// <summary>The relationship properties of a type (TextBlob ones excluded).</summary>
        public static (PropertyInfo property, RelationshipAttribute attribute)[] Relationships(Type type)
        {
            lock (relationships)
            {
                if (!relationships.TryGetValue(type, out var list))
                    relationships[type] = list = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                        .Where(x => x.Item2 != null && !(x.Item2 is TextBlobAttribute) && x.p.CanRead && x.p.GetIndexParameters().Length == 0)
                        .ToArray();
                return list;
            }
        }

        /// <summary>
        /// The objects reachable from <paramref name="root"/> (itself, or its items when it is a list) through the
        /// relationships <paramref name="follow"/> accepts; each once.
        /// </summary>
        public static List<object> Walk(object root, Func<RelationshipAttribute, bool> follow = null)
        {
            var seen = new HashSet<object>(ReferenceComparer.Instance);
            var result = new List<object>();
            var pending = new Stack<object>();
            Push(pending, root);
            while (pending.Count > 0)
            {
                var node = pending.Pop();
                if (!seen.Add(node))
                    continue;
                result.Add(node);
                foreach (var (property, attribute) in Relationships(node.GetType()))
                    if (follow == null || follow(attribute))
                        Push(pending, property.GetValue(node));
            }
            return result;
        }

        /// <summary>Ends loading on every Persistent reachable from <paramref name="root"/>: Loading and IsChanged become false.</summary>
        public static void StopLoading(object root)
        {
            foreach (var node in Walk(root))
                (node as Persistent)?.StopLoading();
        }

        /// <summary>As <see cref="StopLoading(object)"/> for what <paramref name="item"/> holds, leaving the item's own flags as they were.</summary>
        public static void StopLoadingChildren(Persistent item)
        {
            var (loading, changed) = (item.Loading, item.IsChanged);
            StopLoading(item);
            item.Loading = loading;
            item.IsChanged = changed;
        }

        private static void Push(Stack<object> pending, object value)
        {
            if (value == null || value is string)
                return;
            if (value is IEnumerable items)
            {
                foreach (var item in items)
                    if (item != null)
                        pending.Push(item);
            }
            else
                pending.Push(value);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}

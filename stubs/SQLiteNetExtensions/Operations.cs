// Replacement for the relationship operations of SQLiteNetExtensions 2.x and SQLiteNetExtensions.Async 2.x
// (not served), on sqlite-net: reads ManyToOne / OneToMany / TextBlob properties of a row and writes a row with
// its children, recursively over the relationships marked CascadeRead / CascadeInsert, or with its ManyToOne
// foreign keys only (InsertOrReplaceWithReferencesOne, for the ReferencesOne attribute of the models).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static T FindWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
        {
            var element = conn.Find<T>(pk);
            if (element != null)
                conn.GetChildren(element, recursive);
            return element;
        }

        public static object FindWithChildren(this SQLiteConnection conn, object pk, Type type, bool recursive = false)
        {
            var element = conn.Find(pk, conn.GetMapping(type));
            if (element != null)
                conn.GetChildren(element, recursive);
            return element;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = conn.Table<T>();
            var elements = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var element in elements)
                conn.GetChildren(element, recursive);
            return elements;
        }

        public static void GetChildren<T>(this SQLiteConnection conn, T element, bool recursive = false)
        {
            GetChildren(conn, element, recursive, new Dictionary<string, object>());
        }

        static void GetChildren(SQLiteConnection conn, object element, bool recursive, Dictionary<string, object> loaded)
        {
            if (element == null)
                return;
            var key = Relationships.Key(conn, element);
            if (key != null)
                loaded[key] = element;
            foreach (var (property, attribute) in Relationships.Of(element.GetType()))
            {
                var cascade = recursive && attribute.IsCascadeRead;
                switch (attribute)
                {
                    case TextBlobAttribute blob:
                        var text = element.GetType().GetProperty(blob.TextProperty)?.GetValue(element) as string;
                        property.SetValue(element, text == null ? null : JsonConvert.DeserializeObject(text, property.PropertyType));
                        break;
                    case OneToManyAttribute _:
                        property.SetValue(element, ReadMany(conn, element, property, attribute, cascade, loaded));
                        break;
                    case ManyToOneAttribute _:
                        property.SetValue(element, ReadOne(conn, element, property, attribute, cascade, loaded));
                        break;
                }
            }
        }

        static object ReadOne(SQLiteConnection conn, object element, PropertyInfo property, RelationshipAttribute attribute,
            bool cascade, Dictionary<string, object> loaded)
        {
            var foreignKey = element.GetType().GetProperty(attribute.ForeignKey)?.GetValue(element);
            var type = property.PropertyType;
            if (foreignKey == null || type.IsAbstract)
                return null;
            var mapping = conn.GetMapping(type);
            if (loaded.TryGetValue(mapping.TableName + ":" + type.Name + ":" + foreignKey, out var known))
                return known;
            var target = conn.Find(foreignKey, mapping);
            if (target != null && cascade)
                GetChildren(conn, target, true, loaded);
            return target;
        }

        static object ReadMany(SQLiteConnection conn, object element, PropertyInfo property, RelationshipAttribute attribute,
            bool cascade, Dictionary<string, object> loaded)
        {
            var childType = Relationships.ItemType(property.PropertyType);
            var mapping = conn.GetMapping(childType);
            var inverse = mapping.FindColumnWithPropertyName(attribute.InverseForeignKey);
            var collection = (IList)Activator.CreateInstance(property.PropertyType.IsInterface
                ? typeof(List<>).MakeGenericType(childType) : property.PropertyType);
            var pk = conn.GetMapping(element.GetType()).PK.GetValue(element);
            if (pk == null || inverse == null)
                return collection;
            var inverseProperty = attribute.InverseProperty == null ? null : childType.GetProperty(attribute.InverseProperty);
            foreach (var child in conn.Query(mapping, $"select * from \"{mapping.TableName}\" where \"{inverse.Name}\" = ?", pk))
            {
                var key = Relationships.Key(conn, child);
                var item = key != null && loaded.TryGetValue(key, out var known) ? known : child;
                if (item == child && cascade)
                    GetChildren(conn, child, true, loaded);
                inverseProperty?.SetValue(item, element);
                collection.Add(item);
            }
            return collection;
        }
    }

    /// <summary>
    /// This stub offers no delete operations, so nothing here acts on CascadeDelete.
    /// SQLiteNetExtensions also has Delete and DeleteAll, which can delete related rows
    /// recursively.
    /// </summary>
    public static class WriteOperations
    {
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.RunInTransaction(() => Write(conn, element, recursive, new HashSet<object>(), true));
        }

        public static void InsertOrReplaceAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            var visited = new HashSet<object>();
            conn.RunInTransaction(() =>
            {
                foreach (var element in elements)
                    Write(conn, element, recursive, visited, true);
            });
        }

        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() => Write(conn, element, false, new HashSet<object>(), false));
        }

        /// <summary>Writes the row after refreshing its ManyToOne foreign keys (and TextBlobs); no related row is written.</summary>
        public static void InsertOrReplaceWithReferencesOne(this SQLiteConnection conn, object element)
        {
            RefreshForeignKeys(conn, element);
            conn.InsertOrReplace(element);
        }

        public static void InsertOrReplaceAllWithReferencesOne(this SQLiteConnection conn, IEnumerable elements)
        {
            conn.RunInTransaction(() =>
            {
                foreach (var element in elements)
                    if (element != null)
                        conn.InsertOrReplaceWithReferencesOne(element);
            });
        }

        static void Write(SQLiteConnection conn, object element, bool recursive, HashSet<object> visited, bool replace)
        {
            if (element == null || !visited.Add(element))
                return;
            RefreshForeignKeys(conn, element);
            if (replace)
                conn.InsertOrReplace(element);
            else
                conn.Update(element);
            if (recursive)
            {
                foreach (var (property, attribute) in Relationships.Of(element.GetType()))
                {
                    if (!attribute.IsCascadeInsert || attribute.ReadOnly || attribute is TextBlobAttribute)
                        continue;
                    var value = property.GetValue(element);
                    if (attribute is OneToManyAttribute && value is IEnumerable children)
                        foreach (var child in children)
                            Write(conn, child, true, visited, true);
                    else if (attribute is ManyToOneAttribute)
                        Write(conn, value, true, visited, true);
                }
            }
            UpdateInverseForeignKeys(conn, element);
        }

        /// <summary>Sets each ManyToOne foreign key from its target and serialises each TextBlob.</summary>
        static void RefreshForeignKeys(SQLiteConnection conn, object element)
        {
            var type = element.GetType();
            foreach (var (property, attribute) in Relationships.Of(type))
            {
                if (attribute is TextBlobAttribute blob)
                {
                    var value = property.GetValue(element);
                    type.GetProperty(blob.TextProperty)?.SetValue(element, value == null ? null : JsonConvert.SerializeObject(value));
                }
                else if (attribute is ManyToOneAttribute && !attribute.ReadOnly && attribute.ForeignKey != null)
                {
                    var target = property.GetValue(element);
                    var foreignKey = type.GetProperty(attribute.ForeignKey);
                    if (foreignKey == null || !foreignKey.CanWrite)
                        continue;
                    foreignKey.SetValue(element, target == null ? null : conn.GetMapping(target.GetType()).PK.GetValue(target));
                }
            }
        }

        /// <summary>Points the inverse foreign key of every OneToMany child at this element, and clears it on former children.</summary>
        static void UpdateInverseForeignKeys(SQLiteConnection conn, object element)
        {
            var pk = conn.GetMapping(element.GetType()).PK.GetValue(element);
            foreach (var (property, attribute) in Relationships.Of(element.GetType()))
            {
                if (!(attribute is OneToManyAttribute) || attribute.ReadOnly || !(property.GetValue(element) is IEnumerable children))
                    continue;
                var childType = Relationships.ItemType(property.PropertyType);
                var mapping = conn.GetMapping(childType);
                var inverse = mapping.FindColumnWithPropertyName(attribute.InverseForeignKey);
                if (inverse == null || pk == null)
                    continue;
                var keys = new List<object>();
                foreach (var child in children)
                {
                    inverse.SetValue(child, pk);
                    var key = mapping.PK.GetValue(child);
                    if (key != null)
                        keys.Add(key);
                }
                conn.Execute($"update \"{mapping.TableName}\" set \"{inverse.Name}\" = NULL where \"{inverse.Name}\" = ?", pk);
                for (var i = 0; i < keys.Count; i += 990)
                {
                    var chunk = keys.Skip(i).Take(990).ToList();
                    var marks = string.Join(",", chunk.Select(_ => "?"));
                    conn.Execute($"update \"{mapping.TableName}\" set \"{inverse.Name}\" = ? where \"{mapping.PK.Name}\" in ({marks})",
                        new[] { pk }.Concat(chunk).ToArray());
                }
            }
        }
    }

    static class Relationships
    {
        static readonly Dictionary<Type, List<(PropertyInfo, RelationshipAttribute)>> cache = new Dictionary<Type, List<(PropertyInfo, RelationshipAttribute)>>();

        public static List<(PropertyInfo, RelationshipAttribute)> Of(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var list))
                    cache[type] = list = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                        .Where(x => x.Item2 != null && x.p.CanWrite).ToList();
                return list;
            }
        }

        public static Type ItemType(Type collectionType) =>
            collectionType.IsArray ? collectionType.GetElementType() : collectionType.GetGenericArguments().Single();

        public static string Key(SQLiteConnection conn, object element)
        {
            var mapping = conn.GetMapping(element.GetType());
            var pk = mapping.PK?.GetValue(element);
            return pk == null ? null : mapping.TableName + ":" + element.GetType().Name + ":" + pk;
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    using SQLiteNetExtensions.Extensions;

    /// <summary>
    /// This stub wraps only GetAllWithChildren. SQLiteNetExtensions.Async also has async forms of
    /// the other read and write operations, such as GetChildrenAsync, FindWithChildrenAsync and
    /// InsertOrReplaceWithChildrenAsync.
    /// </summary>
    public static class ReadOperations
    {
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new() =>
            Locked(conn, c => c.GetAllWithChildren(filter, recursive));

        static Task<TResult> Locked<TResult>(SQLiteAsyncConnection conn, Func<SQLiteConnection, TResult> operation) =>
            Task.Run(() =>
            {
                var connection = conn.GetConnection();
                using (connection.Lock())
                    return operation(connection);
            });
    }
}

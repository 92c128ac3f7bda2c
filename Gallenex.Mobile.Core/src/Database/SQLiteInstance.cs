/*
 * Every public operation goes through Run, which takes the gate, opens the connection if needed,
 * makes the tables of the types it is given and only then runs sqlite-net or SQLiteNetExtensions
 * calls on the pool. PersistentGraph does two jobs here: its relationship lists let EnsureTable
 * follow a type to the types it holds, and its walks clear the Loading and IsChanged flags of
 * everything a read returns. A null id or a null item gives a finished task at once and never
 * touches the connection. InsertOrReplaceChanged walks the graph itself and writes only the
 * changed rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Database
{
    /// <summary>
    /// The app's database over sqlite-net and SQLiteNetExtensions: one connection, used by one operation at a time
    /// (on the thread pool), opened on first use. Tables are made for the provider's types, for the types those reach
    /// through their relationships, and for any other type when first used. DateTimes are stored as ticks and read
    /// back as UTC; objects read come back with Loading and IsChanged false.
    /// </summary>
    public class SQLiteInstance : ISQLiteInstance
    {
        public const string DatabaseFileName = "Gallenex.Mobile.db3";

        /// <summary>Age after which RemoveExpired deletes rows when the user settings give none.</summary>
        public static readonly TimeSpan DefaultExpiredDataInterval = TimeSpan.FromDays(30);

        /// <summary>
        /// Serialises all use of connection and tables. Open, EnsureTable and each operation run
        /// under it, so two operations never share the connection at once.
        /// </summary>
        private readonly object gate = new object();
        /// <summary>
        /// The types whose table was created on the current connection. Add returning false also
        /// ends the recursion through relationships that loop back, such as a parent and child that
        /// each refer to the other.
        /// </summary>
        private readonly HashSet<Type> tables = new HashSet<Type>();
        private ITableTypeProvider tableTypeProvider;
        /// <summary>
        /// Null until the first Open and again after CloseAsync.
        /// </summary>
        private SQLiteConnection connection;

        /// <param name="databasePath">The database file; by default <see cref="DatabaseFileName"/> in the app's data folder.</param>
        public SQLiteInstance(ITableTypeProvider tableTypeProvider, string databasePath = null)
        {
            this.tableTypeProvider = tableTypeProvider;
            DatabasePath = databasePath ?? Path.Combine(FileSystem.AppDataDirectory, DatabaseFileName);
        }

        public string DatabasePath { get; }

        #region Connection and schema

        /// <summary>
        /// Opens on the caller's thread, blocking while another operation holds the gate.
        /// </summary>
        public void CreateDatabaseConnection()
        {
            lock (gate)
                Open();
        }

        /// <summary>
        /// Only drops the connection; the next Run reopens it, because Open checks for null.
        /// </summary>
        public Task CloseAsync() => Task.Run(() =>
        {
            lock (gate)
            {
                connection?.Dispose();
                connection = null;
            }
        });

        public void UpdateTableTypeProvider(ITableTypeProvider tableTypeProvider)
        {
            lock (gate)
            {
                this.tableTypeProvider = tableTypeProvider;
                // While closed there is nothing to do: Open makes the provider's tables when the
                // connection is next needed.
                if (connection != null)
                    EnsureProviderTables();
            }
        }

        /// <summary>Opens the file unless open, and makes the provider's tables. Called under the gate.</summary>
        private void Open()
        {
            if (connection != null)
                return;
            connection = new UtcConnection(DatabasePath);
            // The set describes the connection that was just replaced, so it is emptied and every
            // table is made again on the new one.
            tables.Clear();
            EnsureProviderTables();
        }

        private void EnsureProviderTables()
        {
            foreach (var type in tableTypeProvider?.ModelTypes ?? Enumerable.Empty<Type>())
                EnsureTable(type);
        }

        /// <summary>Makes the table of <paramref name="type"/> and of the types its relationships hold. Called under the gate.</summary>
        private void EnsureTable(Type type)
        {
            // Skips null (ItemType gives null for a non-generic collection), value types, generic
            // types, string, and any type already made on this connection.
            if (type == null || !type.IsClass || type.IsGenericType || type == typeof(string) || !tables.Add(type))
                return;
            connection.CreateTable(type);
            foreach (var (property, attribute) in PersistentGraph.Relationships(type))
                EnsureTable(attribute is OneToManyAttribute ? ItemType(property.PropertyType) : property.PropertyType);
        }

        /// <summary>
        /// For example, Foo[] gives Foo, List&lt;Foo&gt; gives Foo, and a non-generic collection
        /// gives null.
        /// </summary>
        private static Type ItemType(Type collectionType) =>
            collectionType.IsArray ? collectionType.GetElementType() : collectionType.GetGenericArguments().FirstOrDefault();

        /// <summary>Runs <paramref name="operation"/> on the pool, alone on the open connection, once the tables of <paramref name="types"/> exist.</summary>
        private Task<T> Run<T>(Func<SQLiteConnection, T> operation, IEnumerable<Type> types) => Task.Run(() =>
        {
            // The lock stays held through the operation, so its reads and writes never interleave
            // with another call's.
            lock (gate)
            {
                // Opening first reopens after CloseAsync; the tables are made next so an operation
                // on a type never used before does not fail on a missing table.
                Open();
                foreach (var type in types)
                    EnsureTable(type);
                return operation(connection);
            }
        });

        /// <summary>
        /// The cast selects the IEnumerable overload above, so this call does not resolve back to
        /// itself.
        /// </summary>
        private Task<T> Run<T>(Func<SQLiteConnection, T> operation, params Type[] types) => Run(operation, (IEnumerable<Type>)types);

        /// <summary>
        /// Wraps the action in a function returning true, so reads and writes share one Run.
        /// </summary>
        private Task Run(Action<SQLiteConnection> operation, params Type[] types) => Run(c => { operation(c); return true; }, types);

        /// <summary>
        /// Works for a single object, a list (each item is walked) and null (nothing is walked).
        /// </summary>
        private static T Loaded<T>(T value)
        {
            PersistentGraph.StopLoading(value);
            return value;
        }

        /// <summary>
        /// A null sequence becomes an empty list, and null items are dropped: [a, null, b] gives
        /// [a, b]. The list is built on the caller's thread, so TypesOf and the operation see the
        /// same items.
        /// </summary>
        private static List<T> Present<T>(IEnumerable<T> items) => items?.Where(i => i != null).ToList() ?? new List<T>();

        /// <summary>
        /// Uses runtime types, so subclasses get their own tables; an empty list gives no types.
        /// </summary>
        private static Type[] TypesOf<T>(IEnumerable<T> items) => items.Select(i => i.GetType()).Distinct().ToArray();

        #endregion

        #region Raw SQL

        /// <summary>
        /// No types are passed, so the query sees only the provider's tables and those already
        /// made.
        /// </summary>
        public Task<T> ExecuteScalarAsync<T>(string query, params object[] args) => Run(c => c.ExecuteScalar<T>(query, args));

        public Task<IList<T>> QueryScalarsAsync<T>(string query, params object[] args) => Run(c => (IList<T>)c.QueryScalars<T>(query, args));

        #endregion

        #region Reads

        public Task<T> Find<T>(Guid? universalId) where T : Persistent, new() =>
            universalId == null ? Task.FromResult<T>(null) : Run(c => Loaded(c.Find<T>(universalId.Value)), typeof(T));

        public Task<Persistent> FindWithChildren(Guid universalId, Type type) =>
            Run(c => Loaded(c.FindWithChildren(universalId, type) as Persistent), type);

        /// <summary>
        /// Loaded walks each item of the list, and the objects its relationships hold.
        /// </summary>
        public Task<IList<T>> GetTable<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : new() =>
            Run(c => Loaded((IList<T>)c.GetAllWithChildren(predicate, recursive)), typeof(T));

        public Task<IList<T>> GetPersistentTable<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : Persistent, new() =>
            GetTable(predicate, recursive);

        public Task<T> GetFirstResult<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : new() =>
            Run(c =>
            {
                // sqlite-net turns the predicate into a SQL where clause; the first row is loaded
                // on its own, and its children only when one is found.
                var query = c.Table<T>();
                var item = (predicate == null ? query : query.Where(predicate)).FirstOrDefault();
                if (item != null)
                    c.GetChildren(item, recursive);
                return Loaded(item);
            }, typeof(T));

        public Task<T> GetPersistentFirstResult<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : Persistent, new() =>
            GetFirstResult(predicate, recursive);

        /// <summary>
        /// Unlike GetFirstResult, this reads recursively by default.
        /// </summary>
        public Task<T> GetResultWithChildren<T>(Guid? universalId, bool recursive = true) where T : Persistent, new() =>
            universalId == null ? Task.FromResult<T>(null) : Run(c => Loaded(c.FindWithChildren<T>(universalId.Value, recursive)), typeof(T));

        public Task GetChildren<T>(T item, bool recursive = false) where T : Persistent, new() =>
            item == null ? Task.CompletedTask : Run(c =>
            {
                c.GetChildren(item, recursive);
                // The item is the caller's own object, so only the objects just read into it lose
                // their flags; the item's own flags stay as they were.
                PersistentGraph.StopLoadingChildren(item);
            }, item.GetType());

        public Task GetEmptyIdValuesWithChildren<T>(T item, bool recursive = false) where T : Persistent, new() =>
            item == null ? Task.CompletedTask : Run(c =>
            {
                // A recursive fill follows only cascade-read relationships; otherwise only the
                // item itself is filled.
                var nodes = recursive ? PersistentGraph.Walk(item, a => a.IsCascadeRead) : new List<object> { item };
                // A node without an id has no stored row to read from.
                foreach (var node in nodes.OfType<Persistent>().Where(n => n.UniversalID != null))
                    FillEmptyRelationships(c, node, recursive);
                PersistentGraph.StopLoadingChildren(item);
            }, item.GetType());

        /// <summary>Sets the relationship properties of <paramref name="node"/> that are null or empty from its stored row's.</summary>
        private void FillEmptyRelationships(SQLiteConnection c, Persistent node, bool recursive)
        {
            // A null value or a collection with no items counts as empty; an enumerable that is
            // not an ICollection never counts as empty.
            bool IsEmpty(object value) => value == null || value is ICollection collection && collection.Count == 0;
            var empty = PersistentGraph.Relationships(node.GetType()).Where(r => r.property.CanWrite && IsEmpty(r.property.GetValue(node))).ToList();
            // Returning here avoids a database read when nothing needs filling.
            if (empty.Count == 0)
                return;
            // The node's runtime type may not be among the types Run made tables for.
            EnsureTable(node.GetType());
            // The stored copy is read separately, and only the empty properties are taken from it.
            // If node.Items is empty and the stored row has three items, node gets that list,
            // while a property the node already has set keeps its own value.
            var stored = c.FindWithChildren(node.UniversalID.Value, node.GetType(), recursive);
            if (stored == null)
                return;
            foreach (var (property, _) in empty)
            {
                var value = property.GetValue(stored);
                // Values that are empty in the stored row as well are not copied.
                if (!IsEmpty(value))
                    property.SetValue(node, value);
            }
        }

        #endregion

        #region Writes

        public Task<int> Insert(object item) => item == null ? Task.FromResult(0) : Run(c => c.Insert(item), item.GetType());

        public Task<int> InsertAll<T>(IEnumerable<T> items) where T : Persistent, new()
        {
            // Built before Run, so the table types come from the same items that are inserted.
            var list = Present(items);
            return Run(c => c.InsertAll(list), TypesOf(list));
        }

        public Task<int> InsertOrReplace<T>(T item) where T : Persistent, new() =>
            item == null ? Task.FromResult(0) : Run(c => c.InsertOrReplace(item), item.GetType());

        public Task InsertOrReplaceWithChildren(object item, bool recursive = true) =>
            item == null ? Task.CompletedTask : Run(c => c.InsertOrReplaceWithChildren(item, recursive), item.GetType());

        public Task InsertOrReplaceAllWithChildren<T>(IEnumerable<T> items, bool recursive = true) where T : Persistent
        {
            var list = Present(items);
            return Run(c => c.InsertOrReplaceAllWithChildren(list, recursive), TypesOf(list));
        }

        public Task InsertOrReplaceWithReferencesOne<T>(T item) where T : Persistent =>
            item == null ? Task.CompletedTask : Run(c => c.InsertOrReplaceWithReferencesOne(item), item.GetType());

        public Task InsertOrReplaceAllWithReferencesOne<T>(IEnumerable<T> items) where T : Persistent, new()
        {
            var list = Present(items);
            return Run(c => c.InsertOrReplaceAllWithReferencesOne(list), TypesOf(list));
        }

        /// <summary>
        /// Writes the objects with IsChanged true among the item and what it holds through relationships that cascade
        /// inserts, each with its foreign keys, then marks them unchanged. References (PersistentReference) are never
        /// written: they stand for a row by its id only.
        /// </summary>
        public Task InsertOrReplaceChanged<T>(T item) where T : Persistent, new() =>
            item == null ? Task.CompletedTask : Run(c =>
            {
                // Follows only relationships that cascade inserts and are not read-only, so only
                // what the parent owns for writing is considered.
                var graph = PersistentGraph.Walk(item, a => a.IsCascadeInsert && !a.ReadOnly);
                // Keys are linked before the changed set is taken, so the foreign keys set here
                // are part of what gets written.
                LinkChangedChildren(graph);
                var changed = graph.OfType<Persistent>().Where(p => p.IsChanged && !IsReference(p.GetType())).ToList();
                // Changed nodes may be of types other than the item's, and each needs its table
                // before the transaction starts.
                foreach (var type in TypesOf(changed))
                    EnsureTable(type);
                // One transaction: either every changed row is written or none is. The graph is
                // already expanded, so each node is written without recursion.
                c.RunInTransaction(() =>
                {
                    foreach (var node in changed)
                        c.InsertOrReplaceWithChildren(node, false);
                });
                // Runs only after the transaction returns; if it throws, the flags stay true and a
                // later call writes the rows again.
                changed.ForEach(p => p.IsChanged = false);
            }, item.GetType());

        /// <summary>Points the inverse foreign key of each changed child in a one-to-many list at its parent, so a child added to an unchanged parent stays linked.</summary>
        private static void LinkChangedChildren(IEnumerable<object> graph)
        {
            // A parent without an id has no key for its children to point at.
            foreach (var parent in graph.OfType<Persistent>().Where(p => p.UniversalID != null))
                foreach (var (property, attribute) in PersistentGraph.Relationships(parent.GetType()))
                {
                    // Only writable one-to-many lists with a named inverse key, whose value is a
                    // collection, can be linked.
                    if (!(attribute is OneToManyAttribute) || attribute.ReadOnly || attribute.InverseForeignKey == null
                        || !(property.GetValue(parent) is IEnumerable children))
                        continue;
                    foreach (var child in children.OfType<Persistent>().Where(ch => ch.IsChanged))
                    {
                        var foreignKey = child.GetType().GetProperty(attribute.InverseForeignKey);
                        // Set only when it differs: a child whose key is null under a parent with
                        // id G gets G, while a child already pointing at G is left alone.
                        if (foreignKey != null && foreignKey.CanWrite && !Equals(foreignKey.GetValue(child), parent.UniversalID))
                            foreignKey.SetValue(child, parent.UniversalID);
                    }
                }
        }

        private static bool IsReference(Type type)
        {
            // Walks the base classes, so any subclass of PersistentReference<> counts as a
            // reference.
            for (; type != null; type = type.BaseType)
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(PersistentReference<>))
                    return true;
            return false;
        }

        public Task<int> Update<T>(T item) where T : Persistent, new() =>
            item == null ? Task.FromResult(0) : Run(c => c.Update(item), item.GetType());

        public Task<int> UpdateAll<T>(IEnumerable<T> items) where T : Persistent, new()
        {
            var list = Present(items);
            return Run(c => c.UpdateAll(list), TypesOf(list));
        }

        public Task UpdateWithChildren<T>(T item) where T : Persistent, new() =>
            item == null ? Task.CompletedTask : Run(c => c.UpdateWithChildren(item), item.GetType());

        #endregion

        #region Deletes

        public Task<int> DeleteAll<T>() where T : new() => Run(c => c.DeleteAll<T>(), typeof(T));

        /// <summary>
        /// Deletes by primary key in T's table, using T's mapping.
        /// </summary>
        public Task<int> Remove<T>(Guid? universalId) where T : Persistent =>
            universalId == null ? Task.FromResult(0) : Run(c => c.Delete(universalId.Value, c.GetMapping(typeof(T))), typeof(T));

        public Task RemoveAll<T>(IEnumerable<T> items) where T : Persistent, new()
        {
            var list = Present(items);
            // Each item is deleted inside one transaction.
            return Run(c => c.RunInTransaction(() => list.ForEach(i => c.Delete(i))), TypesOf(list));
        }

        public Task RemoveExpired<T>() where T : Persistent, new() =>
            Run(c =>
            {
                // UserSettings is among Run's types, so its table exists even before any settings
                // are stored; no row gives TimeSpan.Zero.
                var interval = c.Table<UserSettings>().FirstOrDefault()?.ExpiredDataInterval ?? TimeSpan.Zero;
                // An interval of 7 days keeps the last 7 days of rows; zero or a negative interval
                // falls back to the 30-day default.
                var cutoff = DateTime.UtcNow - (interval > TimeSpan.Zero ? interval : DefaultExpiredDataInterval);
                var mapping = c.GetMapping(typeof(T));
                // The column name comes from the mapping, so a column renamed by an attribute is
                // still found.
                var column = mapping.FindColumnWithPropertyName(nameof(Persistent.LastDownloadedAt)).Name;
                // The cutoff is bound as a parameter and, like the column, stored as ticks, so the
                // comparison is numeric. Returns the number of rows deleted.
                return c.Execute($"delete from \"{mapping.TableName}\" where \"{column}\" < ?", cutoff);
            }, typeof(T), typeof(UserSettings));

        #endregion

        #region Connection reading DateTimes as UTC

        /// <summary>A connection whose commands give the DateTimes they read the kind UTC (they are stored as ticks, which keep no kind).</summary>
        private sealed class UtcConnection : SQLiteConnection
        {
            /// <summary>
            /// FullMutex serialises use of the connection inside SQLite too; the third argument
            /// makes DateTimes be stored as ticks.
            /// </summary>
            public UtcConnection(string path)
                : base(new SQLiteConnectionString(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true))
            {
            }

            protected override SQLiteCommand NewCommand() => new UtcCommand(this);
        }

        private sealed class UtcCommand : SQLiteCommand
        {
            private readonly SQLiteConnection connection;

            public UtcCommand(SQLiteConnection connection) : base(connection)
            {
                this.connection = connection;
            }

            /// <summary>
            /// sqlite-net calls this for each object a query builds, after its columns are filled.
            /// </summary>
            protected override void OnInstanceCreated(object obj)
            {
                foreach (var column in connection.GetMapping(obj.GetType()).Columns)
                {
                    // Skips columns that are not DateTime, null values, values already UTC, and
                    // zero ticks, which are left as they are.
                    if ((Nullable.GetUnderlyingType(column.ColumnType) ?? column.ColumnType) != typeof(DateTime)
                        || !(column.GetValue(obj) is DateTime value) || value.Kind == DateTimeKind.Utc || value.Ticks == 0)
                        continue;
                    // The models' setters ignore a value with the same ticks, so the column is set to another value first.
                    column.SetValue(obj, DateTime.MinValue);
                    // SpecifyKind keeps the ticks and changes only the kind.
                    column.SetValue(obj, DateTime.SpecifyKind(value, DateTimeKind.Utc));
                }
            }
        }

        #endregion
    }
}

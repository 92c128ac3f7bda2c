using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>
    /// The app's SQLite database: the tables of an <see cref="ITableTypeProvider"/>, read and written with their
    /// relationships (SQLiteNetExtensions semantics). Objects read come back with Loading and IsChanged false and
    /// DateTimes of kind UTC. Every member may be called in parallel.
    /// </summary>
    public interface ISQLiteInstance
    {
        #region Connection and schema

        /// <summary>(Re)opens the database file and creates the missing tables.</summary>
        void CreateDatabaseConnection();

        /// <summary>Closes the database file; the next call reopens it.</summary>
        Task CloseAsync();

        /// <summary>Replaces the table types and creates any missing table.</summary>
        void UpdateTableTypeProvider(ITableTypeProvider tableTypeProvider);

        #endregion

        #region Raw SQL

        Task<T> ExecuteScalarAsync<T>(string query, params object[] args);

        Task<IList<T>> QueryScalarsAsync<T>(string query, params object[] args);

        #endregion

        #region Reads

        /// <summary>The row with that UniversalID, without its relationships; null when the id is null or not found.</summary>
        Task<T> Find<T>(Guid? universalId) where T : Persistent, new();

        /// <summary>The row of a runtime type with all its relationships; null when not found.</summary>
        Task<Persistent> FindWithChildren(Guid universalId, Type type);

        /// <summary>Rows matching the predicate (all when null), with their relationships when recursive; never null.</summary>
        Task<IList<T>> GetTable<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : new();

        Task<IList<T>> GetPersistentTable<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : Persistent, new();

        /// <summary>The first row matching the predicate, or null.</summary>
        Task<T> GetFirstResult<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : new();

        Task<T> GetPersistentFirstResult<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : Persistent, new();

        /// <summary>The row with that UniversalID and all its relationships; null when the id is null or not found.</summary>
        Task<T> GetResultWithChildren<T>(Guid? universalId, bool recursive = true) where T : Persistent, new();

        /// <summary>Loads the relationship properties of <paramref name="item"/> in place.</summary>
        Task GetChildren<T>(T item, bool recursive = false) where T : Persistent, new();

        /// <summary>Loads the relationship properties of <paramref name="item"/> that are still empty, leaving those already set.</summary>
        Task GetEmptyIdValuesWithChildren<T>(T item, bool recursive = false) where T : Persistent, new();

        #endregion

        #region Writes

        /// <summary>Inserts one row into the table of the item's runtime type.</summary>
        Task<int> Insert(object item);

        Task<int> InsertAll<T>(IEnumerable<T> items) where T : Persistent, new();

        /// <summary>Writes one row, without its relationships.</summary>
        Task<int> InsertOrReplace<T>(T item) where T : Persistent, new();

        /// <summary>Writes the row and its children (those marked CascadeInsert, and theirs unless told not to).</summary>
        Task InsertOrReplaceWithChildren(object item, bool recursive = true);

        Task InsertOrReplaceAllWithChildren<T>(IEnumerable<T> items, bool recursive = true) where T : Persistent;

        /// <summary>Writes the row after refreshing its many-to-one foreign keys from the objects it references; children are not written.</summary>
        Task InsertOrReplaceWithReferencesOne<T>(T item) where T : Persistent;

        Task InsertOrReplaceAllWithReferencesOne<T>(IEnumerable<T> items) where T : Persistent, new();

        /// <summary>Writes the objects of the item's graph whose IsChanged is true, then marks them unchanged.</summary>
        Task InsertOrReplaceChanged<T>(T item) where T : Persistent, new();

        Task<int> Update<T>(T item) where T : Persistent, new();

        Task<int> UpdateAll<T>(IEnumerable<T> items) where T : Persistent, new();

        /// <summary>Updates the row and the foreign keys of its relationships.</summary>
        Task UpdateWithChildren<T>(T item) where T : Persistent, new();

        #endregion

        #region Deletes

        /// <summary>Empties the table of T.</summary>
        Task<int> DeleteAll<T>() where T : new();

        /// <summary>Deletes the row of T with that UniversalID; nothing happens when there is none.</summary>
        Task<int> Remove<T>(Guid? universalId) where T : Persistent;

        Task RemoveAll<T>(IEnumerable<T> items) where T : Persistent, new();

        /// <summary>
        /// Deletes the rows of T downloaded longer ago than the stored user settings' ExpiredDataInterval (30 days when
        /// unset). Rows never downloaded (LastDownloadedAt null) are kept.
        /// </summary>
        Task RemoveExpired<T>() where T : Persistent, new();

        #endregion
    }
}

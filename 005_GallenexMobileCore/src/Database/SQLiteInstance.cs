using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Core.Database
{
    public class SQLiteInstance : ISQLiteInstance
    {
        public SQLiteInstance(ITableTypeProvider tableTypeProvider, string databasePath = null)
        {
        }

        public void CreateDatabaseConnection() => throw new NotImplementedException();
        public Task CloseAsync() => throw new NotImplementedException();
        public void UpdateTableTypeProvider(ITableTypeProvider tableTypeProvider) => throw new NotImplementedException();
        public Task<T> ExecuteScalarAsync<T>(string query, params object[] args) => throw new NotImplementedException();
        public Task<IList<T>> QueryScalarsAsync<T>(string query, params object[] args) => throw new NotImplementedException();
        public Task<T> Find<T>(Guid? universalId) where T : Persistent, new() => throw new NotImplementedException();
        public Task<Persistent> FindWithChildren(Guid universalId, Type type) => throw new NotImplementedException();
        public Task<IList<T>> GetTable<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : new() => throw new NotImplementedException();
        public Task<IList<T>> GetPersistentTable<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : Persistent, new() => throw new NotImplementedException();
        public Task<T> GetFirstResult<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : new() => throw new NotImplementedException();
        public Task<T> GetPersistentFirstResult<T>(Expression<Func<T, bool>> predicate = null, bool recursive = false) where T : Persistent, new() => throw new NotImplementedException();
        public Task<T> GetResultWithChildren<T>(Guid? universalId, bool recursive = true) where T : Persistent, new() => throw new NotImplementedException();
        public Task GetChildren<T>(T item, bool recursive = false) where T : Persistent, new() => throw new NotImplementedException();
        public Task GetEmptyIdValuesWithChildren<T>(T item, bool recursive = false) where T : Persistent, new() => throw new NotImplementedException();
        public Task<int> Insert(object item) => throw new NotImplementedException();
        public Task<int> InsertAll<T>(IEnumerable<T> items) where T : Persistent, new() => throw new NotImplementedException();
        public Task<int> InsertOrReplace<T>(T item) where T : Persistent, new() => throw new NotImplementedException();
        public Task InsertOrReplaceWithChildren(object item, bool recursive = false) => throw new NotImplementedException();
        public Task InsertOrReplaceAllWithChildren<T>(IEnumerable<T> items, bool recursive = false) where T : Persistent => throw new NotImplementedException();
        public Task InsertOrReplaceWithReferencesOne<T>(T item) where T : Persistent => throw new NotImplementedException();
        public Task InsertOrReplaceAllWithReferencesOne<T>(IEnumerable<T> items) where T : Persistent, new() => throw new NotImplementedException();
        public Task InsertOrReplaceChanged<T>(T item) where T : Persistent, new() => throw new NotImplementedException();
        public Task<int> Update<T>(T item) where T : Persistent, new() => throw new NotImplementedException();
        public Task<int> UpdateAll<T>(IEnumerable<T> items) where T : Persistent, new() => throw new NotImplementedException();
        public Task UpdateWithChildren<T>(T item) where T : Persistent, new() => throw new NotImplementedException();
        public Task<int> DeleteAll<T>() where T : new() => throw new NotImplementedException();
        public Task<int> Remove<T>(Guid? universalId) where T : Persistent => throw new NotImplementedException();
        public Task RemoveAll<T>(IEnumerable<T> items) where T : Persistent, new() => throw new NotImplementedException();
        public Task RemoveExpired<T>() where T : Persistent, new() => throw new NotImplementedException();
    }
}

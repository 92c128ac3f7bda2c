using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>
    /// Base of the one-time move of the legacy Akavache cache into the database: where that cache lives, how its
    /// values and type names are read. The core kept nothing of its own there, so its part of the move is empty.
    /// </summary>
    public abstract class CoreCacheTransfer
    {
        protected CoreCacheTransfer(ISQLiteInstance sql, ISecure secureStorage, IServerFlags serverFlags, IEventTrace trace)
        {
            SQL = sql;
            SecureStorage = secureStorage;
            ServerFlags = serverFlags;
            Trace = trace;
        }

        protected ISQLiteInstance SQL { get; }

        protected ISecure SecureStorage { get; }

        protected IServerFlags ServerFlags { get; }

        protected IEventTrace Trace { get; }

        /// <summary>The legacy cache file (Akavache's local-machine cache, blobs.db in the app's cache folder).</summary>
        protected string AkavacheDatabase => Path.Combine(FileSystem.CacheDirectory, "blobs.db");

        /// <summary>The core's part of the move; it leaves the main connection closed.</summary>
        public virtual Task TransferCacheToDatabase() => Task.CompletedTask;

        /// <summary>
        /// A cached value as T. Akavache writes values as Json.NET BSON wrapped in <c>{"Value": …}</c>; plain JSON text, with
        /// or without the wrapper, is read as well. Null for an empty value.
        /// </summary>
        public T DeserializeObject<T>(byte[] value)
        {
            if (value == null || value.Length == 0)
                return default;
            var serializer = JsonSerializer.Create(RestProvider.ReadSettings);
            JToken token;
            try
            {
                using (var reader = new BsonReader(new MemoryStream(value)))
                    token = JToken.ReadFrom(reader);
            }
            catch (Exception)
            {
                // Not BSON: JSON text.
                token = JToken.Parse(Encoding.UTF8.GetString(value));
            }
            if (token is JObject wrapper && wrapper.Count == 1 && wrapper.TryGetValue("Value", out var wrapped))
                token = wrapped;
            return token.ToObject<T>(serializer);
        }

        /// <summary>The type a cache entry names (a full name, generic arguments possibly assembly-qualified), searched in the loaded assemblies.</summary>
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            Type Find(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
            return Type.GetType(typeName, null, (assembly, name, ignoreCase) => assembly?.GetType(name, false, ignoreCase) ?? Find(name), false);
        }
    }
}

using SQLite;

namespace Gallenex.Mobile.Core.Database
{
    /// <summary>A row of the legacy Akavache cache (its table CacheElement), read once to move the cache into the database.</summary>
    [Table("CacheElement")]
    public class CacheElement
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string TypeName { get; set; }

        /// <summary>The cached object, as Akavache serialised it (JSON.NET BSON, or JSON text).</summary>
        public byte[] Value { get; set; }
    }
}

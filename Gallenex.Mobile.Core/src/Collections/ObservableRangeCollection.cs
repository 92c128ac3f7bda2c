using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Gallenex.Mobile.Core.Collections
{
    /// <summary>
    /// An observable collection changed in ranges with one notification each (MvvmHelpers' collection, plus
    /// replace and merge).
    /// </summary>
    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>Replaces the contents with <paramref name="collection"/>, which may be this collection itself or built from it.</summary>
        public void ReplaceAll(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            ReplaceRange(collection.ToList());
        }

        /// <summary>
        /// Makes the contents equal to <paramref name="collection"/>, in its order, keeping the existing instances: an
        /// incoming item equal to an existing one is merged into it (<paramref name="merge"/>(incoming, existing) returns
        /// the item to keep), new items are added, items no longer present are removed.
        /// </summary>
        public void MergeAll(IEnumerable<T> collection, Func<T, T, T> merge)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            var existing = Items.ToList();
            var merged = collection.ToList().Select(source =>
            {
                var index = existing.FindIndex(target => Equals(target, source));
                if (index < 0)
                    return source;
                var target = existing[index];
                existing.RemoveAt(index);
                return merge(source, target);
            }).ToList();
            ReplaceRange(merged);
        }
    }
}

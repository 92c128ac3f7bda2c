/*
 * Holds expanded flags for measurement points keyed by integer ID, and JSON serialization writes
 * only the opted-in dictionary. The indexer is the read/write path, and it raises a notification
 * for each entry it sets.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using PropertyChanged;

namespace Gallenex.Mobile.Inspections.Layout
{
    [JsonObject(MemberSerialization.OptIn), AddINotifyPropertyChangedInterface]
    public sealed class MeasurementPointsLayout : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<int, bool> IsExpandedDictionary { get; } = new Dictionary<int, bool>();

        public bool this[int id]
        {
            // An ID that was never set reads as false (collapsed), and reading adds no entry.
            get => IsExpandedDictionary.TryGetValue(id, out var value) && value;
            set
            {
                IsExpandedDictionary[id] = value;
                // The "Item[id]" name lets bindings to this indexer entry refresh for that ID
                // alone.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs($"Item[{id}]"));
            }
        }
    }
}

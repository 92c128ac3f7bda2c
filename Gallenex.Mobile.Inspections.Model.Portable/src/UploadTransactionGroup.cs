/*
 * Adds checksheet, data collection set and usage time fields to the base upload group. They are
 * plain auto-properties, so setting them raises no change notification, and null values are
 * omitted from the JSON.
 */
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using Newtonsoft.Json;

namespace Gallenex.Mobile.Inspections.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class UploadTransactionGroup : UploadTransactionGroupBase
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonUploadProperty]
        public CheckSheetRef ForChecksheet { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonUploadProperty]
        public DataCollectionSetRef ForDataCollectionSet { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonUploadProperty]
        public double? UsageTimeInSeconds { get; set; }
    }
}

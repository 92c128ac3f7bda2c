/*
 * Holds one measurement point as a persistent, change-notifying entity with a description, name,
 * sequence, mandatory flag and a link to an indicator. Each setter compares the new value with the
 * stored one and returns early when they match, so no notification fires and IsChanged stays as it
 * was. Otherwise it stores the value, sets IsChanged (except for the IndicatorId key) and raises a
 * change notification. The indicator link is held twice: as the IndicatorId foreign key column,
 * and as the IndicatorRef navigation property that SQLiteNetExtensions resolves through that key.
 */
using System;
using System.ComponentModel;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    [Table(nameof(MeasurementPoint))]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class MeasurementPoint : Persistent
    {
        private Guid? indicatorId;

        [ForeignKey(typeof(Indicator)), EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public Guid? IndicatorId
        {
            get { return indicatorId; }
            // Unlike the other setters, this one leaves IsChanged alone, so assigning only the key
            // raises the notification without marking the entity as changed.
            set
            {
                if (Nullable.Equals(indicatorId, value))
                    return;

                indicatorId = value;

                RaisePropertyChanged();
            }
        }

        private IndicatorRef indicator;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), ReferencesOne(nameof(IndicatorId))]
        public IndicatorRef Indicator
        {
            get { return indicator; }
            set
            {
                // object.Equals is used, so whether two references count as equal depends on how
                // the reference type defines equality.
                if (Equals(indicator, value))
                    return;

                indicator = value;

                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private string description;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description
        {
            get { return description; }
            set
            {
                // Ordinal comparison is case-sensitive: changing "pump" to "Pump" counts as a
                // change, while null to null does not.
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;

                description = value;

                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private bool? mandatory;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Mandatory
        {
            get { return mandatory; }
            set
            {
                // Nullable.Equals treats two nulls as equal but null and false as different, so
                // setting an unset flag to false still counts as a change.
                if (Nullable.Equals(mandatory, value))
                    return;

                mandatory = value;

                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private int? sequence;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Sequence
        {
            get { return sequence; }
            set
            {
                if (Nullable.Equals(sequence, value))
                    return;

                sequence = value;

                IsChanged = true;

                RaisePropertyChanged();
            }
        }

        private string name;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MeasurementPointName
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;

                name = value;

                IsChanged = true;

                RaisePropertyChanged();
            }
        }
    }
}

/*
 * Models a standard task that owns a list of indicators to read, along with a title, a last
 * completion time and a minimum reading percentage. The owned list is a cascading one-to-many
 * relation matched on each child's ParentStandardTaskId. TaskIndicators exposes that list to
 * TaskBase callers as the base type without being stored. Setters skip equal values; otherwise
 * they set IsChanged and raise notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    [Table(nameof(StandardTask))]
    [DataContract(Namespace = ""), JsonObject(MemberSerialization.OptIn)]
    public sealed class StandardTask : TaskBase, INotifyPropertyChanged
    {
        private List<StandardTaskIndicatorToRead> standardTaskIndicators;
        private string title;
        private DateTime? lastDoneOn;
        private int? minimumPercentageOfReadings;

        /// <summary>
        /// Ignoring reference loops lets Json.NET skip the children's back reference to this task
        /// instead of failing on the cycle.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore),
         OneToMany(nameof(StandardTaskIndicatorToRead.ParentStandardTaskId), CascadeOperations = CascadeOperation.All)]
        public List<StandardTaskIndicatorToRead> StandardTaskIndicators
        {
            get { return standardTaskIndicators; }
            set
            {
                if (Equals(standardTaskIndicators, value))
                    return;
                standardTaskIndicators = value;
                IsChanged = true;
                // TaskIndicators is computed from this list, so its notification is raised too;
                // without it, bindings to the base view would not refresh.
                RaisePropertyChanged(nameof(TaskIndicators));
                RaisePropertyChanged();
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                IsChanged = true;
                RaisePropertyChanged();
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastDoneOn
        {
            get { return lastDoneOn; }
            set
            {
                if (Nullable.Equals(lastDoneOn, value))
                    return;

                lastDoneOn = value;
                IsChanged = true;
                RaisePropertyChanged();
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? MinimumPercentageOfReadings
        {
            get { return minimumPercentageOfReadings; }
            set
            {
                // No range is checked here; any int, including negatives or values above 100, is
                // stored.
                if (Nullable.Equals(minimumPercentageOfReadings, value))
                    return;

                minimumPercentageOfReadings = value;
                IsChanged = true;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A null list yields an empty sequence, and Cast cannot fail because every item derives
        /// from TaskIndicatorToRead. The property is not a column and, lacking JsonProperty, is not
        /// serialized.
        /// </summary>
        [Ignore]
        public override IEnumerable<TaskIndicatorToRead> TaskIndicators => StandardTaskIndicators?.Cast<TaskIndicatorToRead>() ?? Enumerable.Empty<TaskIndicatorToRead>();
    }
}

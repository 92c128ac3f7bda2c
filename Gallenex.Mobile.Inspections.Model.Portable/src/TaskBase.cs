/*
 * Defines an abstract persisted task that builds a new checksheet from its own indicators and
 * tracks edits to its fields. CreateChecksheet fills a CheckSheet from the given data collection
 * set and settings. It then asks each indicator, in Sequence order, to add a reading, and
 * CreateChecksheetAsync runs the same call on the thread pool. Most setters skip equal values, set
 * IsChanged and raise PropertyChanged through Persistent. TaskAssetId and EstimatedDurationBlob
 * back the asset reference and the duration in SQLite.
 */
namespace Gallenex.Mobile.Inspections.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    using Gallenex.Mobile.Core.Model;

    using JetBrains.Annotations;

    using Newtonsoft.Json;

    using SQLite;

    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// OptIn means Json.NET writes only members marked JsonProperty, so TaskAssetId and
    /// EstimatedDurationBlob stay out of JSON and exist for SQLite.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [DataContract(Namespace = "")]
    public abstract class TaskBase : Persistent, INotifyPropertyChanged
    {
        private Guid? taskAssetId;

        private Asset taskAsset;

        private string taskNumber;

        /// <summary>
        /// A new task reports this placeholder text until a description is assigned or loaded.
        /// </summary>
        private string taskDescriptionValue = "This Checksheet Has No Description";

        private Duration estimatedDuration;

        private string estimatedDurationBlob;

        /// <summary>
        /// Derived types supply the indicators; the SQLite Ignore attribute keeps the property out
        /// of the table. CreateChecksheet enumerates it directly, so it needs a value there.
        /// </summary>
        [Ignore]
        [CanBeNull]
        public abstract IEnumerable<TaskIndicatorToRead> TaskIndicators { get; }

        public virtual Task<CheckSheet> CreateChecksheetAsync(DataCollectionSet forDataCollectionSet, Settings currentSettings, bool barcodeScannedDefault, bool supportsMultipleMeasurementPoints, Func<int, string> createMeasurementPointNames)
        {
            // Task.Run moves the whole build to a thread-pool thread, so an ArgumentNullException
            // for a null set arrives through the returned task rather than being thrown by this
            // call.
            return Task.Run(() => this.CreateChecksheet(forDataCollectionSet, currentSettings, barcodeScannedDefault, supportsMultipleMeasurementPoints, createMeasurementPointNames));
        }

        /// <summary>
        /// currentSettings may be null, and then the sheet has no collecting employee.
        /// createMeasurementPointNames and the two flags are passed unchanged to each indicator's
        /// CreateReading.
        /// </summary>
        public virtual CheckSheet CreateChecksheet(DataCollectionSet forDataCollectionSet, Settings currentSettings, bool barcodeScannedDefault, bool supportsMultipleMeasurementPoints, Func<int, string> createMeasurementPointNames)
        {
            if (forDataCollectionSet == null)
            {
                throw new ArgumentNullException(nameof(forDataCollectionSet));
            }

            // CreatedFrom is Job when the set has an AssignedStandardJob and Task otherwise.
            // MinPercent stays null when the set has no AssignedStandardTask. Readings starts
            // empty so the loop below can add to it.
            var returnValue = new CheckSheet
                                                         {
                                                             UniversalID =
                                                                 Guid.NewGuid(),
                                                             CollectedForDataCollectionSet
                                                                 = forDataCollectionSet,
                                                             DateCreated =
                                                                 DateTime
                                                                 .UtcNow,
                                                             InputSource =
                                                                 CheckSheet
                                                                 .CreatedOnDevice
                                                                 .HandheldDatalogger,
                                                             CreatedFromStandardJob =
                                                                 forDataCollectionSet
                                                                 .AssignedStandardJob,
                                                             CreatedFrom =
                                                                 forDataCollectionSet
                                                                         .AssignedStandardJob
                                                                         != null
                                                                     ? CheckSheet
                                                                         .BasedOn
                                                                         .Job
                                                                     : CheckSheet
                                                                         .BasedOn
                                                                         .Task,
                                                             CollectedByEmployee
                                                                 =
                                                                 currentSettings
                                                                     ?.CurrentEmployee,
                                                             CreatedFromTask =
                                                                 this,
                                                             Readings =
                                                                 new
                                                                     List
                                                                     <IndicatorReading
                                                                     >(),
                                                             MinPercent =
                                                                 forDataCollectionSet
                                                                     .AssignedStandardTask
                                                                     ?.MinimumPercentageOfReadings,
                                                             CreatedLocally
                                                                 = true
                                                         };

            // i is the position of the next reading that is actually added, not the indicator's
            // position in the list.
            var i = 0;

            // Readings are created in ascending Sequence, whatever order TaskIndicators returns
            // them in.
            foreach (var taskIndicatorToRead in this.TaskIndicators.OrderBy(x => x.Sequence))
            {
                var taskReading = taskIndicatorToRead.CreateReading(
                    returnValue,
                    i,
                    barcodeScannedDefault,
                    supportsMultipleMeasurementPoints,
                    createMeasurementPointNames);

                // An indicator may decline to produce a reading. It is skipped without advancing
                // i, so indices stay contiguous: for sequences 1, 2, 3 where 2 returns null,
                // sequence 3 gets index 1.
                if (taskReading == null)
                {
                    continue;
                }

                returnValue.Readings.Add(taskReading);
                i++;
            }

            // Assigning the initializer values and adding readings may mark the sheet changed.
            // Clearing the flag last makes the newly built sheet start out unmodified.
            returnValue.IsChanged = false;

            return returnValue;
        }

        /// <summary>
        /// This foreign key is filled in by SQLiteNetExtensions for TaskAsset. Its setter raises
        /// PropertyChanged but, unlike the other setters here, does not set IsChanged.
        /// </summary>
        [ForeignKey(typeof(Asset))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? TaskAssetId
        {
            get
            {
                return this.taskAssetId;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so null to null is a no-op.
                if (Nullable.Equals(this.taskAssetId, value))
                {
                    return;
                }

                this.taskAssetId = value;
                this.RaisePropertyChanged(nameof(this.TaskAssetId));
            }
        }

        /// <summary>
        /// ReferencesOne with CascadeOperation.All lets SQLiteNetExtensions read, insert and delete
        /// the linked Asset through TaskAssetId together with this task.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne(nameof(TaskAssetId), CascadeOperations = CascadeOperation.All)]
        public Asset TaskAsset
        {
            get
            {
                return this.taskAsset;
            }

            set
            {
                // The static Equals handles nulls on either side and otherwise uses Asset's own
                // Equals.
                if (Equals(this.taskAsset, value))
                {
                    return;
                }

                this.taskAsset = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.TaskAsset));
            }
        }

        /// <summary>
        /// Null is left out of JSON output.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TaskNumber
        {
            get
            {
                return this.taskNumber;
            }

            set
            {
                // The ordinal comparison is case-sensitive, so changing only the letter case, such
                // as "a1" to "A1", counts as a change.
                if (StringComparer.Ordinal.Equals(this.taskNumber, value))
                {
                    return;
                }

                this.taskNumber = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.TaskNumber));
            }
        }

        /// <summary>
        /// The getter returns the placeholder text until a value is set. Setting null replaces it
        /// and is then omitted from JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TaskDescription
        {
            get
            {
                return this.taskDescriptionValue;
            }

            set
            {
                if (StringComparer.Ordinal.Equals(this.taskDescriptionValue, value))
                {
                    return;
                }

                this.taskDescriptionValue = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.TaskDescription));
            }
        }

        /// <summary>
        /// TextBlob makes SQLiteNetExtensions serialize the Duration into the EstimatedDurationBlob
        /// text column when writing and rebuild it from that column when reading. The two
        /// properties must stay paired.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [TextBlob(nameof(EstimatedDurationBlob))]
        public Duration EstimatedDuration
        {
            get
            {
                return this.estimatedDuration;
            }

            set
            {
                if (Equals(this.estimatedDuration, value))
                {
                    return;
                }

                this.estimatedDuration = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.EstimatedDuration));
            }
        }

        /// <summary>
        /// This holds the serialized text of EstimatedDuration for SQLite only. Setting it marks
        /// the task changed, like any other field.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string EstimatedDurationBlob
        {
            get
            {
                return this.estimatedDurationBlob;
            }

            set
            {
                if (StringComparer.Ordinal.Equals(this.estimatedDurationBlob, value))
                {
                    return;
                }

                this.estimatedDurationBlob = value;
                this.IsChanged = true;
                this.RaisePropertyChanged(nameof(this.EstimatedDurationBlob));
            }
        }
    }
}

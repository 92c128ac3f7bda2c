/*
 * Models a check sheet: a list of indicator readings collected for a data collection set, stored
 * in SQLite and serialized both to JSON and as a data contract. Most setters follow one pattern:
 * return early if the value is unchanged, store it, set IsChanged, then raise PropertyChanged. The
 * foreign-key Id setters and SelectedReading skip the IsChanged step. Completion is worked out
 * from Readings each time it is read, through three filtered sequences that
 * CalculatePercentComplete counts. The source of the sheet is held in three separate references
 * (standard job, standard task, work order task), which CreatedFromTask and SourceDocument
 * combine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using Gallenex.Mobile.Core.Model.Json;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    /// JSON goes through PersistentTypeConverter in opt-in mode, so only members marked
    /// JsonProperty are written. SQLite storage follows the Table, Ignore, ForeignKey and
    /// relationship attributes, and the data contract covers only DataMember members. A member can
    /// therefore take part in one, two or all three of these paths.
    /// </summary>
    [JsonConverter(typeof(PersistentTypeConverter<CheckSheet>))]
    [Table("CheckSheet")]
    [DataContract(Name = "DotNetChecksheet", Namespace = "")]
    [JsonObject(MemberSerialization.OptIn)]
    [CreatesUploadTransaction(ClassName = "Sample")]
    public sealed class CheckSheet : Persistent, IMobileActivity
    {
        /// <summary>
        /// A reading counts as complete only when ReadingEntered and ReasonForLowerReadingValid are
        /// both true, and it does not need a collector's note that is blank. A null CurrentState is
        /// treated as not needing a note. The sequence is lazy, so each enumeration reflects
        /// Readings as it is at that moment.
        /// </summary>
        [Ignore]
        public IEnumerable<IndicatorReading> CompletedReadings
        {
            get
            {
                return Readings.Where(reading => reading.ReadingEntered &&
                                                 reading.ReasonForLowerReadingValid &&
                                                 !(reading.CurrentState?.CollectorsNoteMandatory == true && string.IsNullOrWhiteSpace(reading.Notes)));
            }
        }

        [Ignore]
        public IEnumerable<IndicatorReading> IncompleteReadings
        {
            get
            {
                // This is the exact negation of the CompletedReadings test, except that
                // asset-unavailable readings are left out. An unavailable reading that also meets
                // the completion test appears in both CompletedReadings and
                // AssetUnavailableReadings, and is counted once in the percentage.
                return Readings.Where(reading => !(reading.AssetUnavailable == true) && (!reading.ReadingEntered || !reading.ReasonForLowerReadingValid || (reading.CurrentState?.CollectorsNoteMandatory == true && string.IsNullOrWhiteSpace(reading.Notes))));
            }
        }

        /// <summary>
        /// Only AssetUnavailable == true counts here; false and null are both left out.
        /// </summary>
        [Ignore]
        public IEnumerable<IndicatorReading> AssetUnavailableReadings
        {
            get { return Readings.Where(reading => reading.AssetUnavailable == true); }
        }

        private bool _createdLocally;

        /// <summary>
        /// It has no JsonProperty, so the opt-in JSON setting never writes it. It has no Ignore
        /// either, so it is still stored as a column in the SQLite table.
        /// </summary>
        public bool CreatedLocally
        {
            get
            {
                return _createdLocally;
            }
            set
            {
                if (_createdLocally == value)
                {
                    return;
                }

                _createdLocally = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(CreatedLocally));
            }
        }

        /// <summary>
        /// Returns a whole percentage of readings that are complete or asset-unavailable. An empty
        /// Readings list returns 0 before the division, which avoids dividing by zero. The two
        /// groups counted are disjoint and each is drawn from Readings, so their sum never exceeds
        /// the count and the result stays between 0 and 100.
        /// </summary>
        public int CalculatePercentComplete()
        {
            var readingsCount = Readings.Count;
            if (readingsCount == 0)
            {
                return 0;
            }

            var completed = CompletedReadings.Count();
            // Unavailable readings that already passed the completion test are subtracted so they
            // are not counted twice. Example: 2 unavailable readings, one of which is also
            // complete, gives 2 - 1 = 1.
            var assetUnavailable = AssetUnavailableReadings.Count() - CompletedReadings.Count(reading => reading.AssetUnavailable == true);
            // Integer division truncates, so asset-unavailable readings count as done alongside
            // completed ones, a reading that is both only once. Example: 3 completed and 1 unavailable of 7 readings gives (4 * 100)
            // / 7 = 57.
            var percentComplete = ((completed + assetUnavailable) * 100) / readingsCount;
            // Truncation can turn small progress into 0. Example: 1 completed reading out of 150
            // gives 100 / 150 = 0, which is reported as 1 so that any progress shows as nonzero.
            if (percentComplete == 0 && (completed > 0 || assetUnavailable > 0))
            {
                return 1;
            }
            return percentComplete;
        }

        private int? _minPercent;

        /// <summary>
        /// Lowest percentage of completed readings.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? MinPercent
        {
            get { return _minPercent; }
            set
            {
                if (_minPercent == value)
                {
                    return;
                }

                _minPercent = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MinPercent));
            }
        }

        /// <summary>
        /// Holds only this sheet's own change flag. The getter folds in the flags of the child
        /// readings.
        /// </summary>
        private bool _isChanged;

        /// <summary>
        /// Set to true if the object as a whole has changed, or if any of its children have changed.
        /// This value is not part of the database object.
        /// </summary>
        [Ignore]
        public override bool IsChanged
        {
            // Setting the property to false clears only this sheet's flag, so the getter still
            // returns true while any reading reports IsChanged.
            get { return _isChanged || Readings.Any(reading => reading.IsChanged); }
            set
            {
                _isChanged = value;
                RaisePropertyChanged(nameof(IsChanged));
            }
        }

        private Guid? _selectedReadingId;

        /// <summary>
        /// Column behind SelectedReading, hidden from editor completion. Changing it does not mark
        /// the sheet as changed.
        /// </summary>
        [ForeignKey(typeof(IndicatorReading)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? SelectedReadingId
        {
            get { return _selectedReadingId; }
            set
            {
                if (_selectedReadingId == value)
                {
                    return;
                }

                _selectedReadingId = value;

                RaisePropertyChanged(nameof(SelectedReadingId));
            }
        }

        private IndicatorReading _selectedReading;

        /// <summary>
        /// The current, selected IndicatorReading, if any.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne("SelectedReadingId")]
        public IndicatorReading SelectedReading
        {
            // Unlike most setters here, this one leaves IsChanged alone, so changing only the
            // selection does not make the sheet count as changed.
            get { return _selectedReading; }
            set
            {
                if (Equals(_selectedReading, value))
                {
                    return;
                }

                // The old reading's IsSelected is cleared before the new one is set. As long as
                // selection changes go through this setter, only the current reading holds the
                // flag.
                if (_selectedReading != null)
                {
                    _selectedReading.IsSelected = false;
                }

                if (value != null)
                {
                    value.IsSelected = true;
                }

                _selectedReading = value;
                RaisePropertyChanged(nameof(SelectedReading));
            }
        }

        /// <summary>
        /// Lets the caller set either CreatedFromWorkOrderTask or CreatedFromStandardTask. Will be null if neither is set.
        /// </summary>
        [Ignore]
        public TaskBase CreatedFromTask
        {
            // The work order task takes precedence: when both are set, the standard task is not
            // returned.
            get { return (CreatedFromWorkOrderTask != null ? (TaskBase)CreatedFromWorkOrderTask : CreatedFromStandardTask); }
            set
            {
                // try to avoid infinite loops...
                if (Equals(CreatedFromTask, value))
                {
                    return;
                }

                // A value that is null or of neither task type falls into the else branch and sets
                // CreatedFromStandardTask to null. That branch leaves CreatedFromWorkOrderTask as
                // it was.
                var wot = value as WorkOrderTask;
                if (wot != null)
                {
                    CreatedFromWorkOrderTask = wot;
                }
                else
                {
                    CreatedFromStandardTask = value as StandardTask;
                }

                // The specific setter has already marked the sheet and raised CreatedFromTask when
                // its value changed. These lines do the same for the combined property in every
                // case.
                IsChanged = true;
                RaisePropertyChanged(nameof(CreatedFromTask));
            }
        }

        /// <summary>
        /// Computed, not stored. Its change notifications come from the CreatedFromStandardJob and
        /// CreatedFromStandardTask setters.
        /// </summary>
        public DataCollectionSetBase.SourceDataCollectionDocument SourceDocument
        {
            get
            {
                // A standard job wins over a standard task, and with neither the source is a work
                // order task. CreatedFromWorkOrderTask plays no part.
                return CreatedFromStandardJob == null ? CreatedFromStandardTask == null ? DataCollectionSetBase.SourceDataCollectionDocument.WorkOrderTask : DataCollectionSetBase.SourceDataCollectionDocument.StandardTask : DataCollectionSetBase.SourceDataCollectionDocument.StandardJob;
            }
        }

        private DateTime? _lastBackgroundUpload;

        /// <summary>
        /// The last background upload of this check sheet.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastBackgroundUpload
        {
            set
            {
                if (_lastBackgroundUpload == value)
                {
                    return;
                }

                _lastBackgroundUpload = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(LastBackgroundUpload));
            }

            get { return _lastBackgroundUpload; }
        }

        /// <summary>
        /// Starts as an empty list. The completion sequences and CalculatePercentComplete enumerate
        /// it directly and expect it to be non-null.
        /// </summary>
        private List<IndicatorReading> _readings = new List<IndicatorReading>();

        /// <summary>
        /// Cascade All ties the readings' storage to the sheet's, linked through each reading's
        /// CollectedOnChecksheetId column.
        /// </summary>
        [JsonUploadProperty]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [OneToMany("CollectedOnChecksheetId", CascadeOperations = CascadeOperation.All)]
        public List<IndicatorReading> Readings
        {
            get
            {
                return _readings;
            }
            set
            {
                // Lists compare by reference here, so assigning the same list object again does
                // nothing. Adding or removing items in place raises none of these notifications.
                if (Equals(_readings, value))
                {
                    return;
                }

                _readings = value;
                IsChanged = true;
                // The three reading sequences are derived from Readings, so listeners bound to
                // them are told to re-read.
                RaisePropertyChanged(nameof(CompletedReadings));
                RaisePropertyChanged(nameof(IncompleteReadings));
                RaisePropertyChanged(nameof(AssetUnavailableReadings));
                RaisePropertyChanged(nameof(IsChanged));

                RaisePropertyChanged(nameof(Readings));
            }
        }

        private Guid? _employeeId;

        [ForeignKey(typeof(Employee)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? EmployeeId
        {
            get { return _employeeId; }
            set
            {
                if (_employeeId == value)
                {
                    return;
                }

                _employeeId = value;
                RaisePropertyChanged(nameof(EmployeeId));
            }
        }

        private Employee _collectedByEmployee;

        /// <summary>
        /// The name differs by format: JSON writes CollectedByEmployee, while the data contract
        /// writes CollectedBy.
        /// </summary>
        [JsonProperty("CollectedByEmployee", NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(Name = "CollectedBy", EmitDefaultValue = false)]
        [ReferencesOne("EmployeeId")]
        public Employee CollectedByEmployee
        {
            get { return _collectedByEmployee; }
            set
            {
                if (Equals(_collectedByEmployee, value))
                {
                    return;
                }

                _collectedByEmployee = value;
                IsChanged = true;
                // Raised under the explicit interface member's full name so that listeners bound
                // to IMobileActivity.CollectedBy also see the change.
                RaisePropertyChanged("Gallenex.Mobile.Core.Model.IMobileActivity.CollectedBy");
                RaisePropertyChanged(nameof(CollectedByEmployee));
            }
        }

        private Guid? _collectedForDataCollectionSetId;

        [ForeignKey(typeof(DataCollectionSet)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? CollectedForDataCollectionSetId
        {
            get { return _collectedForDataCollectionSetId; }
            set
            {
                if (_collectedForDataCollectionSetId == value)
                {
                    return;
                }

                _collectedForDataCollectionSetId = value;
                RaisePropertyChanged(nameof(CollectedForDataCollectionSetId));
            }
        }

        private DataCollectionSet _collectedForDataCollectionSet;

        /// <summary>
        /// ReferenceLoopHandling.Ignore skips back-references while writing JSON. On the SQLite
        /// side the link cascades only on read, so cascading writes of the sheet leave the set
        /// alone.
        /// </summary>
        [JsonProperty("CollectedForDataCollectionSet", NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
        [DataMember(Name = "MobileComputingActivity", EmitDefaultValue = false)]
        [ReferencesOne("CollectedForDataCollectionSetId", CascadeOperations = CascadeOperation.CascadeRead)]
        public DataCollectionSet CollectedForDataCollectionSet
        {
            get { return _collectedForDataCollectionSet; }
            set
            {
                if (Equals(_collectedForDataCollectionSet, value))
                {
                    return;
                }

                _collectedForDataCollectionSet = value;
                IsChanged = true;
                // Raised under the interface member's full name because
                // CollectedForDataCollectionSetBase returns this same object.
                RaisePropertyChanged("Gallenex.Mobile.Core.Model.IMobileActivity.CollectedForDataCollectionSetBase");
                RaisePropertyChanged(nameof(CollectedForDataCollectionSet));
            }
        }

        [JsonProperty("ChecksheetNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string ChecksheetNumber
        {
            set
            {
                // Ordinal comparison, so values that differ only by case still count as a change.
                if (string.Equals(_checksheetNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _checksheetNumber = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(ChecksheetNumber));
            }

            get { return _checksheetNumber; }
        }

        private string _checksheetNumber;

        /// <summary>
        /// EnumMember writes each value as its numeric string in the data contract.
        /// </summary>
        [DataContract(Namespace = "")]
        public enum BasedOn
        {
            [EnumMember(Value = "1")]
            Job = 1,

            [EnumMember(Value = "2")]
            Task = 2,
        }

        private BasedOn? _createdFrom;

        /// <summary>
        /// Stored on its own; nothing in this class keeps it in step with the CreatedFrom*
        /// references.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BasedOn? CreatedFrom
        {
            set
            {
                if (_createdFrom == value)
                {
                    return;
                }

                _createdFrom = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(CreatedFrom));
            }

            get { return _createdFrom; }
        }

        private StandardJob _createdFromStandardJob;

        /// <summary>
        /// Ignore keeps the job out of SQLite, and no key column links to it. It therefore lives
        /// only in memory, JSON and the data contract.
        /// </summary>
        [JsonProperty("CreatedFromStandardJob", NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
        [DataMember(Name = "StandardJob", EmitDefaultValue = false)]
        [Ignore]
        public StandardJob CreatedFromStandardJob
        {
            get { return _createdFromStandardJob; }
            set
            {
                if (Equals(_createdFromStandardJob, value))
                {
                    return;
                }

                _createdFromStandardJob = value;
                IsChanged = true;
                // SourceDocument depends on this job reference, so its listeners are told as well.
                RaisePropertyChanged(nameof(SourceDocument));
                RaisePropertyChanged(nameof(CreatedFromStandardJob));
            }
        }

        private Guid? _standardTaskId;
        [ForeignKey(typeof(StandardTask)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? StandardTaskId
        {
            get { return _standardTaskId; }
            set
            {
                if (_standardTaskId == value)
                {
                    return;
                }

                _standardTaskId = value;
                RaisePropertyChanged(nameof(StandardTaskId));
            }
        }

        private StandardTask _createdFromStandardTask;

        /// <summary>
        /// Cascade All extends cascading operations to the referenced task. The data collection
        /// set, by contrast, cascades only on read.
        /// </summary>
        [JsonProperty("CreatedFromStandardTask", NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
        [DataMember(Name = "StandardTask", EmitDefaultValue = false)]
        [ReferencesOne("StandardTaskId", CascadeOperations = CascadeOperation.All)]
        public StandardTask CreatedFromStandardTask
        {
            get { return _createdFromStandardTask; }
            set
            {
                if (Equals(_createdFromStandardTask, value))
                {
                    return;
                }

                _createdFromStandardTask = value;
                IsChanged = true;
                // Both CreatedFromTask and SourceDocument read this field, so both are
                // re-announced.
                RaisePropertyChanged(nameof(CreatedFromTask));
                RaisePropertyChanged(nameof(SourceDocument));
                RaisePropertyChanged(nameof(CreatedFromStandardTask));
            }
        }

        private Guid? _workOrderTaskId;

        [ForeignKey(typeof(WorkOrderTask)), EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? WorkOrderTaskId
        {
            get { return _workOrderTaskId; }
            set
            {
                if (_workOrderTaskId == value)
                {
                    return;
                }

                _workOrderTaskId = value;
                RaisePropertyChanged(nameof(WorkOrderTaskId));
            }
        }

        private WorkOrderTask _createdFromWorkOrderTask;

        [JsonProperty("CreatedFromWorkOrderTask", NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
        [DataMember(Name = "WorkOrderTask", EmitDefaultValue = false)]
        [ReferencesOne("WorkOrderTaskId", CascadeOperations = CascadeOperation.All)]
        public WorkOrderTask CreatedFromWorkOrderTask
        {
            get { return _createdFromWorkOrderTask; }
            set
            {
                if (Equals(_createdFromWorkOrderTask, value))
                {
                    return;
                }

                _createdFromWorkOrderTask = value;
                IsChanged = true;
                // Only CreatedFromTask reads this field; SourceDocument does not depend on it, so
                // it is not raised here.
                RaisePropertyChanged(nameof(CreatedFromTask));
                RaisePropertyChanged(nameof(CreatedFromWorkOrderTask));
            }
        }

        private DateTime? _dateCreated;

        [JsonUploadProperty]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set
            {
                if (_dateCreated == value)
                {
                    return;
                }

                _dateCreated = value;
                IsChanged = true;
                // DateCreatedUtc is computed from this value, so it is re-announced first.
                RaisePropertyChanged(nameof(DateCreatedUtc));
                RaisePropertyChanged(nameof(DateCreated));
            }
        }

        [DataMember(Name = "DateCreated", EmitDefaultValue = false)]
        [JsonIgnore]
        [Ignore]
        public UtcDateTime DateCreatedUtc
        {
            get
            {
                // Builds a new UtcDateTime from DateCreated on every read, or returns null when no
                // date is set. The data contract writes this form, while JSON writes DateCreated.
                return !DateCreated.HasValue ? null : new UtcDateTime(DateCreated.Value);
            }
            set
            {
                if (Equals(DateCreatedUtc, value))
                {
                    return;
                }

                IsChanged = true;
                RaisePropertyChanged(nameof(DateCreatedUtc));
            }
        }

        /// <summary>
        /// Each value is written as its numeric string in the data contract.
        /// </summary>
        [DataContract(Namespace = "")]
        public enum CreatedOnDevice
        {
            [EnumMember(Value = "1")]
            HandheldDatalogger = 1,
            [EnumMember(Value = "2")]
            PaperChecksheet = 2,
            [EnumMember(Value = "3")]
            RemoteComputer = 3,
        }

        private CreatedOnDevice? _inputSource;

        /// <summary>
        /// Written under the same name in both JSON and the data contract; null is omitted from
        /// both.
        /// </summary>
        [DataMember(Name = "InputSource", EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public CreatedOnDevice? InputSource
        {
            set
            {
                if (_inputSource == value)
                {
                    return;
                }

                _inputSource = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(InputSource));
            }
            get
            {
                return _inputSource;
            }
        }

        private string _notes;

        [DataMember(Name = "Notes", EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                // Ordinal comparison, so case-only edits still mark the sheet changed.
                if (string.Equals(_notes, value, StringComparison.Ordinal))
                {
                    return;
                }

                _notes = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Notes));
            }
        }

        private double? _usageTimeInSeconds;

        [JsonUploadProperty]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? UsageTimeInSeconds
        {
            get
            {
                return _usageTimeInSeconds;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the underlying
                // values.
                if (Nullable.Equals(_usageTimeInSeconds, value))
                {
                    return;
                }

                _usageTimeInSeconds = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(UsageTimeInSeconds));
            }
        }

        private bool? _processReadings;

        /// <summary>
        /// It has both JsonUploadProperty and JsonProperty, like Readings, DateCreated and
        /// UsageTimeInSeconds.
        /// </summary>
        [JsonUploadProperty]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? ProcessReadings
        {
            get
            {
                return _processReadings;
            }
            set
            {
                if (_processReadings == value)
                {
                    return;
                }

                _processReadings = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(ProcessReadings));
            }
        }

        /// <summary>
        /// Values are spaced by five, and each is written as its numeric string in the data
        /// contract.
        /// </summary>
        [DataContract(Namespace = "")]
        public enum ReadingsEntryStyle
        {
            [EnumMember(Value = "5")]
            ListOfReadingsOnly = 5,
            [EnumMember(Value = "10")]
            ReadingsWithInstructions = 10,
            [EnumMember(Value = "15")]
            ListOfReadingsWithEntryFormS = 15,
            [EnumMember(Value = "20")]
            LIstOfReadingsWithEntryForm = 20
        }

        private ReadingsEntryStyle? _checksheetReadingsEntryStyle;

        /// <summary>
        /// It has JsonProperty but no DataMember, so it goes to JSON and SQLite but not to the data
        /// contract.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ReadingsEntryStyle? ChecksheetReadingsEntryStyle
        {
            get
            {
                return _checksheetReadingsEntryStyle;
            }
            set
            {
                if (_checksheetReadingsEntryStyle == value)
                {
                    return;
                }

                _checksheetReadingsEntryStyle = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(ChecksheetReadingsEntryStyle));
            }
        }

        #region IMobileActivity Members

        /// <summary>
        /// Explicit implementations expose the typed properties through IMobileActivity. Ignore
        /// keeps these duplicate views out of the table.
        /// </summary>
        [Ignore]
        DataCollectionSetBase IMobileActivity.CollectedForDataCollectionSetBase
        {
            get { return CollectedForDataCollectionSet; }
        }

        [Ignore]
        Employee IMobileActivity.CollectedBy
        {
            get { return CollectedByEmployee; }
        }

        #endregion IMobileActivity Members
    }
}

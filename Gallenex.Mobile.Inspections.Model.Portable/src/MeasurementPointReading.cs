/*
 * Models one reading an inspector records at a measurement point. It holds a numeric value, a
 * chosen IndicatorState or both, along with notes, photos and links to a checksheet, a measurement
 * point and an indicator reading. The record is stored in SQLite with relationships resolved
 * through key properties, written to JSON through a converter and opt-in properties, and written
 * to a data contract where date and value go through wrapper properties. Setters skip unchanged
 * values, set IsChanged and raise notifications for the computed properties that read them.
 * Entering a value runs UpdateEntryInfo, which stamps the collection time and clears Fixed when
 * the state is not in alarm.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using Gallenex.Mobile.Core.Model.Json;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    /// <para>
    /// Represents a reading added by the inspector.
    /// Inherits from <see cref="Persistent" /> and added by the inspector via the application.
    /// </para>
    /// </summary>
    [JsonConverter(typeof(PersistentTypeConverter<MeasurementPointReading>))]
    [CreatesUploadTransaction(ClassName = "MeasurementPointReading")]
    [DataContract(Namespace = "", Name = "DotNetMeasurementPointReading")]
    [Table("MeasurementPointReading")]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class MeasurementPointReading : Persistent
    {
        #region SQLite Members

        /// <summary>
        /// Carries no DataMember, so under the data contract it is emitted only through
        /// ValueCollectedXml; JSON and upload use it directly.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ValueCollected")]
        [JsonUploadPropertyAttribute]
        public double? ValueCollected
        {
            get
            {
                return _valueCollected;
            }

            set
            {
                if (Equals(_valueCollected, value)) return;
                _valueCollected = value;
                IsChanged = true;
                // Notifies every computed property that reads ValueCollected before
                // UpdateEntryInfo runs, which may change DateCollected and Fixed and raise their
                // own notifications.
                RaisePropertyChanged("ReadingEntered");
                RaisePropertyChanged("CurrentStateNotInAlarm");
                RaisePropertyChanged("ValueCollectedXml");
                RaisePropertyChanged("ValueCollected");
                UpdateEntryInfo();
            }
        }
        /// <summary>
        /// Public so it can be run outside the ValueCollected setter; it does nothing while Loading
        /// is true, so values read from storage keep their stored date and Fixed flag.
        /// </summary>
        public void UpdateEntryInfo()
        {
            //No point doing anything if we're loading...
            if (!Loading)
            {
                // The date is cleared only when there is neither a state nor a value; any other
                // call restamps it with the current UTC time, so each edit of the value moves it
                // forward.
                DateCollected = (((State == null) && !ValueCollected.HasValue) ? null : (DateTime?)DateTime.UtcNow);
                // Example: with a state whose Alarm is true, Fixed is kept; with Alarm false or
                // null, or with no state, Fixed becomes null.
                if (!CurrentStateInAlarm)
                {
                    //Since you can see when we collected the data, we don't need
                    //to track fixed, except when recommendations turns this onto TRUE,
                    //then we require the fix for timeline purposes
                    Fixed = null;
                }
            }
        }

        /// <summary>
        /// A plain bool is never null, so NullValueHandling.Ignore has no effect and the flag is
        /// always written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool Generated
        {
            get
            {
                return _generated;
            }

            set
            {
                if (_generated == value) return;
                _generated = value;
                IsChanged = true;
                RaisePropertyChanged("Generated");
            }
        }

        [Ignore]
        public override bool IsChanged
        {
            get
            {
                // The reading counts as changed if its own flag is set or any photo reports a
                // change; a null Photos collection adds nothing.
                return base.IsChanged || ((Photos != null) && Photos.Any(photo=>photo.IsChanged));
            }

            set
            {
                // Only this object's flag is set, so assigning false still leaves the getter
                // returning true while any photo has IsChanged set.
                base.IsChanged = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? LimitExceeded
        {
            get
            {
                return _limitExceeded;
            }

            set
            {
                if (Equals(_limitExceeded, value)) return;
                _limitExceeded = value;
                IsChanged = true;
                RaisePropertyChanged("LimitExceeded");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Mandatory
        {
            get
            {
                return _mandatory;
            }

            set
            {
                if (Equals(_mandatory, value)) return;
                _mandatory = value;
                IsChanged = true;
                RaisePropertyChanged("Mandatory");
            }
        }

        /// <summary>
        /// Photos are linked back through Image.ForMeasurementPointReadingId, and
        /// CascadeOperation.All makes SQLite-Net Extensions carry inserts, reads and deletes
        /// through to them.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [OneToMany(nameof(Image.ForMeasurementPointReadingId), CascadeOperations = CascadeOperation.All)]
        public ObservableCollection<Image> Photos
        {
            get
            {
                return _photos;
            }

            set
            {
                if (Equals(_photos, value)) return;
                _photos = value;
                IsChanged = true;
                // IsChanged is notified as well, because its getter depends on the photos in this
                // collection.
                RaisePropertyChanged("IsChanged");
                RaisePropertyChanged("Photos");
            }
        }        

        // ReSharper disable InconsistentNaming
        // This is the value with "_" so ignore resharper
        private double? _valueCollected;

        /// <summary>
        /// Key for State; as with the other id properties in this class, its setter raises a
        /// notification but leaves IsChanged as it is.
        /// </summary>
        [ForeignKey(typeof(IndicatorState))]
        [EditorBrowsable(EditorBrowsableState.Never)] //"Browsable" is for XAML
        // reviewed, this can be null
        public Guid? StateId
        {
            get { return _stateId; }
            set
            {
                if (Equals(_stateId, value)) return;
                _stateId = value;
                RaisePropertyChanged("StateId");
            }
        }

        /// <summary>
        /// Cascades all operations to the referenced IndicatorState and is included in the upload.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(EmitDefaultValue = false)]
        [ReferencesOne(nameof(StateId), CascadeOperations = CascadeOperation.All)]
        [JsonUploadProperty]
        public IndicatorState State
        {
            get { return _state; }
            set
            {
                if (Equals(_state, value)) return;
                _state = value;
                IsChanged = true;
                // Notifies the computed properties that read State. Unlike ValueCollected, this
                // setter does not run UpdateEntryInfo, so DateCollected and Fixed are left as they
                // are when only the state changes.
                RaisePropertyChanged("CurrentStateInAlarm");
                RaisePropertyChanged("CurrentStateNotInAlarm");
                RaisePropertyChanged("ReadingEntered");
                RaisePropertyChanged("State");
            }
        }
        #endregion

        [ForeignKey(typeof(CheckSheet))]
        [EditorBrowsable(EditorBrowsableState.Never)] //"Browsable" is for XAML
        // reviewed, this can be null
        public Guid? CheckSheetId
        {
            get { return _checkSheetId; }
            set
            {
                if (Equals(_checkSheetId, value)) return;
                _checkSheetId = value;
                RaisePropertyChanged("CheckSheetId");
            }
        }

        /// <summary>
        /// Checksheets are Measurement Point Routes and Notification Checksheets Requests (typically.)
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(EmitDefaultValue = false)]
        [ReferencesOne(nameof(CheckSheetId))]
        public CheckSheetRef Checksheet
        {
            get { return _checkSheet; }

            set
            {
                if (Equals(_checkSheet, value)) return;
                _checkSheet = value;
                IsChanged = true;
                RaisePropertyChanged("Checksheet");
            }
        }

        /// <summary>
        /// This used to be called DateReadingTaken. It has been changed to conform with all the new
        /// apps (like Inspector), just so all the code are consistent.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [JsonUploadPropertyAttribute]
        public DateTime? DateCollected
        {
            // Normally set by UpdateEntryInfo; DateCollectedUtc is notified as well because it
            // wraps this value.
            get { return _dateCollected; }

            set
            {
                if (Equals(_dateCollected, value)) return;
                _dateCollected = value;
                IsChanged = true;
                RaisePropertyChanged("DateCollectedUtc");
                RaisePropertyChanged("DateCollected");
            }
        }

        /// <summary>
        /// Kept out of JSON and SQLite, and emitted to the data contract under the name
        /// "DateCollected"; it is null when no date is set, so EmitDefaultValue leaves it out.
        /// </summary>
        [JsonIgnore]
        [DataMember(Name = "DateCollected", EmitDefaultValue = false)]
        [Ignore]
        public UtcDateTime DateCollectedUtc
        {
            get { return DateCollected.HasValue ? new UtcDateTime(DateCollected.Value) : null; }
            set
            {
                // Stores nothing of its own, since the getter always rebuilds from DateCollected;
                // an assignment only sets IsChanged and raises the notification.
                if (Equals(DateCollectedUtc, value)) return;
                IsChanged = true;
                RaisePropertyChanged("DateCollectedUtc");
            }
        }


        /// <summary>
        /// Only true counts as fixed in CurrentStateNotInAlarm; null and false both leave an alarm
        /// reading unresolved.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(EmitDefaultValue = false)]
        public bool? Fixed
        {
            get { return _fixed; }

            set
            {
                if (Equals(_fixed, value)) return;
                _fixed = value;
                IsChanged = true;
                // CurrentStateNotInAlarm is notified because Fixed can turn an alarm reading into
                // one shown as not in alarm.
                RaisePropertyChanged("CurrentStateNotInAlarm");
                RaisePropertyChanged("Fixed");
            }
        }

        [ForeignKey(typeof(MeasurementPoint))]
        [EditorBrowsable(EditorBrowsableState.Never)] //"Browsable" is for XAML
        // reviewed, this can be null
        public Guid? MeasurementPointId
        {
            get { return _measurementPointId; }
            set
            {
                if (Equals(_measurementPointId, value)) return;
                _measurementPointId = value;
                RaisePropertyChanged("MeasurementPointId");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(EmitDefaultValue = false)]
        [ReferencesOne(nameof(MeasurementPointId))]
        public MeasurementPointRef MeasurementPoint
        {
            get { return _measurementPoint; }

            set
            {
                if (Equals(_measurementPoint, value)) return;
                _measurementPoint = value;
                IsChanged = true;
                RaisePropertyChanged("MeasurementPoint");
            }
        }

        [ForeignKey(typeof(IndicatorReading))]
        [EditorBrowsable(EditorBrowsableState.Never)] //"Browsable" is for XAML
        // reviewed, this can be null
        public Guid? IndicatorReadingId
        {
            get { return _indicatorReadingId; }
            set
            {
                if (Equals(_indicatorReadingId, value)) return;
                _indicatorReadingId = value;
                RaisePropertyChanged("IndicatorReadingId");
            }
        }

        /// <summary>
        /// This is the MP reading generated that references the ir.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(EmitDefaultValue = false)]
        [ReferencesOne(nameof(IndicatorReadingId))]
        public IndicatorReadingRef IndicatorReading
        {
            get { return _indicatorReading; }

            set
            {
                if (Equals(_indicatorReading, value)) return;
                _indicatorReading = value;
                IsChanged = true;
                RaisePropertyChanged("IndicatorReading");
            }
        }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MeasurementPointName
        {
            get { return _measurementPointName; }

            set
            {
                if (string.Equals(_measurementPointName, value, StringComparison.Ordinal)) return;
                _measurementPointName = value;
                IsChanged = true;
                RaisePropertyChanged("MeasurementPointName");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(EmitDefaultValue = false)]
        public string Notes
        {
            get { return _notes; }

            set
            {
                if (string.Equals(_notes, value, StringComparison.Ordinal)) return;
                _notes = value;
                IsChanged = true;
                RaisePropertyChanged("Notes");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(EmitDefaultValue = false)]
        public int? Sequence
        {
            get { return _sequence; }

            set
            {
                if (Equals(_sequence, value)) return;
                _sequence = value;
                IsChanged = true;
                RaisePropertyChanged("Sequence");
            }
        }

        /// <summary>
        /// Appears as "UOMIdentifier" in JSON and as "ValueCollectedUnit" in the data contract, and
        /// also supplies the Unit of ValueCollectedXml, which is why that property is notified
        /// here.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "UOMIdentifier")]
        [DataMember(Name = "ValueCollectedUnit", EmitDefaultValue = false)]
        public string UOMIdentifier
        {
            get { return _uOMIdentifier; }

            set
            {
                if (string.Equals(_uOMIdentifier, value, StringComparison.Ordinal)) return;
                _uOMIdentifier = value;
                IsChanged = true;
                RaisePropertyChanged("ValueCollectedXml");
                RaisePropertyChanged("UOMIdentifier");
            }
        }

        /// <summary>
        /// Intended for the web service only. Doesn't use "Quantity" correctly, but its what GALLENEX requested.
        /// </summary>
        /// <value>
        /// The value collected XML.
        /// </value>
        [JsonIgnore]
        [DataMember(Name = "ValueCollected", EmitDefaultValue = false)]
        [Ignore]
        public ValueCollectedQuantity ValueCollectedXml
        {
            get
            {
                // Example: ValueCollected 4.5 with UOMIdentifier "mm" gives Quantity 4.5 and Unit
                // "mm"; with no value the result is null and is omitted from the data contract.
                return !ValueCollected.HasValue ? null : new ValueCollectedQuantity{Quantity = ValueCollected, Unit = UOMIdentifier};
            }
            set
            {
                // As with DateCollectedUtc, the assigned value is not stored; the getter always
                // derives it from ValueCollected and UOMIdentifier.
                if (Equals(ValueCollectedXml, value)) return;
                IsChanged = true;
                RaisePropertyChanged("ValueCollectedXml");
            }
        }

        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Returns true if the user has entered a value, or if the reading was automatically calculated.
        /// This is used by the multiple picker.
        /// </summary>
        public bool ReadingEntered
        {
            // Example: a state chosen with no value still counts as entered, and a value of 0
            // counts as entered too, since only HasValue is checked.
            get { return ValueCollected.HasValue || (State != null); }
        }

        /// <summary>
        /// If State is null, this will return false, because the state doesn't exist, so it can't be in alarm.
        /// </summary>
        public bool CurrentStateInAlarm
        {
            // A state whose Alarm is null is treated as not in alarm.
            get { return (State == null) ? false : State.Alarm ?? false; }
        }

        /// <summary>
        /// Usually used with MultiplePicker<CollectedMeasurementPointReadingWrapper> to make
        /// sure that all the columns remain highlighted (like readings that are not in alarm.)
        ///
        /// NOTE: Readings that did not enter the alarm state will have false for state, because
        /// they cannot possibly be in alarm.
        /// </summary>
        public bool CurrentStateNotInAlarm
        {
            // Example: value entered, state in alarm and Fixed null gives false; setting Fixed to
            // true gives true; with nothing entered the result is always false.
            get { return ReadingEntered && (!CurrentStateInAlarm || (Fixed == true)); }
        }

        private bool _generated;
        private bool? _limitExceeded;
        private bool? _mandatory;
        /// <summary>
        /// Starts as an empty collection, so Photos and the IsChanged getter work before anything
        /// is assigned.
        /// </summary>
        private ObservableCollection<Image> _photos = new ObservableCollection<Image>();
        #region SQLite members
        private Guid? _stateId;
        private IndicatorState _state;
        #endregion

        #region XML members 
        private Guid? _checkSheetId;
        private CheckSheetRef _checkSheet;
        private DateTime? _dateCollected;
        private bool? _fixed;
        private Guid? _measurementPointId;
        private MeasurementPointRef _measurementPoint;
        private Guid? _indicatorReadingId;
        private IndicatorReadingRef _indicatorReading;
        private string _measurementPointName;
        private string _notes;
        private int? _sequence;
        private string _uOMIdentifier;
        #endregion
    }
}

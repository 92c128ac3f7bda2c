/*
 * Models one indicator reading taken during an inspection as a SQLite row, an opt-in JSON object
 * and a data-contract object at once, and keeps its computed display flags in step with its stored
 * values. Setting ValueCollected or CurrentState leads to UpdateEntryInfo, which stamps who
 * collected the reading and when. For multi-point indicators it also rolls the measurement point
 * readings up into this reading's own state or value. For accumulating indicators the value setter
 * checks the entry against the meter and the most recent reading, and flags a lower reading that
 * then needs a reason. Most setters skip unchanged values, set IsChanged and raise notifications
 * for the computed properties that read them, while the inherited Loading flag suppresses the
 * entry logic so stored data can be filled in without side effects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Attributes;
using Gallenex.Mobile.Core.Model.Json;
using FreshMvvm;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    /// The attributes tie the class to three formats: Newtonsoft opt-in JSON, which writes only
    /// members marked JsonProperty; the SQLite table IndicatorReading; and a data contract named
    /// DotNetIndicatorReading in the empty namespace. Several members carry different JSON and
    /// DataMember names, so a rename must keep both.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), JsonConverter(typeof(PersistentTypeConverter<IndicatorReading>)),
     Table("IndicatorReading"),
     DataContract(Name = "DotNetIndicatorReading", Namespace = ""),
     CreatesUploadTransaction(ClassName = "IndicatorReading")]
    public sealed class IndicatorReading : Persistent, INotifyPropertyChanged, IAllReadingTypes
    {
        /// <summary>
        /// Starts as an empty collection so bindings and the IsChanged check have a list to read
        /// before any photo is added. Replacing the collection goes through the Photos setter.
        /// </summary>
        private ObservableCollection<Image> photos = new ObservableCollection<Image>();
        private double? _valueCollected;
        private IndicatorState _currentState;
        private Guid? _currentStateId;
        /// <summary>
        /// New readings default to the mobile source. ReadingSource's DataMember does not set
        /// EmitDefaultValue to false, so this value is written even when it is unchanged.
        /// </summary>
        private ecReadingSource _readingSource = ecReadingSource.evGALLENEXMobile;

        /// <summary>
        /// The values are spaced apart rather than consecutive. AppliesTo stores and serializes
        /// these numbers, so existing members should keep their values.
        /// </summary>
        public enum UnavailableAppliesTo
        {
            ThisIndicatorOnly = 1,
            AllIndicatorsForThisAsset = 5,
            AllIndicatorsAssetAndBelow = 10,
            AllIndicatorsOnThisChecksheet = 20,
            AllSelectedAssets = 30
        }

        /// <summary>
        /// Each member's EnumMember value is the text of its number, so data-contract serialization
        /// writes "1", "2" or "3" rather than the member name.
        /// </summary>
        [DataContract(Namespace = "")]
        public enum LowerReadingReason
        {
            [EnumMember(Value = "1")] NotSpecified = 1,
            [EnumMember(Value = "2")] MeterRollOver = 2,
            [EnumMember(Value = "3")] PreviousReadingIncorrect = 3
        }

        /// <summary>
        /// The values are spaced by five. In this class only evGALLENEXMobile is assigned, as the
        /// field default.
        /// </summary>
        public enum ecReadingSource
        {
            evGALLENEXDesktop = 5,
            evGALLENEXMobile = 10,
            evGALLENEXRemote = 15,
            ev4DAnalytics = 20
        }

        /// <summary>
        /// Foreign-key column behind CurrentState. Like the other Id properties here, it raises a
        /// notification but does not set IsChanged, so changing only the key does not mark the
        /// reading as changed.
        /// </summary>
        [ForeignKey(typeof(IndicatorState))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? CurrentStateId
        {
            get { return _currentStateId; }
            set
            {
                if (Nullable.Equals(_currentStateId, value))
                    return;
                _currentStateId = value;
                RaisePropertyChanged("CurrentStateId");
            }
        }


        /// <summary>
        /// Selected State at reading on front
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), JsonUploadProperty, DataMember(EmitDefaultValue = false),
         ReferencesOne("CurrentStateId", CascadeOperations = CascadeOperation.All)]
        public IndicatorState CurrentState
        {
            get { return _currentState; }
            // A new state marks the reading changed and refreshes the alarm flags, the icon data
            // and ReadingEntered, all of which read CurrentState.
            set
            {
                if (Equals(_currentState, value))
                    return;

                _currentState = value;
                IsChanged = true;
                RaisePropertyChanged("CurrentStateInAlarm"); // Depends on CurrentState
                RaisePropertyChanged("CurrentStateNotInAlarm"); // Depends on CurrentState
                RaisePropertyChanged("IconConverterData"); // Depends on CurrentState
                RaisePropertyChanged("ReadingEntered");
                RaisePropertyChanged("CurrentState");

                // Only descriptive indicators restamp entry info here; for other types the state
                // is derived inside the ValueCollected setter, which calls UpdateEntryInfo itself.
                // UpdateEntryInfo can assign CurrentState again for multi-point descriptive
                // indicators. Because it computes the same state a second time, the Equals check
                // above ends the nested call.
                if (!Loading && IndicatorToRead?.TypeOfValueMeasured != null)
                {
                    switch (IndicatorToRead.TypeOfValueMeasured)
                    {
                        case Indicator.MeasurementValueType.Descriptive:
                            UpdateEntryInfo();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="IndicatorReading.CurrentState"/> can be set for descriptive indicators only.
        /// </summary>
        public bool CurrentStateEnabled => IndicatorToRead?.TypeOfValueMeasured == Indicator.MeasurementValueType.Descriptive;

        /// <summary>
        /// Alarm is a nullable bool, so only an explicit true counts as an alarm, and a null state
        /// is never in alarm.
        /// </summary>
        public bool CurrentStateInAlarm => CurrentState != null && CurrentState.Alarm == true;

        /// <summary>
        /// True once a reading exists and it is either not alarming or marked Fixed. For example,
        /// an alarming state with Fixed set to true still counts as not in alarm.
        /// </summary>
        public bool CurrentStateNotInAlarm => ReadingEntered && (!CurrentStateInAlarm || Fixed == true);

        /// <summary>
        /// Backs DataEntryAllowed, which together with AssetUnavailable decides
        /// IsEnterReadingEnabled.
        /// </summary>
        private bool _dataEntryAllowed;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool DataEntryAllowed
        {
            get { return _dataEntryAllowed; }
            set
            {
                if (_dataEntryAllowed == value)
                    return;
                _dataEntryAllowed = value;
                IsChanged = true;
                RaisePropertyChanged("IsEnterReadingEnabled");
                RaisePropertyChanged("DataEntryAllowed");
            }
        }

        public bool HasIndicatorStates
        {
            // False when there is no indicator, or when its state list is null or empty.
            get { return IndicatorToRead?.IndicatorStates != null && IndicatorToRead.IndicatorStates.Count > 0; }
        }

        public double? HighLimit
        {
            get
            {
                // A high limit exists only when the indicator opts in with CheckReadingHighLimit
                // set to true. A null or false flag gives no limit, even if ReadingHighLimit holds
                // a number.
                if (IndicatorToRead == null || IndicatorToRead.CheckReadingHighLimit != true)
                    return null;

                return IndicatorToRead.ReadingHighLimit;
            }
        }

        /// <summary>
        /// Bundles the three inputs the icon needs; the third is true only for an alarm that has
        /// not been marked Fixed. SQLite ignores it, and each read builds a new object.
        /// </summary>
        [Ignore]
        public IndicatorIconData IconConverterData =>
            new IndicatorIconData(AssetUnavailable, ReadingEntered, CurrentStateInAlarm && Fixed != true);

        [Ignore]
        public override bool IsChanged
        {
            get
            {
                // The reading counts as changed if its own flag is set or if any measurement point
                // reading, any photo or the fluid sample info reports a change; null collections
                // are skipped. The setter writes only the base flag, so setting false does not
                // clear the children, and the getter can still return true afterwards.
                if (!base.IsChanged)
                {
                    var readings = MeasurementPointReadings;
                    if (readings == null || !readings.Any(mpr => mpr.IsChanged))
                    {
                        var imageList = Photos;
                        if (imageList == null || !imageList.Any(photo => photo.IsChanged))
                            return FluidSampleInfo != null && FluidSampleInfo.IsChanged;
                    }
                }

                return true;
            }
            set { base.IsChanged = value; }
        }

        public bool IsCumulative
        {
            get
            {
                // Cumulative here means a cumulative indicator measured as an accumulation. Other
                // cumulative reading types are treated as not cumulative by the lower-reading
                // checks and by LowLimit's zero floor.
                return IndicatorToRead != null &&
                    IndicatorToRead.TypeOfValueMeasured == Indicator.MeasurementValueType.Cumulative &&
                    IndicatorToRead.CumulativeMeasuredAs == Indicator.ReadingType.Accumulation;
            }
        }

        /// <summary>
        /// An AssetUnavailable of null or false allows entry; only an explicit true blocks it.
        /// </summary>
        public bool IsEnterReadingEnabled => AssetUnavailable != true && DataEntryAllowed;

        private bool _isSelected;

        /// <summary>
        /// UI selection state only. SQLite does not store it, and it does not mark the reading
        /// changed.
        /// </summary>
        [Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool? _limitExceeded;

        /// <summary>
        /// Stored as given. Nothing in this class computes it from HighLimit or LowLimit.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? LimitExceeded
        {
            get { return _limitExceeded; }
            set
            {
                if (_limitExceeded == value)
                    return;
                _limitExceeded = value;
                IsChanged = true;
                RaisePropertyChanged("LimitExceeded");
            }
        }

        public double? LowLimit
        {
            get
            {
                // An explicit low limit wins. Otherwise an accumulating cumulative indicator gets
                // a floor of 0, and every other case, including no indicator, has no limit.
                // Example: CheckReadingLowLimit false on an accumulating meter gives 0.
                if (IndicatorToRead != null)
                {
                    if (IndicatorToRead.CheckReadingLowLimit == true)
                        return IndicatorToRead.ReadingLowLimit;

                    if (IndicatorToRead.TypeOfValueMeasured == Indicator.MeasurementValueType.Cumulative && IndicatorToRead.CumulativeMeasuredAs == Indicator.ReadingType.Accumulation)
                        return 0;
                }
                return null;
            }
        }

        /// <summary>
        /// Multi-point indicators defer to ReadingEnteredMMP. Single-point ones count as entered
        /// once either a value or a state is present. The choice reads the indicator's
        /// HasMultipleMeasurementPoints, not this reading's property of the same name.
        /// </summary>
        public bool ReadingEntered => IndicatorToRead?.HasMultipleMeasurementPoints == true ? ReadingEnteredMMP : ValueCollected != null || CurrentState != null;

        public bool ReadingEnteredMMP
        {
            get
            {
                // Requires at least one entered point, at least MeasurementPointsMinReadings
                // entered points, and every mandatory point entered. Example: five points with a
                // minimum of 3 and one mandatory point give true for three entries that include
                // the mandatory one, and false for three entries that do not.
                if (IndicatorToRead?.HasMultipleMeasurementPoints == true)
                {
                    if (MeasurementPointReadings == null || MeasurementPointReadings.Count == 0)
                        return false;
                    var readingsEntered = MeasurementPointReadings.Where(x => x.ReadingEntered).Count();
                    // A null minimum becomes 0, so one entered point is enough as long as all
                    // mandatory points are entered.
                    if (readingsEntered > 0)
                        if (readingsEntered >= IndicatorToRead.MeasurementPointsMinReadings.GetValueOrDefault())
                            return MeasurementPointReadings.Where(x => x.Mandatory == true).All(x => x.ReadingEntered);
                    return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// A reason counts only on an accumulating reading flagged lower, and only when it is
        /// something other than NotSpecified. The ValueCollected setter stores NotSpecified as a
        /// placeholder.
        /// </summary>
        private bool ReasonForLowerReadingSpecified
            =>
                IsCumulative
                && LowerCumulativeReading == true
                && ReasonForLowerReading != null
                && ReasonForLowerReading != LowerReadingReason.NotSpecified;

        /// <summary>
        /// Valid when the lower-reading rule does not apply (not cumulative, or not flagged lower)
        /// or when a real reason is given. Example: an accumulating reading flagged lower with
        /// reason NotSpecified stays invalid until MeterRollOver or PreviousReadingIncorrect is
        /// chosen.
        /// </summary>
        public bool ReasonForLowerReadingValid
            =>
                !IsCumulative
                || LowerCumulativeReading != true
                || ReasonForLowerReadingSpecified;

        /// <summary>
        /// One-to-many through Image.ForIndicatorReadingId with all cascades, so the extension's
        /// cascading calls on the reading also cover its photos.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore),
         OneToMany(nameof(Image.ForIndicatorReadingId), CascadeOperations = CascadeOperation.All)]
        public ObservableCollection<Image> Photos
        {
            get { return photos; }
            // The setter also raises IsChanged, because the IsChanged getter inspects the photos.
            set
            {
                if (Equals(photos, value))
                    return;
                photos = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(IsChanged));
                RaisePropertyChanged("Photos");
            }
        }

        /// <summary>
        /// Read-Only property used to indicate that the measured value may be edited
        /// It is Visible and NOT Read-Only when the value measured is NOT Descriptive
        /// Interface wording says "Value Measured"
        /// </summary>
        public bool ValueCollectedEnabled => ValueCollectedVisible;

        /// <summary>
        /// Read-Only property used to indicate that the measured value should be visible
        /// It is Visible when the value measured is NOT Descriptive
        /// Interface wording says "Numeric Value Measured"
        /// </summary>
        public bool ValueCollectedVisible
        {
            get
            {
                // With no indicator yet, the numeric field is shown; it is hidden only for
                // descriptive indicators, whose reading is a state. ValueCollectedEnabled returns
                // this same result.
                return IndicatorToRead == null || IndicatorToRead.TypeOfValueMeasured != Indicator.MeasurementValueType.Descriptive;
            }
        }

        [Ignore]
        public IEnumerable<LowerReadingReason> ValidReasonsForLowerReading
        {
            get
            {
                // Lazily yields the reasons offered for a lower reading. MeterRollOver appears
                // only when the indicator defines a rollover value. IndicatorToRead is read on
                // first enumeration, so it must be set before the list is enumerated.
                yield return LowerReadingReason.NotSpecified;

                if (IndicatorToRead.RollOverValue != null)
                    yield return LowerReadingReason.MeterRollOver;

                yield return LowerReadingReason.PreviousReadingIncorrect;
            }
        }

        /// <summary>
        /// JSON names this ValueCollected, while the data contract names it ValueCollectedQuantity.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ValueCollected"),
         DataMember(Name = "ValueCollectedQuantity", EmitDefaultValue = false), JsonUploadProperty]
        public double? ValueCollected
        {
            get { return _valueCollected; }
            set
            {
                if (Equals(_valueCollected, value))
                    return;

                // While Loading, values are taken as they are, with no lower-reading check and no
                // state derivation. The notifications and the UpdateEntryInfo call below still
                // run, and UpdateEntryInfo returns at once while Loading. Outside loading, this
                // block expects IndicatorToRead to be set.
                if (!Loading)
                {
                    if (IsCumulative)
                    {
                        // A new value is lower if it is below the indicator's MeterReading or
                        // below the most recent reading's value. Example: a meter reading of 1200
                        // and an entry of 1150 set LowerCumulativeReading, and so does an entry of
                        // 1250 against a most recent reading of 1300.
                        if (value != null
                            && (IndicatorToRead.MeterReading > value
                                || IndicatorToRead.MostRecentReading?.ValueCollected != null
                                    && IndicatorToRead.MostRecentReading.ValueCollected > value)
                            )
                        {
                            LowerCumulativeReading = true;
                            // Written to the field rather than the property, because the
                            // ReasonForLowerReading setter ignores NotSpecified while the current
                            // reason is null. Any earlier reason is replaced, so
                            // ReasonForLowerReadingValid reports false until a real reason is
                            // chosen again.
                            _reasonForLowerReading = LowerReadingReason.NotSpecified;
                        }
                        else
                        {
                            // A value at or above both references, or a cleared value, removes the
                            // flag and the reason. Setting null through the property works,
                            // because the setter's guard blocks only NotSpecified.
                            LowerCumulativeReading = false;
                            ReasonForLowerReading = null;
                        }
                    }

                    // For non-descriptive indicators the state follows the value: it is the first
                    // state, in list order, whose Matches accepts the value. It is null when the
                    // value is cleared, the indicator has no states, or no state matches.
                    // Descriptive indicators keep the state the user picked.
                    if (IndicatorToRead.TypeOfValueMeasured != Indicator.MeasurementValueType.Descriptive)
                        CurrentState = value == null || IndicatorToRead.IndicatorStates == null
                            ? null
                            : IndicatorToRead.IndicatorStates.FirstOrDefault(state => state.Matches((double)value));
                }

                // The field is stored only after the state is derived, so while the CurrentState
                // setter runs, ValueCollected still returns the previous value.
                _valueCollected = value;
                IsChanged = true;
                RaisePropertyChanged("ReadingEntered");
                RaisePropertyChanged("CurrentStateNotInAlarm");
                RaisePropertyChanged("IconConverterData");
                RaisePropertyChanged("ReasonForLowerReadingValid");
                RaisePropertyChanged("ValueCollected");
                // Runs on every change. For multi-point numeric indicators it can write
                // ValueCollected again with the aggregate. That nested call computes the same
                // figure, so the Equals check at the top ends it.
                UpdateEntryInfo();
            }
        }

        #region Methods

        /// <summary>
        /// Builds the child readings for a multi-point indicator. First it makes one per
        /// MeasurementPoint defined on the indicator, with that point's name and Mandatory flag.
        /// Then it adds MeasurementPointsExpected generated, optional points named by the callback.
        /// Sequence numbers run on across both groups: two defined points and three expected give
        /// sequences 1 to 5, with the callback asked for names 1, 2 and 3. MeasurementPointReadings
        /// must already be a list, because each child is added to it.
        /// </summary>
        public void CreateMeasurementPointReadings(CheckSheet checksheet, Func<int, string> createMeasurementPointName)
        {
            HasMultipleMeasurementPoints = true;
            var sequence = 1;

            // Defined points are optional; with none, only generated points are made.
            if (IndicatorToRead?.MeasurementPoints != null && IndicatorToRead.MeasurementPoints.Count > 0)
            {
                foreach (var mp in IndicatorToRead.MeasurementPoints)
                {
                    CreateMeasurementPointReading(
                        checksheet, sequence, mp.MeasurementPointName, mp.Mandatory, mp);
                    ++sequence;
                }
            }

            // A null indicator or a null MeasurementPointsExpected yields no generated points.
            // Each name is checked against the list as it grows, so names already used, including
            // ones created earlier in this call, are not reused.
            for (var i = 0;
                i < (IndicatorToRead?.MeasurementPointsExpected ?? 0);
                i++)
            {
                var measurementPointName = GenerateMeasurementPointName(
                    createMeasurementPointName, i, MeasurementPointReadings
                    );

                CreateMeasurementPointReading(checksheet, sequence, measurementPointName, false, null, true);
                ++sequence;
            }
        }

        /// <summary>
        /// Asks the callback for the name of point i+1. While any existing reading has that name,
        /// ignoring case, it appends a counter in parentheses. Example: the callback returns "Point
        /// 2" and "point 2" exists, so the result is "Point 2 (1)", or "Point 2 (2)" if that also
        /// exists. The callback is called once per name; only the suffix varies.
        /// </summary>
        public static string GenerateMeasurementPointName(
            Func<int, string> createMeasurementPointName, int i, List<MeasurementPointReading> measurementPointReadings)
        {
            // A null callback is rejected up front. A null reading list is not checked here; Any
            // throws ArgumentNullException for it.
            if (createMeasurementPointName == null)
                throw new ArgumentNullException("createMeasurementPointName");

            var prefix = createMeasurementPointName(i + 1);
            var finalName = prefix;
            var j = 0;
            while (measurementPointReadings.Any(reading =>
                string.Equals(finalName, reading.MeasurementPointName, StringComparison.InvariantCultureIgnoreCase)
                ))
            {
                ++j;
                finalName = String.Format("{0} ({1})", prefix, j);

                // Stops after short.MaxValue suffixes, so a list that already holds every
                // candidate name cannot keep the loop running.
                if (j == short.MaxValue)
                    throw new ArgumentOutOfRangeException("createMeasurementPointName",
                        "argument is generating non-unique names");
            }

            return finalName;
        }

        /// <summary>
        /// Creates one child with a fresh id, a back-reference to this reading, the checksheet, a
        /// UTC timestamp and this reading's current UOMIdentifier, then appends it to
        /// MeasurementPointReadings. IsNew is true only when no MeasurementPoint is passed, which
        /// is the case for the generated points. A later UOMIdentifier change is not copied into
        /// existing children.
        /// </summary>
        MeasurementPointReading CreateMeasurementPointReading(
            CheckSheet checksheet, int sequence, string measurementPointName, bool? mandatory,
            MeasurementPoint mp = null, bool generated = false
            )
        {
            var mpr =
                new MeasurementPointReading
                {
                    UniversalID = Guid.NewGuid(),
                    IndicatorReading = new IndicatorReadingRef(this),
                    Checksheet = checksheet,
                    MeasurementPoint = mp,
                    Sequence = sequence,
                    LastUpdatedOn = DateTime.UtcNow,
                    MeasurementPointName = measurementPointName,
                    UOMIdentifier = UOMIdentifier,
                    Mandatory = mandatory,
                    Generated = generated,
                    IsNew = (mp == null)
                };
            MeasurementPointReadings.Add(mpr);
            return mpr;
        }

        public void UpdateEntryInfo()
        {
            // Nothing is stamped or rolled up while Loading. Outside loading, any present value or
            // state restamps the current UTC time and the current employee, and clearing both
            // clears the time and the employee.
            if (Loading)
                return;

            if (CurrentState != null || ValueCollected != null)
            {
                DateAndTimeCollected = DateTime.UtcNow;
                // The employee comes from the Settings object resolved through FreshIOC; a null
                // result leaves CollectedBy null.
                CollectedBy = FreshIOC.Container.Resolve<Settings>()?.CurrentEmployee;
            }
            else
            {
                DateAndTimeCollected = null;
                CollectedBy = null;
            }

            // Measurement Points
            if ((IndicatorToRead != null && IndicatorToRead.HasMultipleMeasurementPoints == true) && IndicatorToRead.TypeOfValueMeasured == Indicator.MeasurementValueType.Descriptive)
            {
                // For multi-point descriptive indicators, the reading takes the state of the first
                // alarming point, else the first point's state, else null. Example: points A
                // (normal), B (alarm) and C (alarm) give B's state. MeasurementPointReadings must
                // be a list here. The assignment re-enters this method through the CurrentState
                // setter, which stops once the same state comes back.
                CurrentState = MeasurementPointReadings.FirstOrDefault(x => x.CurrentStateInAlarm)?.State ??
                MeasurementPointReadings.FirstOrDefault()?.State;
            }
            else if ((IndicatorToRead != null && IndicatorToRead.HasMultipleMeasurementPoints == true) && IndicatorToRead.TypeOfValueMeasured == Indicator.MeasurementValueType.Numeric)
            {
                // For multi-point numeric indicators, the values of entered points are rolled up
                // into ValueCollected, which is cleared when no point is entered. The query is
                // lazy, so each LINQ call in HandleAggregationMethod enumerates it again.
                var valuesCollected = MeasurementPointReadings.Where(x => x.ReadingEntered).Select(x => x.ValueCollected);
                if (valuesCollected == null || !valuesCollected.Any()) { ValueCollected = null; }
                else
                {
                    // Handle Aggregation Method
                    HandleAggregationMethod(valuesCollected);
                }
            }

            // Fixed has meaning only for an alarm, so it is cleared whenever the reading is not in
            // alarm, including right after the state was derived above.
            if (!CurrentStateInAlarm)
            {
                Fixed = null;
            }
        }

        private void HandleAggregationMethod(IEnumerable<double?> valuesCollected)
        {
            // Uses the indicator's AggregationMethod, not this reading's
            // MeasurementPointsAggregationMethod. The nullable Sum, Max, Min and Average overloads
            // skip null elements.
            switch (IndicatorToRead?.AggregationMethod)
            {
                case Indicator.MeasurementPointAggregationMethod.evSum:
                    ValueCollected = valuesCollected.Sum();
                    break;
                case Indicator.MeasurementPointAggregationMethod.evMaximum:
                    ValueCollected = valuesCollected.Max();
                    break;
                case Indicator.MeasurementPointAggregationMethod.evMedian:
                    // Sorts the values, then averages the two middle values for an even count or
                    // takes the middle value for an odd count. Example: 4, 1, 3, 2 sorts to 1, 2,
                    // 3, 4; the code skips one value and averages 2 and 3 to 2.5. For 3, 1, 2 it
                    // takes element 1 of 1, 2, 3, which is 2.
                    var n = valuesCollected.Count();
                    ValueCollected = n % 2 == 0
                        ? valuesCollected.OrderBy(x => x).Skip(n / 2 - 1).Take(2).Average()
                        : valuesCollected.OrderBy(x => x).ElementAt(n / 2);
                    break;
                case Indicator.MeasurementPointAggregationMethod.evAverage:
                    ValueCollected = valuesCollected.Average();
                    break;
                case Indicator.MeasurementPointAggregationMethod.evMinimum:
                    ValueCollected = valuesCollected.Min();
                    break;
                default:
                    // Any other method, including none, picks a state the same way as for
                    // descriptive multi-point indicators and leaves ValueCollected unchanged.
                    CurrentState = MeasurementPointReadings.FirstOrDefault(x => x.CurrentStateInAlarm)?.State ??
                MeasurementPointReadings.FirstOrDefault()?.State;
                    break;
            }
        }

        #endregion

        #region Fields

        private UnavailableAppliesTo? _appliesTo;

        /// <summary>
        /// Appliesto for AssetUnavailableForReading
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public UnavailableAppliesTo? AppliesTo
        {
            get { return _appliesTo; }
            // Holds the scope of an unavailability recorded in AssetUnavailable; this class only
            // stores it.
            set
            {
                if (_appliesTo == value)
                    return;
                _appliesTo = value;
                IsChanged = true;
                RaisePropertyChanged("AppliesTo");
            }
        }

        private bool? _assetUnavailable;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "AssetUnavailable"),
         DataMember(Name = "AssetUnavailableForReading", EmitDefaultValue = false)]
        public bool? AssetUnavailable
        {
            get { return _assetUnavailable; }
            // JSON names this AssetUnavailable and the data contract AssetUnavailableForReading. A
            // change refreshes the icon data and IsEnterReadingEnabled, because both read it.
            set
            {
                if (Equals(_assetUnavailable, value))
                    return;
                _assetUnavailable = value;
                IsChanged = true;
                RaisePropertyChanged("IconConverterData"); // Depends on AssetUnavailable
                RaisePropertyChanged("IsEnterReadingEnabled"); // Depends on AssetUnavailable
                RaisePropertyChanged("AssetUnavailable");
            }
        }

        private Guid? _collectedById;
        private Employee _employee;

        [ForeignKey(typeof(Employee))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? CollectedById
        {
            // Foreign-key column for CollectedBy; the CollectedBy setter does not update it.
            get { return _collectedById; }
            set
            {
                if (Nullable.Equals(_collectedById, value))
                    return;
                _collectedById = value;
                RaisePropertyChanged("CollectedById");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CollectedBy"),
         DataMember(Name = "CollectedByEmployee", EmitDefaultValue = false),
         ReferencesOne("CollectedById", CascadeOperations = CascadeOperation.All)]
        public Employee CollectedBy
        {
            get { return _employee; }
            // Written by UpdateEntryInfo with the current employee or null. The data contract
            // names it CollectedByEmployee, and it cascades all operations to the employee row.
            set
            {
                if (Equals(_employee, value))
                    return;
                _employee = value;
                IsChanged = true;
                RaisePropertyChanged("CollectedBy");
            }
        }

        private Guid? _collectedOnChecksheetId;
        private CheckSheetRef _checkSheet;

        [ForeignKey(typeof(CheckSheet))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? CollectedOnChecksheetId
        {
            get { return _collectedOnChecksheetId; }
            set
            {
                if (Nullable.Equals(_collectedOnChecksheetId, value))
                    return;
                _collectedOnChecksheetId = value;
                RaisePropertyChanged("CollectedOnChecksheetId");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore),
         ReferencesOne("CollectedOnChecksheetId", CascadeOperations = CascadeOperation.CascadeRead),
         DataMember(EmitDefaultValue = false)]
        public CheckSheetRef CollectedOnChecksheet
        {
            get { return _checkSheet; }
            // Uses CascadeRead only, so the checksheet is loaded with the reading but not written
            // or deleted through it, unlike the references here marked with all cascades.
            set
            {
                if (Equals(_checkSheet, value))
                    return;
                _checkSheet = value;
                IsChanged = true;
                RaisePropertyChanged("CollectedOnChecksheet");
            }
        }

        private Guid? _createdFromStandardTaskId;
        private StandardTask _standardTask;

        [ForeignKey(typeof(StandardTask))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? CreatedFromStandardTaskId
        {
            get { return _createdFromStandardTaskId; }
            set
            {
                if (Nullable.Equals(_createdFromStandardTaskId, value))
                    return;
                _createdFromStandardTaskId = value;
                RaisePropertyChanged("CreatedFromStandardTaskId");
            }
        }

        /// <summary>
        /// No cascade is set, so the task is handled only by explicit calls.
        /// ReferenceLoopHandling.Ignore stops Newtonsoft from writing a reference cycle through
        /// this property.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore),
        ReferencesOne("CreatedFromStandardTaskId"),
        DataMember(EmitDefaultValue = false)]
        public StandardTask CreatedFromStandardTask
        {
            get { return _standardTask; }
            set
            {
                if (Equals(_standardTask, value))
                    return;
                _standardTask = value;
                IsChanged = true;
                RaisePropertyChanged("CreatedFromStandardTask");
            }
        }

        private Guid? _createdFromWorkOrderTaskId;
        private WorkOrderTask _workOrderTask;

        [ForeignKey(typeof(WorkOrderTask))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? CreatedFromWorkOrderTaskId
        {
            get { return _createdFromWorkOrderTaskId; }
            set
            {
                if (Nullable.Equals(_createdFromWorkOrderTaskId, value))
                    return;
                _createdFromWorkOrderTaskId = value;
                RaisePropertyChanged("CreatedFromWorkOrderTaskId");
            }
        }

        /// <summary>
        /// Same handling as CreatedFromStandardTask: no cascade, and reference loops are skipped in
        /// JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore),
        ReferencesOne("CreatedFromWorkOrderTaskId"),
        DataMember(EmitDefaultValue = false)]
        public WorkOrderTask CreatedFromWorkOrderTask
        {
            get { return _workOrderTask; }
            set
            {
                if (Equals(_workOrderTask, value))
                    return;
                _workOrderTask = value;
                IsChanged = true;
                RaisePropertyChanged("CreatedFromWorkOrderTask");
            }
        }

        private Guid? _currentAssetOperatingConditionId;
        private AssetOperatingCondition _assetOperatingCondition;

        [ForeignKey(typeof(AssetOperatingCondition))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? CurrentAssetOperatingConditionId
        {
            get { return _currentAssetOperatingConditionId; }
            set
            {
                if (Nullable.Equals(_currentAssetOperatingConditionId, value))
                    return;
                _currentAssetOperatingConditionId = value;
                RaisePropertyChanged("CurrentAssetOperatingConditionId");
            }
        }

        /// <summary>
        /// JSON uses CurrentAssetOperatingCondition and the data contract AssetOperatingCondition,
        /// with no cascade.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CurrentAssetOperatingCondition"),
         DataMember(Name = "AssetOperatingCondition", EmitDefaultValue = false),
         ReferencesOne("CurrentAssetOperatingConditionId")]
        public AssetOperatingCondition CurrentAssetOperatingCondition
        {
            get { return _assetOperatingCondition; }
            set
            {
                if (Equals(_assetOperatingCondition, value))
                    return;
                _assetOperatingCondition = value;
                IsChanged = true;
                RaisePropertyChanged("CurrentAssetOperatingCondition");
            }
        }

        private DateTime? _dateAndTimeCollected;

        /// <summary>
        /// Time when indicator reading was collected
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore),
         JsonUploadProperty]
        public DateTime? DateAndTimeCollected
        {
            get { return _dateAndTimeCollected; }
            // Set by UpdateEntryInfo to DateTime.UtcNow or null. It also raises
            // DateAndTimeCollectedUtc, because that wrapper is computed from this value.
            set
            {
                if (_dateAndTimeCollected == value)
                    return;
                _dateAndTimeCollected = value;
                IsChanged = true;
                RaisePropertyChanged("DateAndTimeCollectedUtc");
                RaisePropertyChanged("DateAndTimeCollected");
            }
        }

        [Ignore]
        [JsonIgnore, DataMember(Name = "DateAndTimeCollected", EmitDefaultValue = false)]
        public UtcDateTime DateAndTimeCollectedUtc
        {
            // JSON and SQLite skip this wrapper, while the data contract writes it under the name
            // DateAndTimeCollected. It returns null when no time is stored.
            get
            {
                return !DateAndTimeCollected.HasValue ? null : new UtcDateTime(DateAndTimeCollected.Value);
            }
            set
            {
                if (Equals(DateAndTimeCollectedUtc, value))
                    return;
                IsChanged = true;
                RaisePropertyChanged("DateAndTimeCollectedUtc");
            }
        }

        private bool? _fixed;

        [DataMember(EmitDefaultValue = false), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Fixed
        {
            get { return _fixed; }
            // Marks an alarm as dealt with. UpdateEntryInfo resets it to null whenever the reading
            // is not in alarm, so it lasts through an edit only while the reading stays in alarm.
            set
            {
                if (_fixed == value)
                    return;

                _fixed = value;
                IsChanged = true;
                RaisePropertyChanged("CurrentStateNotInAlarm"); // Depends on Fixed property
                RaisePropertyChanged("IconConverterData"); // Depends on Fixed property
                RaisePropertyChanged("Fixed");
            }
        }

        private Guid? _fluidSampleInfoId;

        [ForeignKey(typeof(FluidSampleInfo))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? FluidSampleInfoId
        {
            // Foreign-key column for FluidSampleInfo.
            get { return _fluidSampleInfoId; }
            set
            {
                if (Nullable.Equals(_fluidSampleInfoId, value))
                    return;
                _fluidSampleInfoId = value;
                RaisePropertyChanged("FluidSampleInfoId");
            }
        }

        private FluidSampleInfo _fluidSampleInfo;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore),
         ReferencesOne("FluidSampleInfoId", CascadeOperations = CascadeOperation.All), DataMember(Name = "FluidSampleInfo", EmitDefaultValue = false)]
        public FluidSampleInfo FluidSampleInfo
        {
            get { return _fluidSampleInfo; }
            // The setter also raises IsChanged, because the IsChanged getter includes the fluid
            // sample's own change flag.
            set
            {
                if (Equals(_fluidSampleInfo, value))
                    return;
                _fluidSampleInfo = value;
                IsChanged = true;
                RaisePropertyChanged("IsChanged"); // Depends on FluidSampleInfo
                RaisePropertyChanged("FluidSampleInfo");
            }
        }

        private bool? _hasMultipleMeasurementPoints;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasMultipleMeasurementPoints
        {
            get { return _hasMultipleMeasurementPoints; }
            // Set to true by CreateMeasurementPointReadings. ReadingEntered and UpdateEntryInfo
            // read the indicator's flag of the same name rather than this one, yet this setter
            // still refreshes the properties listed below.
            set
            {
                if (_hasMultipleMeasurementPoints == value)
                    return;
                _hasMultipleMeasurementPoints = value;
                IsChanged = true;
                RaisePropertyChanged("ReadingEntered"); // Depends on HasMultipleMeasurementPoints
                RaisePropertyChanged("CurrentStateNotInAlarm"); // Depends on HasMultipleMeasurementPoints
                RaisePropertyChanged("IconConverterData"); // Depends on HasMultipleMeasurementPoints
                RaisePropertyChanged("HasMultipleMeasurementPoints");
            }
        }

        private string _htmlInstructions;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HtmlInstructions
        {
            get { return _htmlInstructions; }
            set
            {
                // The ordinal comparison makes any difference, including letter case, count as a
                // change.
                if (string.Equals(_htmlInstructions, value, StringComparison.Ordinal))
                    return;
                _htmlInstructions = value;
                IsChanged = true;
                RaisePropertyChanged("HtmlInstructions");
            }
        }

        private bool? _incorrectReading;

        [DataMember(EmitDefaultValue = false), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IncorrectReading
        {
            get { return _incorrectReading; }
            // Stored as given; nothing in this class reads it.
            set
            {
                if (_incorrectReading == value)
                    return;
                _incorrectReading = value;
                IsChanged = true;
                RaisePropertyChanged("IncorrectReading");
            }
        }

        private Guid? _indicatorToReadId;
        private Indicator _indicator;

        [ForeignKey(typeof(Indicator))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? IndicatorToReadId
        {
            // Foreign-key column for IndicatorToRead.
            get { return _indicatorToReadId; }
            set
            {
                if (Nullable.Equals(_indicatorToReadId, value))
                    return;
                _indicatorToReadId = value;
                RaisePropertyChanged("IndicatorToReadId");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore),
         ReferencesOne(nameof(IndicatorToReadId),
             CascadeOperations = CascadeOperation.All),
         DataMember(EmitDefaultValue = false)]
        public Indicator IndicatorToRead
        {
            get { return _indicator; }
            // Most computed properties read the indicator, so this setter refreshes them; a new
            // computed property that uses IndicatorToRead should be added to the list below. A new
            // indicator does not recompute CurrentState or the lower-reading flag for a value
            // already entered.
            set
            {
                if (Equals(_indicator, value))
                    return;
                _indicator = value;
                IsChanged = true;
                RaisePropertyChanged("CurrentStateEnabled"); // Depends on IndicatorToRead
                RaisePropertyChanged("HasIndicatorStates"); // Depends on IndicatorToRead
                RaisePropertyChanged("HighLimit"); // Depends on IndicatorToRead
                RaisePropertyChanged("IsCumulative"); // Depends on IndicatorToRead
                RaisePropertyChanged("ReasonForLowerReadingSpecified"); // Depends on IndicatorToRead
                RaisePropertyChanged("ReasonForLowerReadingValid"); // Depends on IndicatorToRead
                RaisePropertyChanged("LowLimit"); // Depends on IndicatorToRead
                RaisePropertyChanged("ReadingEntered"); // Depends on IndicatorToRead
                RaisePropertyChanged("CurrentStateNotInAlarm");  // Depends on IndicatorToRead
                RaisePropertyChanged("IconConverterData"); // Depends on IndicatorToRead
                RaisePropertyChanged("ReadingEnteredMMP"); // Depends on IndicatorToRead
                RaisePropertyChanged("ValueCollectedVisible"); // Depends on IndicatorToRead
                RaisePropertyChanged("ValueCollectedEnabled"); // Depends on IndicatorToRead
                RaisePropertyChanged("IndicatorToRead");
            }
        }

        private Guid? _previousReadingOnId;
        private Indicator _previousReadingOn;

        [ForeignKey(typeof(Indicator))]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid? PreviousReadingOnId
        {
            // Foreign-key column for PreviousReadingOn, which, like IndicatorToRead, points at an
            // Indicator.
            get { return _previousReadingOnId; }
            set
            {
                if (Nullable.Equals(_previousReadingOnId, value))
                    return;
                _previousReadingOnId = value;
                RaisePropertyChanged("PreviousReadingOnId");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore),
         ReferencesOne(nameof(PreviousReadingOnId),
             CascadeOperations = CascadeOperation.All),
         DataMember(EmitDefaultValue = false)]
        public Indicator PreviousReadingOn
        {
            get { return _previousReadingOn; }
            // References an Indicator with all cascades, and reference loops are skipped in JSON;
            // nothing in this class reads it.
            set
            {
                if (Equals(_previousReadingOn, value))
                    return;
                _previousReadingOn = value;
                IsChanged = true;
                RaisePropertyChanged("PreviousReadingOn");
            }
        }

        private string _instructions;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Instructions
        {
            get { return _instructions; }
            set
            {
                // The ordinal comparison makes any difference, including letter case, count as a
                // change.
                if (string.Equals(_instructions, value, StringComparison.Ordinal))
                    return;
                _instructions = value;
                IsChanged = true;
                RaisePropertyChanged("Instructions");
            }
        }

        private bool? _lowerCumulativeReading;

        [DataMember(EmitDefaultValue = false), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? LowerCumulativeReading
        {
            get { return _lowerCumulativeReading; }
            // Set by the ValueCollected setter for accumulating indicators. It refreshes both
            // reason checks, because both read it.
            set
            {
                if (_lowerCumulativeReading == value)
                    return;
                _lowerCumulativeReading = value;
                IsChanged = true;
                RaisePropertyChanged("ReasonForLowerReadingSpecified");
                RaisePropertyChanged("ReasonForLowerReadingValid");
                RaisePropertyChanged("LowerCumulativeReading");
            }
        }

        private Indicator.MeasurementPointAggregationMethod? _MeasurementPointsAggregationMethod;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Indicator.MeasurementPointAggregationMethod? MeasurementPointsAggregationMethod
        {
            get { return _MeasurementPointsAggregationMethod; }
            // Stored only; HandleAggregationMethod reads the indicator's AggregationMethod
            // instead.
            set
            {
                if (_MeasurementPointsAggregationMethod == value)
                    return;
                _MeasurementPointsAggregationMethod = value;
                IsChanged = true;
                RaisePropertyChanged("MeasurementPointsAggregationMethod");
            }
        }

        private bool? _MeasurementPointsAtLeastOneReadingEntered;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? MeasurementPointsAtLeastOneReadingEntered
        {
            get { return _MeasurementPointsAtLeastOneReadingEntered; }
            // Stored only; ReadingEnteredMMP counts entered points itself.
            set
            {
                if (_MeasurementPointsAtLeastOneReadingEntered == value)
                    return;
                _MeasurementPointsAtLeastOneReadingEntered = value;
                IsChanged = true;
                RaisePropertyChanged("MeasurementPointsAtLeastOneReadingEntered");
            }
        }

        private List<MeasurementPointReading> _measurementPointReadings;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore),
         OneToMany(nameof(MeasurementPointReading.IndicatorReadingId),
             CascadeOperations = CascadeOperation.All),
         DataMember(EmitDefaultValue = false)]
        public List<MeasurementPointReading> MeasurementPointReadings
        {
            get { return _measurementPointReadings; }
            // Null until assigned, while CreateMeasurementPointReadings and UpdateEntryInfo's
            // multi-point branches expect a list. Replacing the list refreshes IsChanged and the
            // reading-entered flags, which inspect it. Adding to the list in place raises none of
            // these notifications.
            set
            {
                if (Equals(_measurementPointReadings, value))
                    return;
                _measurementPointReadings = value;
                IsChanged = true;
                RaisePropertyChanged("IsChanged"); // Depends on MeasurementPointReadings
                RaisePropertyChanged("ReadingEnteredMMP"); // Depends on MeasurementPointReadings
                RaisePropertyChanged("ReadingEntered"); // Depends on MeasurementPointReadings
                RaisePropertyChanged("CurrentStateNotInAlarm"); // Depends on MeasurementPointReadings
                RaisePropertyChanged("IconConverterData"); // Depends on MeasurementPointReadings
                RaisePropertyChanged("MeasurementPointReadings");
            }
        }

        private string _notes;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), DataMember(EmitDefaultValue = false)]
        public string Notes
        {
            get { return _notes; }
            set
            {
                // The ordinal comparison makes any difference, including letter case, count as a
                // change.
                if (string.Equals(_notes, value, StringComparison.Ordinal))
                    return;
                _notes = value;
                IsChanged = true;
                RaisePropertyChanged("Notes");
            }
        }

        private int? _numberOfMeasurementPoints;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? NumberOfMeasurementPoints
        {
            get { return _numberOfMeasurementPoints; }
            // Stored only; CreateMeasurementPointReadings takes its counts from the indicator.
            set
            {
                if (_numberOfMeasurementPoints == value)
                    return;
                _numberOfMeasurementPoints = value;
                IsChanged = true;
                RaisePropertyChanged("NumberOfMeasurementPoints");
            }
        }

        private bool? _readingAlreadyEntered;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? ReadingAlreadyEntered
        {
            get { return _readingAlreadyEntered; }
            // Stored only; ReadingEntered is computed separately.
            set
            {
                if (_readingAlreadyEntered == value)
                    return;
                _readingAlreadyEntered = value;
                IsChanged = true;
                RaisePropertyChanged("ReadingAlreadyEntered");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), DataMember]
        public ecReadingSource ReadingSource
        {
            get { return _readingSource; }
            // Defaults to the mobile source and is always written by the data contract.
            set
            {
                if (_readingSource == value)
                    return;

                _readingSource = value;
                IsChanged = true;
                RaisePropertyChanged("ReadingSource");
            }
        }

        private LowerReadingReason? _reasonForLowerReading;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), DataMember(EmitDefaultValue = false)]
        public LowerReadingReason? ReasonForLowerReading
        {
            get { return _reasonForLowerReading; }
            // Assigning NotSpecified while the reason is null is ignored, so that placeholder
            // enters only through the ValueCollected setter; any other change, including to null,
            // is stored. Example: null to NotSpecified is ignored, NotSpecified to MeterRollOver
            // is stored, and MeterRollOver to NotSpecified is stored.
            set
            {
                if (_reasonForLowerReading == value)
                    return;

                if (value != LowerReadingReason.NotSpecified || _reasonForLowerReading != null)
                {
                    _reasonForLowerReading = value;
                    RaisePropertyChanged("ReasonForLowerReadingSpecified");
                    RaisePropertyChanged("ReasonForLowerReadingValid");
                    RaisePropertyChanged("ReasonForLowerReading");
                    IsChanged = true;
                }
            }
        }

        private int? _sequence;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), DataMember(EmitDefaultValue = false)]
        public int? Sequence
        {
            get { return _sequence; }
            // Stored as given; the measurement point children number themselves separately in
            // CreateMeasurementPointReadings.
            set
            {
                if (_sequence == value)
                    return;
                _sequence = value;
                IsChanged = true;
                RaisePropertyChanged("Sequence");
            }
        }

        private string _UOMIdentifier;

        [JsonProperty(PropertyName = "UOMIdentifier", NullValueHandling = NullValueHandling.Ignore),
         DataMember(Name = "ValueCollectedUnit", EmitDefaultValue = false)]
        public string UOMIdentifier
        {
            get { return _UOMIdentifier; }
            // JSON names this UOMIdentifier and the data contract ValueCollectedUnit.
            // CreateMeasurementPointReading copies it into each new child.
            set
            {
                if (string.Equals(_UOMIdentifier, value, StringComparison.Ordinal))
                    return;
                _UOMIdentifier = value;
                IsChanged = true;
                RaisePropertyChanged("UOMIdentifier");
            }
        }

        private string _valueCollectedCombined;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ValueCollectedCombined
        {
            get { return _valueCollectedCombined; }
            // Stored as given; it is not derived from ValueCollected in this class.
            set
            {
                if (string.Equals(_valueCollectedCombined, value, StringComparison.Ordinal))
                    return;
                _valueCollectedCombined = value;
                IsChanged = true;
                RaisePropertyChanged("ValueCollectedCombined");
            }
        }

        #endregion
    }
}

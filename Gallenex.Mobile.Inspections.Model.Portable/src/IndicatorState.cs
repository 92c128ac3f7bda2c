/*
 * Models one selectable state of an indicator, stored as a SQLite row and serialized to JSON only
 * through the properties marked for it. Each setter returns early when the value is unchanged;
 * otherwise it stores the value, sets IsChanged and raises PropertyChanged. The two foreign key id
 * setters are the exception and raise the notification without setting IsChanged. Matches tests a
 * numeric value against the range limits chosen by Position, and ToString shows StateName.
 */
using System;
using System.ComponentModel;

using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Json;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    /// <para>
    /// Indicators can have multiple States which have a value representing them that is read by a device.
    /// Reading that value will cause one of the States (at most) to be the current State of the Indicator.
    /// </para>
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract(Namespace = "")]
    [Table("IndicatorState")]
    public sealed class IndicatorState : Persistent, INotifyPropertyChanged
    {
        /// <summary>
        /// A null Alarm is left out of JSON, and MeasurementPointReading.CurrentStateInAlarm treats
        /// it the same as false.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Alarm
        {
            get { return _alarm; }

            set
            {
                // Equals compares the boxed nullable values, so null against null counts as
                // unchanged and raises nothing.
                if (Equals(_alarm, value)) return;
                _alarm = value;
                IsChanged = true;
                RaisePropertyChanged("Alarm");
            }
        }

        /// <summary>
        /// Key column SQLite-Net Extensions uses to load AlarmType; it carries no JsonProperty, so
        /// it is not part of the JSON.
        /// </summary>
        [ForeignKey(typeof(AlarmType))]
        [EditorBrowsable(EditorBrowsableState.Never)]//"Browsable" is for XAML
        // reviewed, this can be null
        public Guid? AlarmTypeId
        {
            get { return _alarmTypeId; }
            
            set
            {
                // Unlike the other setters, a new key does not set IsChanged; only the
                // notification is raised.
                if (Equals(_alarmTypeId, value)) return;
                _alarmTypeId = value;
                RaisePropertyChanged("AlarmTypeId");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ReferencesOne(nameof(AlarmTypeId))]
        public AlarmTypeRef AlarmType
        {
            get { return _alarmType; }

            set
            {
                if (Equals(_alarmType, value)) return;
                _alarmType = value;
                IsChanged = true;
                RaisePropertyChanged("AlarmType");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AlarmTypeName
        {
            get { return _alarmTypeName; }

            set
            {
                // The comparison is ordinal, so a change of case alone, such as "Open" to "open",
                // counts as a change.
                if (string.Equals(_alarmTypeName, value, StringComparison.Ordinal)) return;
                _alarmTypeName = value;
                IsChanged = true;
                RaisePropertyChanged("AlarmTypeName");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? CollectorsNoteMandatory
        {
            get { return _collectorsNoteMandatory; }

            set
            {
                if (Equals(_collectorsNoteMandatory, value)) return;
                _collectorsNoteMandatory = value;
                IsChanged = true;
                RaisePropertyChanged("CollectorsNoteMandatory");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IncludeFluidSampleInformation
        {
            get { return _includeFluidSampleInformation; }

            set
            {
                if (Equals(_includeFluidSampleInformation, value)) return;
                _includeFluidSampleInformation = value;
                IsChanged = true;
                RaisePropertyChanged("IncludeFluidSampleInformation");
            }
        }

        /// <summary> Used to place an indicator state on a RelationalGauge. </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public StatePosition? Position
        {
            get { return _position; }

            set
            {
                // Setting Position to null makes Matches return false for every value.
                if (Equals(_position, value)) return;

                _position = value;
                IsChanged = true;
                RaisePropertyChanged("Position");
            }
        }

        /// <summary>
        /// Read by Matches for Top and Middle; while it is null those positions never match,
        /// because a lifted comparison with null is false.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? RangeLowerLimit
        {
            get { return _rangeLowerLimit; }

            set
            {
                if (Equals(_rangeLowerLimit, value)) return;
                _rangeLowerLimit = value;
                IsChanged = true;
                RaisePropertyChanged("RangeLowerLimit");
            }
        }

        /// <summary>
        /// Read by Matches for Middle and Bottom, with the same null rule as RangeLowerLimit.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? RangeUpperLimit
        {
            get { return _rangeUpperLimit; }

            set
            {
                if (Equals(_rangeUpperLimit, value)) return;
                _rangeUpperLimit = value;
                IsChanged = true;
                RaisePropertyChanged("RangeUpperLimit");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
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

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SeverityRanking
        {
            get { return _severityRanking; }

            set
            {
                if (Equals(_severityRanking, value)) return;
                _severityRanking = value;
                IsChanged = true;
                RaisePropertyChanged("SeverityRanking");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StateName
        {
            get { return _stateName; }

            set
            {
                if (string.Equals(_stateName, value, StringComparison.Ordinal)) return;
                _stateName = value;
                IsChanged = true;
                RaisePropertyChanged("StateName");
            }
        }

        /// <summary>   Gets or sets the identifier of the parent indicator. Intended for SQLite only. </summary>
        [ForeignKey(typeof(Indicator))]
        [EditorBrowsable(EditorBrowsableState.Never)]//"Browsable" is for XAML
        // reviewed, this can be null
        public Guid? ParentIndicatorId
        {
            get { return _parentIndicatorId; }

            set
            {
                // Like AlarmTypeId, a new key here leaves IsChanged as it is.
                if (Equals(_parentIndicatorId, value)) return;
                _parentIndicatorId = value;
                RaisePropertyChanged("ParentIndicatorId");
            }
        }

        /// <summary>
        /// Gets or sets the parent <see cref="Indicator"/>.
        /// </summary>
        /// <value>
        /// The parent indicator.
        /// </value>
        [ReferencesOne(nameof(ParentIndicatorId))]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IndicatorRef ParentIndicator
        {
            get { return _parentIndicator; }

            set
            {
                if (Equals(_parentIndicator, value)) return;
                _parentIndicator = value;
                IsChanged = true;
                RaisePropertyChanged("ParentIndicator");
            }
        }

        /// <summary>
        /// [Ignore] keeps the flag out of the SQLite table.
        /// </summary>
        [Ignore]
        public override bool IsChanged
        {
            get { return base.IsChanged; }
            set
            {
                // The getter reads the base value, so the base setter is reached only when the
                // value actually differs.
                if (IsChanged == value) return;

                base.IsChanged = value;// Skips raising change notification... expect the value to have been changed by the user though.
            }
        }

        #region RelationalGauge

        /// <summary>
        /// Members start at 1, so the enum's default value 0 is not a named position; Position is
        /// nullable to express "no position".
        /// </summary>
        public enum StatePosition
        {
            Top = 1,
            Middle = 2,
            Bottom = 3
        }

        /// <summary>
        /// Each state tests the value on its own, so a value equal to a limit shared by two states
        /// matches both; nothing here chooses between them.
        /// </summary>
        public bool Matches(double fValue)
        {
            // With no Position the state can never match, whatever its limits.
            if (Position.HasValue)
            {
                switch (Position.Value)
                {
                    // Lower bound is inclusive: with RangeLowerLimit 80, a value of 80 matches and
                    // 79.9 does not.
                    case StatePosition.Top:
                        if (fValue >= RangeLowerLimit)
                            return true;
                        break;
                    // Both bounds are inclusive: with limits 40 and 80, 40 and 80 match, 80.1 does
                    // not; if either limit is null the test is false.
                    case StatePosition.Middle:
                        if (fValue >= RangeLowerLimit && fValue <= RangeUpperLimit)
                            return true;
                        break;
                    case StatePosition.Bottom:
                        // Upper bound is inclusive: with RangeUpperLimit 20, a value of 20 matches
                        // and 20.1 does not.
                        if (fValue <= RangeUpperLimit)
                            return true;
                        break;
                }
            }

            // Reached when Position is null, when its test fails, or for a value outside the three
            // named members.
            return false;
        }

        #endregion
        public override string ToString()
        {
            // Returns null when StateName has not been set.
            return StateName;
        }
        /// <summary>
        /// Nullable fields keep "not set" apart from false or 0, so NullValueHandling.Ignore can
        /// leave unset values out of JSON.
        /// </summary>
        private bool? _alarm;
        private Guid? _alarmTypeId;
        private AlarmTypeRef _alarmType;
        // ReSharper disable once InconsistentNaming
        private string _alarmTypeName;
        private bool? _collectorsNoteMandatory;
        private bool? _includeFluidSampleInformation;
        private StatePosition? _position;
        private double? _rangeLowerLimit;
        private double? _rangeUpperLimit;
        private int? _sequence;
        private int? _severityRanking;
        private string _stateName;
        private Guid? _parentIndicatorId;
        private IndicatorRef _parentIndicator;
    }
}

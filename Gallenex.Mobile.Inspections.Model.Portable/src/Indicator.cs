/*
 * Holds one inspection indicator as a record in the SQLite "Indicator" table that can also be sent
 * as JSON. Its settings cover limits, measurement points, unit of measure, location, collection
 * flags and links to states, readings, bar code, asset and task. Each setter does the same steps:
 * it returns early when the new value equals the old one; otherwise it stores the value, sets
 * IsChanged and calls RaisePropertyChanged with the property's name. Setters for foreign-key Guid
 * properties are the exception: they notify but leave IsChanged alone. Seven boolean flags also
 * raise a notification for the computed HasCollectionRequirements, so bindings to it refresh even
 * though it has no setter.
 */
using System;
using SQLite;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;
using System.Runtime.Serialization;
using System.ComponentModel;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Inspections.Model
{
	/// <summary>
	/// The JsonObject attribute uses MemberSerialization.OptIn, so Newtonsoft writes only members
	/// marked JsonProperty. The Guid foreign-key properties, TaskIndicatorToRead and
	/// HasCollectionRequirements are therefore left out of JSON. For DataContract serialization,
	/// only CurrentMeterReading and MeterReading in this class carry DataMember.
	/// </summary>
	[SQLite.Table("Indicator")]
    [JsonObject(MemberSerialization.OptIn), DataContract(Namespace = "")]
	public sealed class Indicator : Persistent, INotifyPropertyChanged
	{
		/// <summary>
		/// The explicit numbers, not the declaration order, are the values that integer-based
		/// storage or serialization records. evSum (5) is the lowest and evMinimum (25) the
		/// highest. Renumbering a member would change how existing saved values are read.
		/// </summary>
		public enum MeasurementPointAggregationMethod { evAverage = 10, evMaximum = 20, evMedian = 15, evMinimum = 25, evSum = 5 };
		/// <summary>
		/// The fixed numbers 10 and 20 are what gets stored, so keep them stable for the same
		/// reason as the aggregation method values.
		/// </summary>
		public enum MeasurementPointType { evFixed = 10, evVariable = 20 };
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no named member. The property that
        /// uses this enum is nullable, so "not set" is represented as null.
        /// </summary>
        public enum MeasurementValueType
        {
            /// <summary>
            /// Measures total time, count or value since a reset. Only forward rollovers calculated. Unit of measure must be time, count or currency.
            /// </summary>
            Cumulative = 1,
            /// <summary>
            /// This is the default and preferred type, allows most flexible processing of results
            /// </summary>
            Numeric = 2,
            /// <summary>
            /// Only use for descriptive readings like Color, Music, Sound, Feel etc. Can also be used for simple Yes/No readings
            /// </summary>
            Descriptive = 3,
            /// <summary>
            /// Only used for complex decision logic based indicators, where a human performing the inspection needs to decide how to interpret a set of complex readings
            /// </summary>
            RuleBased = 4
        };
        /// <summary>
        /// This is the value type of CumulativeMeasuredAs, which says whether a cumulative reading
        /// is recorded as a running total or as the amount used.
        /// </summary>
        public enum ReadingType
        {
            Accumulation = 1,
            Consumption = 2
        }

		private MeasurementPointAggregationMethod? aggregationMethod;
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MeasurementPointAggregationMethod? AggregationMethod
		{
			get { return aggregationMethod; }
			// For nullable value types, == is lifted: null == null is true, and null == evSum is
			// false. Assigning evMedian twice therefore raises one notification and sets IsChanged
			// once; assigning null to an unset property does nothing.
			set
			{
				if (aggregationMethod == value)
					return;
                aggregationMethod = value;
                // This marks the entity as modified. No code in this class ever sets IsChanged
                // back to false.
                IsChanged = true;
                RaisePropertyChanged(nameof(AggregationMethod));
			}
		}

		/// <summary>
		/// This flag is stored separately from ReadingHighLimit. Nothing here checks one when the
		/// other changes; the same holds for CheckReadingLowLimit and ReadingLowLimit.
		/// </summary>
		private bool? checkReadingHighLimit;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? CheckReadingHighLimit
		{
			get { return checkReadingHighLimit; }
			set
			{
				if (checkReadingHighLimit == value)
					return;
                checkReadingHighLimit = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(CheckReadingHighLimit));
			}
		}

		private bool? checkReadingLowLimit;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? CheckReadingLowLimit
		{
			get { return checkReadingLowLimit; }
			set
			{
				if (checkReadingLowLimit == value)
					return;
                checkReadingLowLimit = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(CheckReadingLowLimit));
			}
		}

		private bool? confinedSpace;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? ConfinedSpace
		{
			get { return confinedSpace; }
			set
			{
				if (confinedSpace == value)
					return;
                confinedSpace = value;
                IsChanged = true;
				// HasCollectionRequirements is computed from this flag and six others and has no
				// setter of its own. Without this extra notification, a view bound to it would
				// keep showing the old value.
				RaisePropertyChanged(nameof(HasCollectionRequirements));
                RaisePropertyChanged(nameof(ConfinedSpace));
            }
        }

		private ReadingType? cumulativeMeasuredAs;
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public ReadingType? CumulativeMeasuredAs
		{
			get { return cumulativeMeasuredAs; }
			set
			{
				if (cumulativeMeasuredAs == value)
					return;
                cumulativeMeasuredAs = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(CumulativeMeasuredAs));
			}
		}

		private double? currentMeterReading;
        /// <summary>
        /// The Obsolete attribute points callers to MeterReading, but the two properties are
        /// separate. Setting one never changes the other, and both are still serialized.
        /// </summary>
        [Obsolete("This property is no longer used use MeterReading property instead")]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), DataMember(EmitDefaultValue = false)]
        public double? CurrentMeterReading
		{
			get { return currentMeterReading; }
			set
			{
				// Nullable.Equals compares doubles with double.Equals, which treats NaN as equal
				// to NaN, whereas == returns false for NaN. Assigning NaN twice therefore raises
				// only one notification. null and 0.0 still count as different values.
				if (Nullable.Equals(currentMeterReading, value))
					return;
                currentMeterReading = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(CurrentMeterReading));
			}
		}

		private bool? defaultToNormalAllowed;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? DefaultToNormalAllowed
		{
			get { return defaultToNormalAllowed; }
			set
			{
				if (defaultToNormalAllowed == value)
					return;
                defaultToNormalAllowed = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(DefaultToNormalAllowed));
			}
		}

		private Guid? defaultToNormalStateId;
        /// <summary>
        /// This is the foreign-key column for DefaultToNormalState. It has no JsonProperty, so it
        /// is never written to JSON, and EditorBrowsable hides it from code completion.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), ForeignKey(typeof(IndicatorState))]
        public Guid? DefaultToNormalStateId
		{
			get { return defaultToNormalStateId; }
			set
			{
				if (defaultToNormalStateId == value)
					return;
                // A change to a foreign-key Id alone does not set IsChanged; only assigning the
                // referenced object does.
                defaultToNormalStateId = value;
                RaisePropertyChanged(nameof(DefaultToNormalStateId));
			}
		}

		private IndicatorState defaultToNormalState;
        /// <summary>
        /// SQLiteNetExtensions uses DefaultToNormalStateId to resolve this reference. With
        /// CascadeOperation.All, recursive WithChildren reads and writes also reach the state. This
        /// setter leaves DefaultToNormalStateId untouched.
        /// </summary>
        [ReferencesOne(nameof(DefaultToNormalStateId), CascadeOperations = CascadeOperation.All)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IndicatorState DefaultToNormalState
		{
			get { return defaultToNormalState; }
			set
			{
				// Calls the static object.Equals, which uses reference equality unless
				// IndicatorState overrides Equals.
				if (Equals(defaultToNormalState, value))
					return;
                defaultToNormalState = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(DefaultToNormalState));
			}
		}

		private bool? hasAnAlarm;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? HasAnAlarm
		{
			get { return hasAnAlarm; }
			set
			{
				if (hasAnAlarm == value)
					return;
                hasAnAlarm = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(HasAnAlarm));
			}
		}

		private bool? hasMultipleMeasurementPoints;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? HasMultipleMeasurementPoints
		{
			get { return hasMultipleMeasurementPoints; }
			set
			{
				if (hasMultipleMeasurementPoints == value)
					return;
                hasMultipleMeasurementPoints = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(HasMultipleMeasurementPoints));
			}
		}

		private bool? height;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? Height
		{
			get { return height; }
			set
			{
				if (height == value)
					return;
                height = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(HasCollectionRequirements));
                RaisePropertyChanged(nameof(Height));
            }
        }

		private string htmlInstructions;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string HtmlInstructions
		{
			get { return htmlInstructions; }
			set
			{
				// An ordinal comparison is case-sensitive and compares exact characters, so "abc"
				// to "ABC" counts as a change. null and the empty string also count as different
				// values.
				if (string.Equals(htmlInstructions, value, StringComparison.Ordinal))
					return;
                htmlInstructions = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(HtmlInstructions));
			}
		}

		private string indicatorName;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string IndicatorName
		{
			get { return indicatorName; }
			set
			{
				if (string.Equals(indicatorName, value, StringComparison.Ordinal))
					return;
                indicatorName = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(IndicatorName));
			}
		}

		/// <summary>
		/// This is the foreign-key column for IndicatorBarCode; like the other Id properties, it is
		/// hidden from JSON and from code completion.
		/// </summary>
		private Guid? indicatorBarCodeId;
        [EditorBrowsable(EditorBrowsableState.Never), ForeignKey(typeof(BarCode))]
        public Guid? IndicatorBarCodeId
		{
			get { return indicatorBarCodeId; }
			set
			{
				if (indicatorBarCodeId == value)
					return;
                indicatorBarCodeId = value;
                RaisePropertyChanged(nameof(IndicatorBarCodeId));

			}
		}

		private BarCode indicatorBarCode;
        /// <summary>
        /// Through CascadeOperation.All, recursive relationship reads, inserts and deletes on this
        /// indicator also reach the referenced BarCode.
        /// </summary>
        [ReferencesOne(nameof(IndicatorBarCodeId), CascadeOperations = CascadeOperation.All)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BarCode IndicatorBarCode
		{
			get { return indicatorBarCode; }
			set
			{
				if (Equals(indicatorBarCode, value))
					return;
                indicatorBarCode = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(IndicatorBarCode));
 
			}
		}

		private List<IndicatorState> indicatorStates;
        /// <summary>
        /// Child IndicatorState rows point back through their ParentIndicatorId. Equals on a List
        /// compares references, so adding or removing items in place raises nothing and leaves
        /// IsChanged unchanged. Only assigning a different list instance counts as a change.
        /// </summary>
        [OneToMany(nameof(IndicatorState.ParentIndicatorId), CascadeOperations = CascadeOperation.All), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<IndicatorState> IndicatorStates
		{
			get { return indicatorStates; }
			set
			{
				if (Equals(indicatorStates, value))
					return;
                indicatorStates = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(IndicatorStates));
			}
		}

        private string instructions;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Instructions
		{
			get { return instructions; }
			set
			{
				if (string.Equals(instructions, value, StringComparison.Ordinal))
					return;
                instructions = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Instructions));             
			}
		}

        /// <summary>
        /// Latitude and Longitude are separate nullable values; this class neither checks their
        /// ranges nor requires that both be set together.
        /// </summary>
        private double? latitude;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public double? Latitude
		{
			get { return latitude; }
			set
			{
				if (Nullable.Equals(latitude, value))
					return;
                latitude = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Latitude));
			}
		}

        private double? longitude;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public double? Longitude
		{
			get { return longitude; }
			set
			{
				if (Nullable.Equals(longitude, value))
					return;
                longitude = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(Longitude));
			}
		}

        private List<MeasurementPoint> measurementPoints;
        /// <summary>
        /// Child MeasurementPoint rows link back through their IndicatorId. The list follows the
        /// same rule as IndicatorStates: changes are detected only when a new list instance is
        /// assigned.
        /// </summary>
        [OneToMany(nameof(MeasurementPoint.IndicatorId), CascadeOperations = CascadeOperation.All), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<MeasurementPoint> MeasurementPoints
		{
			get { return measurementPoints; }
			set
			{
				if (Equals(measurementPoints, value))
					return;
                measurementPoints = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MeasurementPoints));
			}
		}

        /// <summary>
        /// No code here ties this count to MeasurementPoints.Count or to
        /// MeasurementPointsMinReadings.
        /// </summary>
        private int? measurementPointsExpected;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? MeasurementPointsExpected
		{
			get { return measurementPointsExpected; }
			set
			{
				if (measurementPointsExpected == value)
					return;
                measurementPointsExpected = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MeasurementPointsExpected));
			}
		}

        private int? measurementPointsMinReadings;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? MeasurementPointsMinReadings
		{
			get { return measurementPointsMinReadings; }
			set
			{
				if (measurementPointsMinReadings == value)
					return;
                measurementPointsMinReadings = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MeasurementPointsMinReadings));
			}
		}

        private MeasurementPointType? measurementPointsType;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MeasurementPointType? MeasurementPointsType
		{
			get { return measurementPointsType; }
			set
			{
				if (measurementPointsType == value)
					return;
                measurementPointsType = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MeasurementPointsType));
			}
		}

        private double? meterReading;
        /// <summary>
        /// EmitDefaultValue = false makes DataContract serialization omit the member while it is
        /// null. JSON omits it as well through NullValueHandling.Ignore.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), DataMember(EmitDefaultValue = false)]
		public double? MeterReading
		{
			get { return meterReading; }
			set
			{
				if (Nullable.Equals(meterReading, value))
					return;
                meterReading = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MeterReading));
			}
		}

		private Guid? mostRecentReadingId;
        /// <summary>
        /// This is the foreign-key column for MostRecentReading; the relationship library resolves
        /// that reference through this Id.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), ForeignKey(typeof(IndicatorReading))]
        public Guid? MostRecentReadingId
		{
			get { return mostRecentReadingId; }
			set
			{
				if (mostRecentReadingId == value)
					return;
                mostRecentReadingId = value;
                RaisePropertyChanged(nameof(MostRecentReadingId));
			}
		}

		private IndicatorReading mostRecentReading;
        /// <summary>
        /// CascadeRead only, so a recursive read loads the most recent reading. Recursive inserts,
        /// updates and deletes of this indicator leave that reading alone.
        /// </summary>
        [ReferencesOne(nameof(MostRecentReadingId), CascadeOperations = CascadeOperation.CascadeRead), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public IndicatorReading MostRecentReading
		{
			get { return mostRecentReading; }
			set
			{
				if (Equals(mostRecentReading, value))
					return;
                mostRecentReading = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MostRecentReading));
			}
		}

		private Guid? parentAssetId;
        /// <summary>
        /// This is the foreign-key column that links this indicator to its parent Asset.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), ForeignKey(typeof(Asset))]
        public Guid? ParentAssetId
		{
			get { return parentAssetId; }
			set
			{
				if (parentAssetId == value)
					return;
                parentAssetId = value;
                RaisePropertyChanged(nameof(ParentAssetId));
			}
		}

		private Asset parentAsset;
        /// <summary>
        /// CascadeOperation.All applies to this parent link just as it does to the child links.
        /// Recursive insert, update and delete with children therefore reach the referenced Asset
        /// too.
        /// </summary>
        [ReferencesOne(nameof(ParentAssetId), CascadeOperations = CascadeOperation.All)]                                        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Asset ParentAsset
		{
			get { return parentAsset; }
			set
			{
				if (Equals(parentAsset, value))
					return;
                parentAsset = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(ParentAsset));
			}
		}

		private List<IndicatorReading> previousReadings;
        /// <summary>
        /// Readings are gathered through IndicatorReading.PreviousReadingOnId, and only cascaded
        /// reads fill this list. As with the other lists, only assigning a new instance raises a
        /// change.
        /// </summary>
        [OneToMany(nameof(IndicatorReading.PreviousReadingOnId), CascadeOperations = CascadeOperation.CascadeRead)]                 
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<IndicatorReading> PreviousReadings
		{
			get { return previousReadings; }
			set
			{
				if (Equals(previousReadings, value))
					return;
                previousReadings = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(PreviousReadings));
			}
		}

		private Guid? taskIndicatorId;
        /// <summary>
        /// This is the foreign-key column for TaskIndicatorToRead; it is hidden from JSON and from
        /// code completion.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), ForeignKey(typeof(TaskIndicatorToRead))]
        public Guid? TaskIndicatorId
		{
			get { return taskIndicatorId; }
			set
			{
				if (taskIndicatorId == value)
					return;
                taskIndicatorId = value;
                RaisePropertyChanged(nameof(TaskIndicatorId));
			}
		}

		private TaskIndicatorToRead taskIndicatorToRead;
        /// <summary>
        /// The reference has no cascade options and no JsonProperty. Recursive operations starting
        /// from elsewhere do not follow it, and it is never written to JSON.
        /// </summary>
        [ReferencesOne(nameof(TaskIndicatorId))]
		public TaskIndicatorToRead TaskIndicatorToRead
		{
			get { return taskIndicatorToRead; }
			set
			{
				if (Equals(taskIndicatorToRead, value))
					return;
                taskIndicatorToRead = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(TaskIndicatorToRead));
			}
		}

		/// <summary>
		/// No check keeps ReadingHighLimit at or above ReadingLowLimit; each limit is stored as
		/// given, and null means no value is set.
		/// </summary>
		private double? readingHighLimit;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public double? ReadingHighLimit
		{
			get { return readingHighLimit; }
			set
			{
				if (Nullable.Equals(readingHighLimit, value))
					return;
                readingHighLimit = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(ReadingHighLimit));
			}
		}

		private double? readingLowLimit;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public double? ReadingLowLimit
		{
			get { return readingLowLimit; }
			set
			{
				if (Nullable.Equals(readingLowLimit, value))
					return;
                readingLowLimit = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(ReadingLowLimit));
			}
		}

		private bool? removalOfCoating;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? RemovalOfCoating
		{
			get { return removalOfCoating; }
			set
			{
				if (removalOfCoating == value)
					return;
                removalOfCoating = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(HasCollectionRequirements));
                RaisePropertyChanged(nameof(RemovalOfCoating));
            }
        }

        private bool? removalOfComponents;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? RemovalOfComponents
		{
			get { return removalOfComponents; }
			set
			{
				if (removalOfComponents == value)
					return;
                removalOfComponents = value;
                IsChanged = true;
				RaisePropertyChanged(nameof(HasCollectionRequirements));
                RaisePropertyChanged(nameof(RemovalOfComponents));
            }
        }

		private bool? removalOfCoveringLayer;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? RemovalOfCoveringLayer
		{
			get { return removalOfCoveringLayer; }
			set
			{
				if (removalOfCoveringLayer == value)
					return;
                removalOfCoveringLayer = value;
                IsChanged = true;
				RaisePropertyChanged(nameof(HasCollectionRequirements));
                RaisePropertyChanged(nameof(RemovalOfCoveringLayer));
            }
        }

		/// <summary>
		/// The value is stored as given; this class does not check it against MeterReading or
		/// TypeOfValueMeasured.
		/// </summary>
		private double? rollOverValue;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public double? RollOverValue
		{
			get { return rollOverValue; }
			set
			{
				if (Nullable.Equals(rollOverValue, value))
					return;
                rollOverValue = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(RollOverValue));
			}
		}

		private bool? specialCleaning;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? SpecialCleaning
		{
			get { return specialCleaning; }
			set
			{
				if (specialCleaning == value)
					return;
                specialCleaning = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(HasCollectionRequirements));
                RaisePropertyChanged(nameof(SpecialCleaning));
            }
        }

		private bool? specialEquipment;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? SpecialEquipment
		{
			get { return specialEquipment; }
			set
			{
				if (specialEquipment == value)
					return;
                specialEquipment = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(HasCollectionRequirements));
                RaisePropertyChanged(nameof(SpecialEquipment));
            }
        }

		private bool? supportsFluidSample;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? SupportsFluidSample
		{
			get { return supportsFluidSample; }
			set
			{
				if (supportsFluidSample == value)
					return;
                supportsFluidSample = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(SupportsFluidSample));
			}
		}

        private bool? trackAlarmsByMeasurementPoint;
        /// <summary>
        /// This flag is stored on its own; this class does not compare it with HasAnAlarm or with
        /// the measurement points.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? TrackAlarmsByMeasurementPoint
		{
			get { return trackAlarmsByMeasurementPoint; }
			set
			{
				if (trackAlarmsByMeasurementPoint == value)
					return;
                trackAlarmsByMeasurementPoint = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(TrackAlarmsByMeasurementPoint));
			}
		}

        private MeasurementValueType? typeOfValueMeasured;
        /// <summary>
        /// The value is stored as given; this class does not check UnitOfMeasure or the rollover
        /// value against it.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MeasurementValueType? TypeOfValueMeasured
		{
			get { return typeOfValueMeasured; }
			set
			{
				if (typeOfValueMeasured == value)
					return;
                typeOfValueMeasured = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(TypeOfValueMeasured));
			}
		}

        private string unitOfMeasure;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string UnitOfMeasure
		{
			get { return unitOfMeasure; }
			set
			{
				if (string.Equals(unitOfMeasure, value, StringComparison.Ordinal))
					return;
                unitOfMeasure = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(UnitOfMeasure));
			}
		}

        private string uomIdentifier;
        /// <summary>
        /// This string is stored separately from UnitOfMeasure, and the two are never kept in step
        /// here. It follows the same ordinal equality rule as the other string setters.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string UOMIdentifier
		{
			get { return uomIdentifier; }
			set
			{
				if (string.Equals(uomIdentifier, value, StringComparison.Ordinal))
					return;
                uomIdentifier = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(UOMIdentifier));
			}
		}

        /// <summary>
        /// Returns true when any of the seven collection flags is exactly true. A flag that is null
        /// counts the same as false. For example, Height null and SpecialEquipment true gives true,
        /// while all seven null gives false. Each of those seven setters raises a notification for
        /// this property.
        /// </summary>
        public bool HasCollectionRequirements
        {
            get
            {
                // Each check compares against true because a nullable bool cannot be used directly
                // as a condition. The order of the checks only sets which one returns first; it
                // never changes the result.
                if (Height == true)
                    return true;
                if (ConfinedSpace == true)
                    return true;
                if (RemovalOfCoating == true)
                    return true;
                if (RemovalOfComponents == true)
                    return true;
                if (RemovalOfCoveringLayer == true)
                    return true;
                if (SpecialCleaning == true)
                    return true;
                if (SpecialEquipment == true)
                    return true;
                return false;
            }
        }     
    }
}

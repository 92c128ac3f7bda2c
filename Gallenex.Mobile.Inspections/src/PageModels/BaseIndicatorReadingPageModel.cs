/*
 * Wraps one IndicatorReading as a bindable page model for a check-sheet reading card. Most
 * properties forward to Item and raise PropertyChanged so the bound view refreshes. Initialize
 * must run first. It sets Item, the check sheet and the core methods, and subscribes to Item,
 * Item.Photos and the user settings. It then builds the state lookup, the child measurement-point
 * page models and the previous-reading list and chart. Changes raised by Item flow through
 * OnItemPropertyChanged, which re-raises dependent properties, rechecks limits against a parent
 * IndicatorDetailPageModel, recolours the card and updates progress. Cleanup runs when the page is
 * popped or disposed; it unsubscribes, disposes the child page models and resets the collections.
 */
using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Layout;
using Gallenex.Mobile.Inspections.Model;
using FreshMvvm;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using static Xamarin.Forms.Device;
using Image = Gallenex.Mobile.Inspections.Model.Image;

namespace Gallenex.Mobile.Inspections.PageModels
{
    /// <summary>
    /// Values are read from and written to Item, except where a property keeps its own backing
    /// field. Writes to reading data are gated on IsSelected and Item.IsEnterReadingEnabled.
    /// </summary>
    public class BaseIndicatorReadingPageModel : ReadingColourPageModel<IndicatorReadingInformation, object>, IReadingPageModel, IPhotoItemPageModel
    {
        public static readonly string InstructionNavigationStack = "InstructionNavigationStack";

        /// <summary>
        /// Master list of child page models, filled by SetupMeasurementPointReadings. The ...ToShow
        /// collection below is the sorted copy that the view binds to, and it is rebuilt by
        /// RefreshMMPToShow.
        /// </summary>
        private ObservableRangeCollection<MeasurementPointReadingPageModel> _measurementPointReadings = new ObservableRangeCollection<MeasurementPointReadingPageModel>();
        private ObservableRangeCollection<MeasurementPointReadingPageModel> _measurementPointReadingsToShow = new ObservableRangeCollection<MeasurementPointReadingPageModel>();
        /// <summary>
        /// Starts as an empty, non-null list, so SetupPreviousReadings can append to it and test it
        /// with Any().
        /// </summary>
        private List<ChartEntry> _previousReadingChartEntries = new List<ChartEntry>();
        /// <summary>
        /// Starts true, so the previous readings open as a list and the graph stays hidden until
        /// ChangeViewMode flips the mode.
        /// </summary>
        private bool _previousReadingEntriesVisible = true;
        private ObservableRangeCollection<PreviousReadingPageModel> _previousReadingsToShow = new ObservableRangeCollection<PreviousReadingPageModel>();
        /// <summary>
        /// Holds every previous-reading page model, newest first. PreviousReadingsToShow is rebuilt
        /// from this list whenever the view needs a refresh.
        /// </summary>
        private List<PreviousReadingPageModel> _previousReadings = new List<PreviousReadingPageModel>();
        private FontImageSource _alarmIconSource;
        private CheckSheet _currentCheckSheet;
        private IFile _file;
        private IImageManager _imageManager;
        private IList<IndicatorStatePageModel> _indicatorStates;
        /// <summary>
        /// After any setup or cleanup, this map holds at least the _nullIndicatorState entry, which
        /// CurrentState falls back to.
        /// </summary>
        private Dictionary<IndicatorState, IndicatorStatePageModel> _indicatorStateMap;
        private IndicatorReading _item;

        private Color? _labelTextColour;
        private Color? _labelColour;
        private LineChart _lineChart;
        private IMedia _media;
        private IPageModelCoreMethods _parentCoreMethods;
        private float? _percentage;
        private Color _percentageColour;
        private IPermissionChecker _permissions;
        private int? _reliableSequence;
        private Settings _settings;
        private int? _sequenceTotal;
        private Color? _stackLayoutBackgroundColour;

        /// <summary>
        /// Stands in as the dictionary key for "no state", because a Dictionary key cannot be null.
        /// It is static, so every instance shares this one key, and a fresh Guid keeps its
        /// UniversalID apart from real states.
        /// </summary>
        private static readonly IndicatorState _nullIndicatorState = new IndicatorState { UniversalID = Guid.NewGuid() };

        /// <summary>
        /// Services are stored through their setters, which raise PropertyChanged. ServerFlags has
        /// no setter, so it can only be assigned here.
        /// </summary>
        public BaseIndicatorReadingPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags, IIOC ioc, IMedia media, IPermissionChecker permissions, IImageManager imageManager, IFile file, Settings settings) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            Media = media;
            Permissions = permissions;
            ServerFlags = serverFlags;
            ImageManager = imageManager;
            File = file;
            Settings = settings;

            // The command is registered through the base AddCommand under its own property name
            // and runs ChangeViewMode.
            PreviousReadingChangeViewModeCommand = AddCommand(ChangeViewMode, nameof(PreviousReadingChangeViewModeCommand));
        }

        /// <summary>
        /// Toggles the previous readings between list and graph. PreviousReadingsToShow is set to
        /// null and then to a fresh copy, so bindings see two changes and rebuild the list. The
        /// copy keeps PreviousReadings' existing order, which is newest first from setup.
        /// </summary>
        private void ChangeViewMode()
        {
            PreviousReadingEntriesVisible = !PreviousReadingEntriesVisible;
            PreviousReadingsToShow = null;
            PreviousReadingsToShow = new ObservableRangeCollection<PreviousReadingPageModel>(PreviousReadings);
            OnPropertyChanged(nameof(PreviousReadingEntriesVisible));
        }

        #region Properties

        public FontImageSource AlarmIconSource
        {
            get => _alarmIconSource;
            set
            {
                if (Equals(_alarmIconSource, value))
                {
                    return;
                }

                _alarmIconSource = value;
                OnPropertyChanged(nameof(AlarmIconSource));
            }
        }

        /// <summary>
        /// Returns false, not null, when Item or its flag is missing.
        /// </summary>
        public bool AssetUnavailable => Item?.AssetUnavailable == true;

        /// <summary>
        /// Has no null guard, so Item must be set before this is read or written.
        /// </summary>
        public bool DataEntryAllowed
        {
            get => Item.DataEntryAllowed;
            set
            {
                if (DataEntryAllowed == value)
                {
                    return;
                }

                Item.DataEntryAllowed = value;
                OnPropertyChanged(nameof(DataEntryAllowed));
            }
        }

        /// <summary>
        /// This is re-raised whenever IsSelected changes, whether set here or on Item.
        /// </summary>
        public Color BorderColour => IsSelected ? UserSettings.CurrentTheme.ListItemColourSelected : UserSettings.CurrentTheme.ListItemColourUnselected;

        /// <summary>
        /// Reads a member of IndicatorDetailPageModel through the type, so every instance returns
        /// the same layout.
        /// </summary>
        public IndicatorDetailLayout CardsLayout => IndicatorDetailPageModel.CardsLayout;

        /// <summary>
        /// Needs a value or a state to be entered. When IsCumulative is null, both this and
        /// NonCumulativeCollected are false.
        /// </summary>
        public bool CumulativeCollected => IsStateOrValueNotDefault && IsCumulative == true;

        /// <summary>
        /// Returns the meter reading only for cumulative indicators. For any other type, or when
        /// Item is null, it returns null.
        /// </summary>
        public double? CurrentMeterReading => Item?.IndicatorToRead?.TypeOfValueMeasured == Indicator.MeasurementValueType.Cumulative ? Item?.IndicatorToRead?.MeterReading : default;

        /// <summary>
        /// FluidSampleVisible and PercentMinimum read the check sheet, so they are re-raised
        /// together with it.
        /// </summary>
        public CheckSheet CurrentCheckSheet
        {
            get => _currentCheckSheet;
            set
            {
                if (Equals(_currentCheckSheet, value))
                {
                    return;
                }

                _currentCheckSheet = value;
                OnPropertyChanged(nameof(FluidSampleVisible));
                OnPropertyChanged(nameof(PercentMinimum));
                OnPropertyChanged(nameof(CurrentCheckSheet));
            }
        }

        /// <summary>
        /// Turns Item.CurrentState into its page model. A null Item, a null state or a state
        /// missing from the map all resolve to the _nullIndicatorState entry. IndicatorStateMap
        /// must already be built, or the getter throws.
        /// </summary>
        public IndicatorStatePageModel CurrentState
        {
            get
            {
                return Item?.CurrentState == null ? IndicatorStateMap[_nullIndicatorState] : IndicatorStateMap.TryGetValue(Item.CurrentState, out var t) ? IndicatorStateMap[Item.CurrentState] : IndicatorStateMap[_nullIndicatorState];
            }
            // The value is stored only when the card is selected and entry is enabled. The
            // notifications still fire either way, so a rejected pick makes the view re-read and
            // show the stored state again.
            set
            {
                if (Equals(CurrentState, value))
                {
                    return;
                }

                if (IsSelected && Item.IsEnterReadingEnabled)
                {
                    Item.CurrentState = value?.State;
                }

                OnPropertyChanged(nameof(IndicatorBackgroundColour));
                OnPropertyChanged(nameof(CurrentState));
            }
        }

        /// <summary>
        /// Always false when the indicator has multiple measurement points, whatever Item reports.
        /// </summary>
        public bool CurrentStateEnabled => Item?.CurrentStateEnabled == true && HasMultipleMeasurementPoints != true;

        public bool CurrentStateInAlarm => Item?.CurrentStateInAlarm == true;

        public bool CurrentStateNotInAlarm => Item?.CurrentStateNotInAlarm == true;

        /// <summary>
        /// Exactly one of EnterMeasurementPointsVisible and EnterReadingVisible can be true,
        /// depending on HasMultipleMeasurementPoints. Both are false when entry is disabled or Item
        /// is null.
        /// </summary>
        public bool EnterMeasurementPointsVisible => HasMultipleMeasurementPoints == true ? Item?.IsEnterReadingEnabled == true : false;

        public bool EnterReadingVisible => HasMultipleMeasurementPoints != true ? Item?.IsEnterReadingEnabled == true : false;

        public IFile File
        {
            get => _file;
            set
            {
                if (Equals(_file, value))
                {
                    return;
                }

                _file = value;
                OnPropertyChanged(nameof(File));
            }
        }

        /// <summary>
        /// Follows the same pattern as ValueCollected: the write goes through only when the card is
        /// selected and entry is enabled, but the notification is raised either way.
        /// </summary>
        public bool? Fixed
        {
            get => Item?.Fixed;
            set
            {
                if (Fixed == value)
                {
                    return;
                }

                if (IsSelected && Item?.IsEnterReadingEnabled == true)
                {
                    Item.Fixed = value;
                }

                OnPropertyChanged(nameof(Fixed));
            }
        }

        /// <summary>
        /// The check sheet is read only after both earlier conditions pass. At that point
        /// CurrentCheckSheet must be non-null.
        /// </summary>
        public bool FluidSampleVisible => Item?.IndicatorToRead?.SupportsFluidSample == true && Item?.CurrentState?.IncludeFluidSampleInformation == true && !CurrentCheckSheet.CreatedLocally;

        /// <summary>
        /// Never null in practice, because the ?? false turns a missing Item or indicator into
        /// false.
        /// </summary>
        public bool? HasMultipleMeasurementPoints => Item?.IndicatorToRead?.HasMultipleMeasurementPoints ?? false;

        public double? HighLimit => Item?.HighLimit;

        public IImageManager ImageManager
        {
            get => _imageManager;
            set
            {
                if (Equals(_imageManager, value))
                {
                    return;
                }

                _imageManager = value;
                OnPropertyChanged(nameof(ImageManager));
            }
        }

        /// <summary>
        /// Uses the normal background only when ReasonForLowerReadingValid is true and the note
        /// rule holds. The rule holds when there is no state, the state needs no collector's note,
        /// or a non-blank note exists. For example, a valid reason with a state that needs a note
        /// and a Notes value of "  " gives the alert colour. A null validity also gives the alert
        /// colour.
        /// </summary>
        public Color IndicatorBackgroundColour
        {
            get
            {
                if (ReasonForLowerReadingValid == true && (CurrentState == null || CurrentState?.State?.CollectorsNoteMandatory != true ||
                    CurrentState?.State?.CollectorsNoteMandatory == true && !string.IsNullOrWhiteSpace(Notes)))
                {
                    return UserSettings.CurrentTheme.BackgroundColour;
                }

                return UserSettings.CurrentTheme.BackgroundAlertColour;
            }
        }

        /// <summary>
        /// In the populated case, this list is built from IndicatorStateMap.Values, so it includes
        /// the sentinel's page model. When the indicator has no states, it is an empty list.
        /// </summary>
        public IList<IndicatorStatePageModel> IndicatorStates
        {
            get => _indicatorStates;
            private set
            {
                if (Equals(_indicatorStates, value))
                {
                    return;
                }

                _indicatorStates = value;
                OnPropertyChanged(nameof(IndicatorStates));
            }
        }

        /// <summary>
        /// CurrentState and IndicatorBackgroundColour both resolve through this map, so replacing
        /// it re-raises them.
        /// </summary>
        public Dictionary<IndicatorState, IndicatorStatePageModel> IndicatorStateMap
        {
            get => _indicatorStateMap;
            private set
            {
                if (Equals(_indicatorStateMap, value))
                {
                    return;
                }

                _indicatorStateMap = value;
                OnPropertyChanged(nameof(CurrentState));
                OnPropertyChanged(nameof(IndicatorBackgroundColour));
                OnPropertyChanged(nameof(IndicatorStateMap));
            }
        }

        public bool? IsCumulative => Item?.IsCumulative;

        /// <summary>
        /// Reads false when Item is null. Setting it then changes nothing, but the notifications
        /// are still raised.
        /// </summary>
        public bool IsSelected
        {
            get => Item != null && Item.IsSelected;
            set
            {
                if (IsSelected == value)
                {
                    return;
                }

                if (Item != null)
                {
                    Item.IsSelected = value;
                }

                OnPropertyChanged(nameof(BorderColour));
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// True once either a numeric value or a state has been entered on Item.
        /// </summary>
        public bool IsStateOrValueNotDefault => ValueCollected.HasValue || Item?.CurrentState != null;

        public bool IsVariableMeasurementPointsType => Item?.IndicatorToRead?.MeasurementPointsType == Indicator.MeasurementPointType.evVariable;

        /// <summary>
        /// Swaps the wrapped reading and raises a notification for every property that reads it.
        /// Event subscriptions are made in Initialize and not here. They stay on the reading that
        /// was current when Initialize ran.
        /// </summary>
        public IndicatorReading Item
        {
            get => _item;
            set
            {
                if (Equals(_item, value))
                {
                    return;
                }

                _item = value;
                OnPropertyChanged(nameof(AssetUnavailable));
                OnPropertyChanged(nameof(DataEntryAllowed));
                OnPropertyChanged(nameof(CurrentMeterReading));
                OnPropertyChanged(nameof(CurrentState));
                OnPropertyChanged(nameof(IndicatorBackgroundColour));
                OnPropertyChanged(nameof(CurrentStateEnabled));
                OnPropertyChanged(nameof(CurrentStateInAlarm));
                OnPropertyChanged(nameof(CurrentStateNotInAlarm));
                OnPropertyChanged(nameof(EnterMeasurementPointsVisible));
                OnPropertyChanged(nameof(EnterReadingVisible));
                OnPropertyChanged(nameof(Fixed));
                OnPropertyChanged(nameof(FluidSampleVisible));
                OnPropertyChanged(nameof(HasMultipleMeasurementPoints));
                OnPropertyChanged(nameof(ValueCollectedEnabled));
                OnPropertyChanged(nameof(ValueCollectedVisible));
                OnPropertyChanged(nameof(HighLimit));
                OnPropertyChanged(nameof(IsCumulative));
                OnPropertyChanged(nameof(CumulativeCollected));
                OnPropertyChanged(nameof(NonCumulativeCollected));
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(BorderColour));
                OnPropertyChanged(nameof(IsStateOrValueNotDefault));
                OnPropertyChanged(nameof(IsVariableMeasurementPointsType));
                OnPropertyChanged(nameof(LimitExceeded));
                OnPropertyChanged(nameof(LowLimit));
                OnPropertyChanged(nameof(LowerCumulativeReading));
                OnPropertyChanged(nameof(MostRecentReadingInAlarm));
                OnPropertyChanged(nameof(NoteInstructionsVisible));
                OnPropertyChanged(nameof(Notes));
                OnPropertyChanged(nameof(NumberOfMeasurementPoints));
                OnPropertyChanged(nameof(Photos));
                OnPropertyChanged(nameof(ReadingEntered));
                OnPropertyChanged(nameof(ReadingName));
                OnPropertyChanged(nameof(PhotoPrefix));
                OnPropertyChanged(nameof(ReasonForLowerReading));
                OnPropertyChanged(nameof(ReasonForLowerReadingIcon));
                OnPropertyChanged(nameof(ReasonForLowerReadingValid));
                OnPropertyChanged(nameof(Sequence));
                OnPropertyChanged(nameof(UniversalID));
                OnPropertyChanged(nameof(UnitOfMeasure));
                OnPropertyChanged(nameof(ValidReasonsForLowerReading));
                OnPropertyChanged(nameof(ValueCollected));
                OnPropertyChanged(nameof(Item));
            }
        }

        /// <summary>
        /// Set from the base LabelTextSetColour in Initialize, on relevant Item changes and on
        /// theme changes.
        /// </summary>
        public Color? LabelTextColour
        {
            get => _labelTextColour;
            set
            {
                if (_labelTextColour == value)
                {
                    return;
                }

                _labelTextColour = value;
                OnPropertyChanged(nameof(LabelTextColour));
            }
        }

        public Color? LabelColour
        {
            get => _labelColour;
            set
            {
                if (_labelColour == value)
                {
                    return;
                }

                _labelColour = value;
                OnPropertyChanged(nameof(LabelColour));
            }
        }

        /// <summary>
        /// Unlike the entry properties, this write goes to Item without a selection check. It is
        /// recomputed from the limits in Initialize and in OnItemPropertyChanged.
        /// </summary>
        public bool? LimitExceeded
        {
            get => Item?.LimitExceeded;
            set
            {
                if (LimitExceeded == value)
                {
                    return;
                }

                if (Item != null)
                {
                    Item.LimitExceeded = value;
                }

                OnPropertyChanged(nameof(LimitExceeded));
            }
        }

        /// <summary>
        /// Stays null until SetupPreviousReadings has at least one chart entry.
        /// PreviousReadingChangeModeVisible depends on it, so that property is re-raised here.
        /// </summary>
        public LineChart LineChart
        {
            get => _lineChart;
            set
            {
                if (Equals(_lineChart, value))
                {
                    return;
                }

                _lineChart = value;
                OnPropertyChanged(nameof(PreviousReadingChangeModeVisible));
                OnPropertyChanged(nameof(LineChart));
            }
        }

        public double? LowLimit => Item?.LowLimit;

        public bool? LowerCumulativeReading => Item?.LowerCumulativeReading;

        /// <summary>
        /// Replacing the collection object does not dispose the page models in it. Cleanup disposes
        /// them before it replaces the collection.
        /// </summary>
        public ObservableRangeCollection<MeasurementPointReadingPageModel> MeasurementPointReadings
        {
            get => _measurementPointReadings;
            set
            {
                if (Equals(_measurementPointReadings, value))
                {
                    return;
                }
                
                _measurementPointReadings = value;
                OnPropertyChanged(nameof(MeasurementPointReadings));
            }
        }

        public ObservableRangeCollection<MeasurementPointReadingPageModel> MeasurementPointReadingsToShow
        {
            get => _measurementPointReadingsToShow;
            set
            {
                if (Equals(_measurementPointReadingsToShow, value))
                {
                    return;
                }

                _measurementPointReadingsToShow = value;
                OnPropertyChanged(nameof(MeasurementPointReadingsToShow));
            }
        }

        public IMedia Media
        {
            get => _media;
            set
            {
                if (Equals(_media, value))
                {
                    return;
                }

                _media = value;
                OnPropertyChanged(nameof(Media));
            }
        }

        /// <summary>
        /// Looks at the indicator's most recent stored reading, not at the reading being entered
        /// now.
        /// </summary>
        public bool MostRecentReadingInAlarm => Item?.IndicatorToRead?.MostRecentReading?.CurrentStateInAlarm == true;

        public bool NonCumulativeCollected => IsStateOrValueNotDefault && IsCumulative == false;

        /// <summary>
        /// Item is dereferenced without a null check here, so Item must be set.
        /// </summary>
        public bool? NoteInstructionsVisible => Item.CurrentState?.CollectorsNoteMandatory == true;

        /// <summary>
        /// Compared ordinally, so a change in case alone counts as a change.
        /// IndicatorBackgroundColour is re-raised because a blank or filled note can switch it.
        /// </summary>
        public string Notes
        {
            get => Item?.Notes;
            set
            {
                if (string.Equals(Notes, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Item != null)
                {
                    Item.Notes = value;
                }

                OnPropertyChanged(nameof(IndicatorBackgroundColour));
                OnPropertyChanged(nameof(Notes));
            }
        }

        public int? NumberOfMeasurementPoints => Item?.NumberOfMeasurementPoints;

        /// <summary>
        /// Supplied through Initialize from the init data. It is kept separately from this model's
        /// own CoreMethods.
        /// </summary>
        protected IPageModelCoreMethods ParentCoreMethods
        {
            get => _parentCoreMethods;
            private set
            {
                if (Equals(_parentCoreMethods, value))
                {
                    return;
                }

                _parentCoreMethods = value;
                OnPropertyChanged(nameof(ParentCoreMethods));
            }
        }

        /// <summary>
        /// Written only in single-screen mode, from CalculateProgressBarPercent, when a tracked
        /// Item property changes.
        /// </summary>
        public float? Percentage
        {
            get => _percentage;
            set
            {
                if (_percentage == value)
                {
                    return;
                }

                _percentage = value;
                OnPropertyChanged(nameof(Percentage));
            }
        }

        public Color PercentageColour
        {
            get => _percentageColour;
            set
            {
                if (_percentageColour == value)
                {
                    return;
                }

                _percentageColour = value;
                OnPropertyChanged(nameof(PercentageColour));
            }
        }

        /// <summary>
        /// Turns the sheet's MinPercent from a 0–100 percentage into a fraction, for example 75
        /// becomes 0.75. A null MinPercent gives 0, so any non-null Percentage meets the minimum.
        /// CurrentCheckSheet must be non-null.
        /// </summary>
        public double PercentMinimum => CurrentCheckSheet.MinPercent.HasValue ? (CurrentCheckSheet.MinPercent.Value / 100d) : 0;

        public IPermissionChecker Permissions
        {
            get => _permissions;
            set
            {
                if (Equals(_permissions, value))
                {
                    return;
                }

                _permissions = value;
                OnPropertyChanged(nameof(Permissions));
            }
        }

        /// <summary>
        /// Mirrors ReadingName, and the Item setter raises both.
        /// </summary>
        public string PhotoPrefix => ReadingName;

        /// <summary>
        /// Item must be non-null. Assigning a new collection leaves the CollectionChanged
        /// subscription on the collection that was present at Initialize.
        /// </summary>
        public ObservableCollection<Image> Photos
        {
            get => Item.Photos;
            set
            {
                if (Equals(Photos, value))
                {
                    return;
                }

                Item.Photos = value;
                OnPropertyChanged(nameof(Photos));
            }
        }

        /// <summary>
        /// Picks one of two icon glyphs depending on whether the list or the graph is showing.
        /// PreviousReadingEntriesVisible re-raises it.
        /// </summary>
        public string PreviousReadingButtonIcon => PreviousReadingEntriesVisible
? "\uF643" : "\uF870";

        public List<ChartEntry> PreviousReadingChartEntries
        {
            get => _previousReadingChartEntries;
            set
            {
                if (Equals(_previousReadingChartEntries, value))
                {
                    return;
                }

                _previousReadingChartEntries = value;
                OnPropertyChanged(nameof(PreviousReadingChartEntries));
            }
        }

        /// <summary>
        /// The view offers the list/graph toggle only when a chart exists.
        /// </summary>
        public bool PreviousReadingChangeModeVisible => LineChart != null;

        public IAsyncCommand PreviousReadingChangeViewModeCommand { get; }

        /// <summary>
        /// Also re-raises the button icon and the graph visibility, since both are derived from
        /// this flag.
        /// </summary>
        public bool PreviousReadingEntriesVisible
        {
            get => _previousReadingEntriesVisible;
            set
            {
                if (_previousReadingEntriesVisible == value)
                {
                    return;
                }

                _previousReadingEntriesVisible = value;
                OnPropertyChanged(nameof(PreviousReadingButtonIcon));
                OnPropertyChanged(nameof(PreviousReadingGraphVisible));
                OnPropertyChanged(nameof(PreviousReadingEntriesVisible));
            }
        }

        /// <summary>
        /// Always the exact opposite of PreviousReadingEntriesVisible, so the list and the graph
        /// are never shown together.
        /// </summary>
        public bool PreviousReadingGraphVisible => !PreviousReadingEntriesVisible;

        public ObservableRangeCollection<PreviousReadingPageModel> PreviousReadingsToShow
        {
            get => _previousReadingsToShow;
            set
            {
                if (Equals(_previousReadingsToShow, value))
                {
                    return;
                }

                _previousReadingsToShow = value;
                OnPropertyChanged(nameof(PreviousReadingsToShow));
            }
        }

        /// <summary>
        /// Filled once by SetupPreviousReadings through AddRange on this same list instance.
        /// </summary>
        public List<PreviousReadingPageModel> PreviousReadings
        {
            get => _previousReadings;
            set
            {
                if (Equals(_previousReadings, value))
                {
                    return;
                }

                _previousReadings = value;
                OnPropertyChanged(nameof(PreviousReadings));
            }
        }

        public bool? ReadingEntered => Item?.ReadingEntered;

        public string ReadingName => Item?.IndicatorToRead?.IndicatorName;

        /// <summary>
        /// The write is gated on selection and enabled entry, like the other entry properties. The
        /// notification is raised regardless.
        /// </summary>
        public IndicatorReading.LowerReadingReason? ReasonForLowerReading
        {
            get => Item?.ReasonForLowerReading;
            set
            {
                if (ReasonForLowerReading == value)
                {
                    return;
                }

                if (IsSelected && Item?.IsEnterReadingEnabled == true)
                {
                    Item.ReasonForLowerReading = value;
                }

                OnPropertyChanged(nameof(ReasonForLowerReading));
            }
}

        /// <summary>
        /// Builds a new FontImageSource on every read, taking its colour from the current theme. It
        /// uses the red icon colour when the reason is not valid, which includes a null Item, and
        /// the green one otherwise. OnItemPropertyChanged re-raises it.
        /// </summary>
        public FontImageSource ReasonForLowerReadingIcon => Item?.ReasonForLowerReadingValid != true ?
                        new FontImageSource
                        {
                            FontFamily = "FontAwesomeSolid",
                            Glyph = "\uf071",
                            Color = UserSettings.CurrentTheme.BodyRedIconColour
                        }
                        :
                        new FontImageSource
                        {
                            FontFamily = "FontAwesomeSolid",
                            Glyph = "\uf00c",
                            Color = UserSettings.CurrentTheme.BodyGreenIconColour
                        };

        /// <summary>
        /// Null when Item is null, which IndicatorBackgroundColour treats as not valid.
        /// </summary>
        public bool? ReasonForLowerReadingValid => Item?.ReasonForLowerReadingValid;

        /// <summary>
        /// Zero-based position of this card, distinct from Item.Sequence. SequenceFormatted shows
        /// it plus one.
        /// </summary>
        public int? ReliableSequence
        {
            get => _reliableSequence;
            set
            {
                if (_reliableSequence == value)
                {
                    return;
                }

                _reliableSequence = value;
                OnPropertyChanged(nameof(SequenceFormatted));
                OnPropertyChanged(nameof(ReliableSequence));
            }
        }

        /// <summary>
        /// The stored sequence from Item. Display numbering uses ReliableSequence instead.
        /// </summary>
        public int? Sequence => Item?.Sequence;

        public IServerFlags ServerFlags { get; }

        public Settings Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value))
                {
                    return;
                }

                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Fills the resource format with a one-based index and the total. For example,
        /// ReliableSequence 2 with SequenceTotal 10 passes 3 and 10. A null ReliableSequence passes
        /// 1, and a null total passes 0.
        /// </summary>
        public string SequenceFormatted
        {
            get => string.Format(CultureInfo.CurrentCulture, Resources.ChecksheetIndicatorIndex, ReliableSequence != null ? ReliableSequence.Value + 1 : 1, SequenceTotal.GetValueOrDefault());
        }

        /// <summary>
        /// Comes from initData.Total in Initialize. SequenceFormatted is re-raised because it
        /// embeds this value.
        /// </summary>
        public int? SequenceTotal
        {
            get => _sequenceTotal;
            set
            {
                if (_sequenceTotal == value)
                {
                    return;
                }

                _sequenceTotal = value;
                OnPropertyChanged(nameof(SequenceFormatted));
                OnPropertyChanged(nameof(SequenceTotal));
            }
        }

        public Color? StackLayoutBackgroundColour
        {
            get => _stackLayoutBackgroundColour;
            set
            {
                if (_stackLayoutBackgroundColour == value)
                {
                    return;
                }

                _stackLayoutBackgroundColour = value;
                OnPropertyChanged(nameof(StackLayoutBackgroundColour));
            }
        }

        public Guid? UniversalID => Item?.UniversalID;

        public string UnitOfMeasure => Item?.IndicatorToRead?.UnitOfMeasure;

        /// <summary>
        /// Null when Item is null, not an empty sequence.
        /// </summary>
        public IEnumerable<IndicatorReading.LowerReadingReason> ValidReasonsForLowerReading => Item?.ValidReasonsForLowerReading;

        /// <summary>
        /// The value is stored only when the card is selected and entry is enabled. The derived
        /// collected flags are re-raised with it.
        /// </summary>
        public double? ValueCollected
        {
            get => Item?.ValueCollected;
            set
            {
                if (ValueCollected == value)
                {
                    return;
                }

                if (IsSelected && Item?.IsEnterReadingEnabled == true)
                {
                    Item.ValueCollected = value;
                }

                OnPropertyChanged(nameof(IsStateOrValueNotDefault));
                OnPropertyChanged(nameof(CumulativeCollected));
                OnPropertyChanged(nameof(NonCumulativeCollected));
                OnPropertyChanged(nameof(ValueCollected));
            }
        }

        /// <summary>
        /// Typed bool? but never null. It is false whenever the indicator has multiple measurement
        /// points.
        /// </summary>
        public bool? ValueCollectedEnabled => Item?.ValueCollectedEnabled == true && HasMultipleMeasurementPoints != true;

        /// <summary>
        /// Follows the same multiple-point rule as ValueCollectedEnabled: hidden whenever the
        /// indicator has multiple measurement points, even if Item reports it visible.
        /// </summary>
        public bool? ValueCollectedVisible => Item?.ValueCollectedVisible == true && HasMultipleMeasurementPoints != true;

        #endregion Properties

        #region Methods

        /// <summary>
        /// The order of steps matters. Item and CoreMethods must be set before the Setup methods,
        /// which read Item and pass CoreMethods to the child page models. A null initData throws
        /// InvalidOperationException.
        /// </summary>
        public override void Initialize(IndicatorReadingInformation initData)
        {
            if (initData == null)
            {
                throw new InvalidOperationException(Gallenex.Mobile.Core.Resources.InitBasePageModelError);
            }

            Item = initData.Reading;
            CurrentCheckSheet = initData.Checksheet;
            CoreMethods = initData.CoreMethods;
            ParentCoreMethods = initData.ParentCoreMethods;

            if (UserSettings != null)
            {
                // Built once with the theme colour that is current now. OnUserSettingsChanged does
                // not rebuild it when the theme changes.
                AlarmIconSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeRegular",
                    Glyph = "冷",
                    Color = UserSettings.CurrentTheme.BodyRedIconColour,
                    Size = 30
                };
                UserSettings.PropertyChanged += OnUserSettingsChanged;
            }

            if (Item != null)
            {
                // When Item is non-null, its Photos must also be non-null, because the
                // subscription below is made without a check.
                Item.PropertyChanged += OnItemPropertyChanged;
                Item.Photos.CollectionChanged += CollectionChanged;
            }

            // The state map is built before anything else needs CurrentState. Measurement points
            // and previous readings follow, and both read Item.IndicatorToRead.
            SetupIndicatorStates();
            SetupMeasurementPointReadings();
            SetupPreviousReadings();

            SequenceTotal = initData.Total;

            // ColourItem and the three colour methods come from the base class. They are applied
            // only when an indicator is present.
            if (Item?.IndicatorToRead != null)
            {
                ColourItem = this;
                StackLayoutBackgroundColour = StackLayoutSetColour();
                LabelTextColour = LabelTextSetColour();
                LabelColour = LabelSetColour();
            }

            if (PreviousPageModel is IndicatorDetailPageModel ipm)
            {
                // Lifted comparisons are false when either side is null. For example, value 12
                // with limits 5 and 10 gives true, while a null value gives false. If Item is
                // null, the write is dropped and LimitExceeded reads back null.
                LimitExceeded = ValueCollected < LowLimit || ValueCollected > HighLimit;

                if (LimitExceeded == true)
                {
                    ipm.ErrorMessage = Resources.LimitExceededWarning;
                }
                else if (ipm.ErrorMessage == Resources.LimitExceededWarning && LimitExceeded == false)
                {
                    ipm.ErrorMessage = "";
                }
            }

            if (Item != null)
            {
                // Cleared after all the setup writes, such as LimitExceeded above, so the reading
                // starts this page unchanged.
                Item.IsChanged = false;
            }
        }

        /// <summary>
        /// Runs only when previous readings exist and the shown list is still empty, which keeps a
        /// second call from adding duplicates. A chart is built only for numeric or cumulative
        /// indicators with at least two readings.
        /// </summary>
        private void SetupPreviousReadings()
        {
            if (Item?.IndicatorToRead?.PreviousReadings != null && Item.IndicatorToRead.PreviousReadings.Any() &&
                PreviousReadingsToShow.Count == 0)
            {
                if ((PreviousReadingChartEntries == null || !PreviousReadingChartEntries.Any()) &&
                    Item.IndicatorToRead.PreviousReadings.Count > 1)
                {
                    if (Item.IndicatorToRead.TypeOfValueMeasured == Indicator.MeasurementValueType.Numeric ||
                        Item.IndicatorToRead.TypeOfValueMeasured == Indicator.MeasurementValueType.Cumulative)
                    {
                        // Entries follow the stored order, and readings with a null value are
                        // skipped. For example, three readings with the middle value null give two
                        // entries.
                        for (int counter = 0; counter < Item.IndicatorToRead.PreviousReadings.Count; counter++)
                        {
                            var value = Item.IndicatorToRead.PreviousReadings[counter].ValueCollected;

                            if (value != null)
                            {
                                // The label is the collection time in the short "g" format.
                                // Without a time, it is the one-based position, such as "2".
                                var newChartEntry = new ChartEntry((float)value.Value)
                                {
                                    Color = SKColor.Parse("#008BE1"),
                                    Label = Item.IndicatorToRead.PreviousReadings[counter].DateAndTimeCollected?.ToString("g", CultureInfo.CurrentCulture) ?? $"{counter + 1}",
                                    ValueLabel = value.ToString(),
                                    ValueLabelColor = SKColors.Black
                                };

                                PreviousReadingChartEntries?.Add(newChartEntry);
                            }
                        }
                    }
                }

                // Created only once. Later runs reuse the existing chart.
                if (PreviousReadingChartEntries?.Any() == true && LineChart == null)
                {
                    LineChart = new LineChart()
                    {
                        Entries = PreviousReadingChartEntries,
                        LabelOrientation = Orientation.Horizontal,
                        ValueLabelOrientation = Orientation.Horizontal,
                        LabelColor = SKColors.Black,
                        LabelTextSize = 20,
                        LineMode = LineMode.Straight
                    };
                }

                // Wraps each stored reading and sorts newest first. Readings with a null
                // DateAndTimeCollected sort as the smallest value, so they end up last.
                IEnumerable<PreviousReadingPageModel> sortedReadings = Item.IndicatorToRead.PreviousReadings.Select(r => new PreviousReadingPageModel(LoginProvider, SQL, Trace, UsageTimer, Platform, UserSettings, IOC)
                {
                    Item = r,
                    PreviousPageModel = this,
                    CoreMethods = CoreMethods
                }).OrderByDescending(x => x?.Item?.DateAndTimeCollected);

                PreviousReadings.AddRange(sortedReadings);
                // A separate collection for binding, so refreshes can replace it without touching
                // PreviousReadings.
                PreviousReadingsToShow = new ObservableRangeCollection<PreviousReadingPageModel>(PreviousReadings);
            }
        }

        /// <summary>
        /// Sorts the readings by Sequence and numbers them 0, 1, 2… in that order, so gaps in
        /// Sequence disappear. For example, Sequences 5, 2 and 9 become ReliableSequence 1, 0 and
        /// 2. Item.IndicatorToRead must be non-null here.
        /// </summary>
        private void SetupMeasurementPointReadings()
        {
            if (Item?.MeasurementPointReadings != null && Item.MeasurementPointReadings.Count > 0)
            {
                int count = 0;
                foreach (MeasurementPointReading mmpReading in Item.MeasurementPointReadings.OrderBy(x => x.Sequence))
                {
                    // Each child receives this model as its parent, plus the shared services and
                    // the current CoreMethods.
                    var newMmpReading = new MeasurementPointReadingPageModel(LoginProvider, SQL, Trace, UsageTimer, Platform, UserSettings, ServerFlags, IOC, Media, Permissions, mmpReading, this, CoreMethods, ImageManager, File, Settings)
                    {
                        ReliableSequence = count,
                        UnitOfMeasure = Item.IndicatorToRead.UnitOfMeasure
                    };

                    count++;
                    // Appends to the existing collection instead of replacing it.
                    MeasurementPointReadings.Add(newMmpReading);
                }

                // Builds the bound copy in ReliableSequence order, the same order RefreshMMPToShow
                // uses later.
                MeasurementPointReadingsToShow = new ObservableRangeCollection<MeasurementPointReadingPageModel>(MeasurementPointReadings.OrderBy(x => x.ReliableSequence));
            }
        }

        private void SetupIndicatorStates()
        {
            if (Item?.IndicatorToRead?.IndicatorStates != null)
            {
                // The capacity leaves room for every state plus the sentinel. The sentinel maps to
                // a page model built from null.
                IndicatorStateMap = new Dictionary<IndicatorState, IndicatorStatePageModel>(Item.IndicatorToRead.IndicatorStates.Count + 1)
                                {
                                    {_nullIndicatorState, new IndicatorStatePageModel(null) }
                                };

                // States are added in Sequence order. A state already present as a key would make
                // Dictionary.Add throw ArgumentException.
                Item.IndicatorToRead.IndicatorStates.OrderBy(x => x.Sequence).ForEach(state =>
                {
                    IndicatorStateMap.Add(state, new IndicatorStatePageModel(state));
                });

                IndicatorStates = IndicatorStateMap.Values.ToList();
            }
            else
            {
                // With no state list, only the sentinel exists, so CurrentState still resolves
                // while IndicatorStates stays empty.
                IndicatorStateMap = new Dictionary<IndicatorState, IndicatorStatePageModel>
                                {
                                    {_nullIndicatorState, new IndicatorStatePageModel(null) }
                                };

                IndicatorStates = new List<IndicatorStatePageModel>(0);
            }
        }

        /// <summary>
        /// Matches Item's raised names against this class's property names via nameof. This works
        /// because the names are the same on both types. Names that match no case are ignored.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ValueCollected):
                case nameof(CurrentState):
                case nameof(Fixed):
                case nameof(ReasonForLowerReading):
                case nameof(LowerCumulativeReading):
                    // Re-raises the incoming name, then every property derived from entry data.
                    // The extra notification on Item uses a name that matches no case here, so
                    // re-entering this handler stops at once.
                    OnPropertyChanged(e.PropertyName);
                    Item.RaisePropertyChanged("IconConverterData");
                    OnPropertyChanged(nameof(ReasonForLowerReadingIcon));
                    OnPropertyChanged(nameof(CumulativeCollected));
                    OnPropertyChanged(nameof(NonCumulativeCollected));
                    OnPropertyChanged(nameof(CurrentStateInAlarm));
                    OnPropertyChanged(nameof(NoteInstructionsVisible));
                    OnPropertyChanged(nameof(LimitExceeded));
                    OnPropertyChanged(nameof(FluidSampleVisible));

                    if (PreviousPageModel is IndicatorDetailPageModel ipm)
                    {
                        // Uses the same limit rule as Initialize: null operands compare false, and
                        // only the parent's exact limit warning is cleared.
                        LimitExceeded = ValueCollected < LowLimit || ValueCollected > HighLimit;

                        if (LimitExceeded == true)
                        {
                            ipm.ErrorMessage = Resources.LimitExceededWarning;
                        }
                        else if (ipm.ErrorMessage == Resources.LimitExceededWarning && LimitExceeded == false)
                        {
                            ipm.ErrorMessage = "";
                        }
                    }

                    StackLayoutBackgroundColour = StackLayoutSetColour();
                    LabelTextColour = LabelTextSetColour();
                    LabelColour = LabelSetColour();

                    // Progress is tracked only in single-screen mode with a check sheet. For
                    // example, Percentage 0.8 against MinPercent 75 (0.75) gives the good colour.
                    // A null Percentage compares false and gives the alert colour.
                    if (CurrentCheckSheet != null && UserSettings.UseSingleScreen)
                    {
                        Percentage = CalculateProgressBarPercent(CurrentCheckSheet);
                        PercentageColour = (double?)Percentage >= PercentMinimum ? UserSettings.CurrentTheme.GoodColourPrimary : UserSettings.CurrentTheme.AlertColourPrimary;
                    }
                    break;

                case nameof(IsSelected):
                    OnPropertyChanged(nameof(BorderColour));
                    break;

                // These flags decide which entry area is visible, so both visibility properties
                // are re-raised.
                case nameof(Item.IsEnterReadingEnabled):
                case nameof(Item.DataEntryAllowed):
                case nameof(Item.AssetUnavailable):
                case nameof(HasMultipleMeasurementPoints):
                    OnPropertyChanged(nameof(EnterReadingVisible));
                    OnPropertyChanged(nameof(EnterMeasurementPointsVisible));
                    OnPropertyChanged(nameof(AssetUnavailable));
                    break;
            }
        }

        /// <summary>
        /// Only a theme change recolours the card. Other settings changes are ignored.
        /// </summary>
        private void OnUserSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UserSettings.CurrentTheme))
            {
                StackLayoutBackgroundColour = StackLayoutSetColour();
                LabelTextColour = LabelTextSetColour();
                LabelColour = LabelSetColour();
            }
        }

        /// <summary>
        /// Setting null first, then a new sorted copy, makes bindings drop and rebuild the list.
        /// The explicit notification after the setter's own adds one more refresh.
        /// </summary>
        public void RefreshMMPToShow()
        {
            MeasurementPointReadingsToShow = null;
            MeasurementPointReadingsToShow = new ObservableRangeCollection<MeasurementPointReadingPageModel>(MeasurementPointReadings.OrderBy(x => x.ReliableSequence));
            OnPropertyChanged(nameof(MeasurementPointReadingsToShow));
        }

        /// <summary>
        /// Unlike ChangeViewMode, this re-sorts newest first instead of copying the existing order.
        /// </summary>
        public void RefreshPreviousReadingsToShow()
        {
            PreviousReadingsToShow = null;
            PreviousReadingsToShow = new ObservableRangeCollection<PreviousReadingPageModel>(PreviousReadings.OrderByDescending(x => x?.Item?.DateAndTimeCollected));
            OnPropertyChanged(nameof(PreviousReadingsToShow));
        }

        /// <summary>
        /// Any add, remove or replace in the photo collection re-raises Photos.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Photos));
        }

        public override void OnPageWasPopped(object sender, EventArgs e)
        {
            base.OnPageWasPopped(sender, e);
            // Runs after the base handling for the popped page.
            Cleanup();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(true);

            // Cleanup runs only on the disposing path, not when disposing is false.
            if (disposing)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// A second call finds empty collections and skips those steps. Removing a handler that is
        /// not attached has no effect.
        /// </summary>
        private void Cleanup()
        {
            #region Event Handlers

            if (Item != null)
            {
                Item.PropertyChanged -= OnItemPropertyChanged;

                if (Item.Photos != null)
                {
                    Item.Photos.CollectionChanged -= CollectionChanged;
                }
            }

            if (UserSettings != null)
            {
                UserSettings.PropertyChanged -= OnUserSettingsChanged;
            }

            if (MeasurementPointReadings != null && MeasurementPointReadings.Count > 0)
            {
                foreach (MeasurementPointReadingPageModel mmp in MeasurementPointReadings)
                {
                    if (mmp.Item != null)
                    {
                        // Each child's handler is detached from its own Item before that child is
                        // disposed.
                        mmp.Item.PropertyChanged -= mmp.OnItemPropertyChanged;
                    }
                }

                MeasurementPointReadings.ForEach(mmp => mmp.Dispose());
                // Replacing both collections means neither can still hold a disposed page model.
                MeasurementPointReadings = new ObservableRangeCollection<MeasurementPointReadingPageModel>();
                MeasurementPointReadingsToShow = new ObservableRangeCollection<MeasurementPointReadingPageModel>();
            }

            if (PreviousReadingsToShow != null && PreviousReadingsToShow.Count > 0)
            {
                // Only the shown list's page models are disposed here. PreviousReadings keeps its
                // entries.
                PreviousReadingsToShow.ForEach(pr => pr.Dispose());
                PreviousReadingsToShow = new ObservableRangeCollection<PreviousReadingPageModel>();
            }

            if (IndicatorStates != null && IndicatorStates.Count > 0)
            {
                IndicatorStates = new List<IndicatorStatePageModel>(0);
            }

            if (IndicatorStateMap != null && IndicatorStateMap.Count > 0)
            {
                // Reset to just the sentinel, so CurrentState still resolves after cleanup instead
                // of failing on a missing map.
                IndicatorStateMap = new Dictionary<IndicatorState, IndicatorStatePageModel>
                                {
                                    {_nullIndicatorState, new IndicatorStatePageModel(null) }
                                };
            }
            #endregion Event Handlers
        }

        #endregion Methods
    }
}

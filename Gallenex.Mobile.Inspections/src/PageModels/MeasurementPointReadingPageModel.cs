/*
 * Presents one measurement point reading of an indicator reading page model (Parent) for editing.
 * It wraps a MeasurementPointReading (Item) in properties that raise change notifications. The
 * setters for State, Fixed, ValueCollected and ReasonForLowerReading write to the model only while
 * Parent.IsSelected is true. Indicator states are looked up in a dictionary of state page models
 * that includes a sentinel entry for "no state". Handlers on Item and its Photos re-raise
 * notifications, forward changes to Parent.Item and recompute colours, and Cleanup detaches them
 * when the page is popped or disposed. Commands open the notes, photo and rename pages, take or
 * pick photos and then save the check sheet, and remove the point with renumbering and database
 * deletion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using static Gallenex.Mobile.Inspections.Model.Indicator;
using static Gallenex.Mobile.Inspections.Model.IndicatorReading;
using FreshMvvm;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public sealed class MeasurementPointReadingPageModel : ReadingColourPageModel<object, MeasurementPointReading>, IReadingPageModel, IPhotoItemPageModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Stands in for a null State, since a Dictionary key cannot be null; being static, the
		/// same sentinel key is shared by every instance.
		/// </summary>
		private static readonly IndicatorState _nullIndicatorState = new IndicatorState { UniversalID = Guid.NewGuid() };
		/// <summary>
		/// When IsCumulative is null, both this and NonCumulativeCollected are false even if a
		/// value or state was entered.
		/// </summary>
		public bool CumulativeCollected => IsStateOrValueNotDefault && IsCumulative == true;
		public IndicatorStatePageModel CurrentState
		{
			get
			{
				// The map is empty after Cleanup, so this rebuilds it with only the sentinel; from
				// then on every State resolves to the "no state" page model.
				if (IndicatorStateMap == null || IndicatorStateMap.Count < 1)
				{
					IndicatorStateMap = new Dictionary<IndicatorState, IndicatorStatePageModel>
					{
						{_nullIndicatorState, new IndicatorStatePageModel(null)}
					};
					IndicatorStates = new List<IndicatorStatePageModel>(0);
				}

				if (Item?.State == null)
				{
					return IndicatorStateMap[_nullIndicatorState];
				}

				// A State that is not a key in the map falls back to the sentinel page model, so
				// once the map exists this getter returns a page model and never null.
				return IndicatorStateMap.TryGetValue(Item.State, out var ps) ? IndicatorStateMap[Item.State] : IndicatorStateMap[_nullIndicatorState];
			}
			set
			{
				// Assigning the page model already resolved for Item.State does nothing and raises
				// no notifications.
				if (Equals(CurrentState, value))
				{
					return;
				}

				// ReSharper disable once PossibleNullReferenceException
				if (Parent?.IsSelected == true)
				{
					// The sentinel page model carries a null State, so choosing it (or assigning
					// null) clears Item.State. The alarm and entered properties are notified even
					// when Parent is not selected and nothing was written.
					Item.State = value?.State;
					if (Parent?.Item?.ReadingEnteredMMP == true)
					{
						Parent.Item.UpdateEntryInfo();
					}
				}

				OnPropertyChanged(nameof(CurrentStateInAlarm));
				OnPropertyChanged(nameof(CurrentStateNotInAlarm));
				OnPropertyChanged(nameof(ReadingEntered));
				OnPropertyChanged(nameof(CurrentState));
			}
		}

		double? _currentMeterReading;
		public double? CurrentMeterReading
		{
			get => _currentMeterReading;
			set
			{
				if (Nullable.Equals(_currentMeterReading, value))
				{
					return;
				}

				_currentMeterReading = value;
				OnPropertyChanged(nameof(CurrentMeterReading));
			}
		}

		public CheckSheet CurrentCheckSheet => Parent?.CurrentCheckSheet;

		/// <summary>
		/// HasMultipleMeasurementPoints is always true here, so this follows
		/// Parent.Item.CurrentStateEnabled alone.
		/// </summary>
		public bool CurrentStateEnabled => Parent.Item.CurrentStateEnabled && HasMultipleMeasurementPoints == true;

		public bool CurrentStateInAlarm
		{
			get
			{
				if (CurrentState?.State != null)
				{
					if (CurrentState.State.Alarm != null)
					{
						return CurrentState.State.Alarm.Value;
					}
				}

				return false;
			}
		}

		public bool CurrentStateNotInAlarm
		{
			// No entry gives false; an entry whose state has no alarm gives true; an entry in an
			// alarm state gives true only once Fixed is true. For example, an alarm state with
			// Fixed null gives false.
			get
			{
				if (ReadingEntered == true)
				{
					if (CurrentStateInAlarm)
					{
						return Fixed == true;
					}

					return true;
				}
				return false;
			}
		}

		public bool EnterMeasurementPointsVisible => Parent?.Item?.IsEnterReadingEnabled == true;

		public bool Expanded
		{
			get
			{
				if (IndicatorDetailPageModel.CardsLayout?.MeasurementPointsLayout != null)
				{
					// The per-point layout flag is keyed by ReliableSequence, so ReliableSequence
					// must be set before this is read while a layout exists.
					return IndicatorDetailPageModel.CardsLayout.MeasurementPointsLayout[ReliableSequence.Value];
				}
				return false;
			}
			set
			{
				if (Expanded == value)
				{
					return;
				}

				// Without a layout the value is not stored, yet the notification is still raised
				// and the getter keeps returning false.
				if (IndicatorDetailPageModel.CardsLayout?.MeasurementPointsLayout != null)
				{
					IndicatorDetailPageModel.CardsLayout.MeasurementPointsLayout[ReliableSequence.Value] = value;
				}
				OnPropertyChanged(nameof(Expanded));
			}
		}

		public IFile File { get; }

		public bool? Fixed
		{
			get => Item.Fixed;
			set
			{
				if (Nullable.Equals(Fixed, value))
				{
					return;
				}

				// Fixed is written only while Parent is selected; the getter reads Item directly,
				// so it needs a non-null Item.
				if (Parent.IsSelected)
				{
					Item.Fixed = value;
				}
				OnPropertyChanged(nameof(CurrentStateNotInAlarm));
				OnPropertyChanged(nameof(Fixed));
			}
		}

		/// <summary>
		/// This is a constant, so every "== true" check against it in this class passes.
		/// </summary>
		public bool? HasMultipleMeasurementPoints => true;

		public double? HighLimit => Parent.HighLimit;

		public IImageManager ImageManager { get; }

		private Dictionary<IndicatorState, IndicatorStatePageModel> _indicatorStateMap;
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
				// CurrentState and the properties built on it are resolved through this map, so
				// replacing the map re-raises them.
				OnPropertyChanged(nameof(CurrentState));
				OnPropertyChanged(nameof(CurrentStateInAlarm));
				OnPropertyChanged(nameof(CurrentStateNotInAlarm));
				OnPropertyChanged(nameof(ReadingEntered));
				OnPropertyChanged(nameof(IndicatorStateMap));
			}
		}

		private IList<IndicatorStatePageModel> _indicatorStates;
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

		public bool? IsCumulative => Parent.IsCumulative;
		/// <summary>
		/// This reads Item.State directly, unlike ReadingEntered, so a State missing from the map
		/// still counts here.
		/// </summary>
		public bool IsStateOrValueNotDefault => ValueCollected.HasValue || Item?.State != null;
		public bool IsVariableMeasurementPointsType => Parent?.Item?.IndicatorToRead?.MeasurementPointsType == MeasurementPointType.evVariable;

		private MeasurementPointReading _item;
		/// <summary>
		/// Replacing the reading re-raises every property derived from it, because the view binds
		/// to those wrappers and not to Item. Event handlers attached in the constructor move from
		/// the replaced reading to the new one.
		/// </summary>
		public MeasurementPointReading Item
		{
			get => _item;
			set
			{
				if (Equals(_item, value))
				{
					return;
				}
				// In the constructor _item is still null when the first reading is assigned, so
				// this branch is skipped there and the handlers are attached after Parent is set.
				if (_item != null && value != null)
				{
					_item.PropertyChanged -= OnItemPropertyChanged;
					_item.Photos.CollectionChanged -= CollectionChanged;
					value.PropertyChanged += OnItemPropertyChanged;
					value.Photos.CollectionChanged += CollectionChanged;
				}
				_item = value;
				OnPropertyChanged(nameof(CurrentState));
				OnPropertyChanged(nameof(CurrentStateInAlarm));
				OnPropertyChanged(nameof(CurrentStateNotInAlarm));
				OnPropertyChanged(nameof(ReadingEntered));
				OnPropertyChanged(nameof(Fixed));
				OnPropertyChanged(nameof(IsStateOrValueNotDefault));
				OnPropertyChanged(nameof(CumulativeCollected));
				OnPropertyChanged(nameof(NonCumulativeCollected));
				OnPropertyChanged(nameof(LimitExceeded));
				OnPropertyChanged(nameof(Photos));
				OnPropertyChanged(nameof(Notes));
				OnPropertyChanged(nameof(ReadingName));
				OnPropertyChanged(nameof(PhotoPrefix));
				OnPropertyChanged(nameof(Sequence));
				OnPropertyChanged(nameof(UniversalID));
				OnPropertyChanged(nameof(ValueCollected));
				OnPropertyChanged(nameof(Item));
			}
		}



		Color? _labelTextColour;

		public Color? LabelTextColour
		{
			get =>_labelTextColour;
			set
			{
				if (Nullable.Equals(_labelTextColour, value))
				{
					return;
				}

				_labelTextColour = value;
				OnPropertyChanged(nameof(LabelTextColour));
			}
		}

		Color? _labelColour;

		public Color? LabelColour
		{
			get => _labelColour;
			set
			{
				if (Nullable.Equals(_labelColour, value))
				{
					return;
				}
				_labelColour = value;
				OnPropertyChanged(nameof(LabelColour));
			}
		}
	
		public bool? LimitExceeded
		{
			get => Item?.LimitExceeded;
			set
			{
				if (Nullable.Equals(LimitExceeded, value))
				{
					return;
				}

				// LimitExceeded and Notes changes are dropped when there is no reading but are still
				// notified.
				if (Item != null)
				{
					Item.LimitExceeded = value;
				}
				OnPropertyChanged(nameof(LimitExceeded));
			}
		}

		public double? LowLimit => Parent.LowLimit;

		bool? _lowerCumulativeReading;
		public bool? LowerCumulativeReading
		{
			get => _lowerCumulativeReading;
			set
			{
				if (Nullable.Equals(_lowerCumulativeReading, value))
				{
					return;
				}

				_lowerCumulativeReading = value;
				OnPropertyChanged(nameof(LowerCumulativeReading));
			}
		}

		private IMedia _media;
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

		private IPermissionChecker _permissions;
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

		public ObservableCollection<Model.Image> Photos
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
		/// Evaluates to null when ServerFlags is null.
		/// </summary>
		public bool? SupportsMultipleMeasurementPointPhotos => ServerFlags?.SupportsMultipleMeasurementPointPhotos;

		public MeasurementPointType? MeasurementPointsType => Parent.Item.IndicatorToRead.MeasurementPointsType;

		public bool NonCumulativeCollected => IsStateOrValueNotDefault && IsCumulative == false;

		public string Notes
		{
			get => Item?.Notes;
			set
			{
				if (string.Equals(Notes, value))
				{
					return;
				}

				if (Item != null)
				{
					Item.Notes = value;
				}
				OnPropertyChanged(nameof(Notes));
			}
		}

		public int? NumberOfMeasurementPoints => Parent.NumberOfMeasurementPoints;

		public BaseIndicatorReadingPageModel Parent { get; }

		/// <summary>
		/// This uses the resolved page model's State, which is null for the sentinel, so only a
		/// value or a state found in the map counts as entered.
		/// </summary>
		public bool? ReadingEntered => ValueCollected.HasValue || CurrentState.State != null;

		public string ReadingName => Item.MeasurementPointName;

		public LowerReadingReason? ReasonForLowerReading
		{
			// The reason is stored on Parent.Item, so every measurement point of the same parent
			// reads and writes one shared value.
			get => Parent.Item.ReasonForLowerReading;
			set
			{
				if (Nullable.Equals(ReasonForLowerReading, value))
				{
					return;
				}

				if (Parent.IsSelected)
				{
					Parent.Item.ReasonForLowerReading = value;
				}

				OnPropertyChanged(nameof(ReasonForLowerReading));
			}
		}

		public bool? ReasonForLowerReadingValid => Parent?.Item?.ReasonForLowerReadingValid;

		public int? Sequence => Item.Sequence;

		int? _reliableSequence;
		/// <summary>
		/// This is the layout position used by Expanded, decremented by RemoveMeasurementPoint on
		/// the points after a removed one. A change re-raises Expanded because the layout key has
		/// moved.
		/// </summary>
		public int? ReliableSequence
		{
			get => _reliableSequence;
		    // ReSharper disable once PropertyChangedEventWithoutPropertySpecifiedAnywhere
			set
			{
				if (Nullable.Equals(_reliableSequence, value))
				{
					return;
				}

				_reliableSequence = value;
				OnPropertyChanged(nameof(Expanded));
				OnPropertyChanged(nameof(ReliableSequence));
			}
		}

		private Settings _settings;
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

		Color? _stackLayoutBackgroundColour;
		public Color? StackLayoutBackgroundColour
		{
			get => _stackLayoutBackgroundColour;
			set
			{
				if (Nullable.Equals(_stackLayoutBackgroundColour, value))
				{
					return;
				}

				_stackLayoutBackgroundColour = value;
				OnPropertyChanged(nameof(StackLayoutBackgroundColour));
			}
		}

		public Guid? UniversalID => Item.UniversalID;

		private string _unitOfMeasure;
		public string UnitOfMeasure
		{
			get => _unitOfMeasure;
			set
			{
				if (string.Equals(_unitOfMeasure, value))
				{
					return;
				}

				_unitOfMeasure = value;
				OnPropertyChanged(nameof(UnitOfMeasure));
			}
		}	 
		public IEnumerable<LowerReadingReason> ValidReasonsForLowerReading => Parent.ValidReasonsForLowerReading;

		public double? ValueCollected 
		{
			get => Item?.ValueCollected;
			set
			{
				if (Nullable.Equals(ValueCollected, value))
				{
					return;
				}
				if (Parent?.IsSelected == true)
				{
					// The state is derived from the new value before the value is stored. It is
					// skipped while the reading is loading or the indicator is rule based. A null
					// value, or an indicator without states, sets CurrentState to null, which
					// clears Item.State. Otherwise the first page model whose Matches accepts the
					// value is used. IndicatorStates also holds the sentinel's page model.
					if (!Item.Loading && Parent.Item.IndicatorToRead.TypeOfValueMeasured != MeasurementValueType.RuleBased) 
					{
						CurrentState = !value.HasValue || Parent.Item.IndicatorToRead.IndicatorStates == null ? null : IndicatorStates.FirstOrDefault(state => state.Matches(value.Value));
					}

					Item.ValueCollected = value;

	
					// UpdateEntryInfo runs after Item.ValueCollected is assigned, so it sees the
					// new value.
					if (Parent.Item.ReadingEnteredMMP)
					{
						Parent.Item.UpdateEntryInfo();
					}
				}
				OnPropertyChanged(nameof(IsStateOrValueNotDefault));
				OnPropertyChanged(nameof(CumulativeCollected));
				OnPropertyChanged(nameof(NonCumulativeCollected));
				OnPropertyChanged(nameof(ReadingEntered));
				OnPropertyChanged(nameof(CurrentStateNotInAlarm));
				OnPropertyChanged(nameof(ValueCollected));

			}
		}

		/// <summary>
		/// Like ValueCollectedVisible below, this reduces to the Parent.Item flag because
		/// HasMultipleMeasurementPoints is always true.
		/// </summary>
		public bool? ValueCollectedEnabled => Parent.Item.ValueCollectedEnabled && HasMultipleMeasurementPoints == true;

		public bool? ValueCollectedVisible => Parent.Item.ValueCollectedVisible && HasMultipleMeasurementPoints == true;

		public IAsyncCommand MeasurementPointReadingNotesClickedCommand { get; }

		public IAsyncCommand DeleteMeasurementPointClickedCommand { get; }

		public IAsyncCommand EditMeasurementPointClickedCommand { get; }

		public IAsyncCommand MeasurementPointTakePhotoClickedCommand { get; }

		public IAsyncCommand MeasurementPointViewPhotoClickedCommand { get; }

		public IAsyncCommand MeasurementPointPickPhotoClickedCommand { get; }

		public IServerFlags ServerFlags { get; }

		public FontImageSource ReasonForLowerReadingIcon => null;

		public string PhotoPrefix => ReadingName;

		public MeasurementPointReadingPageModel(
		ILoginProvider loginProvider,
		ISQLiteInstance db,
		IEventTrace trace,
		IUsageTimer usageTimer,
		IPlatform platform,
		IUserSettings userSettings,
		IServerFlags serverFlags,
		IIOC ioc,
		IMedia media,
		IPermissionChecker permissions,
		MeasurementPointReading reading,
		BaseIndicatorReadingPageModel parent,
		IPageModelCoreMethods coreMethods,
		IImageManager imageManager,
		IFile file,
		Settings settings
	) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
		{
			CoreMethods = coreMethods;
			// Item is assigned before Parent, so notifications raised by the Item setter here run
			// while Parent is still null.
			Item = reading;
			Parent = parent;
			Media = media;
			Permissions = permissions;
			ServerFlags = serverFlags;
			File = file;
			ImageManager = imageManager;
			Settings = settings;
			MeasurementPointReadingNotesClickedCommand = AddCommand(PushNotesPageModel, nameof(MeasurementPointReadingNotesClickedCommand), null);
			DeleteMeasurementPointClickedCommand = AddCommand(RemoveMeasurementPoint, nameof(DeleteMeasurementPointClickedCommand), null);
			EditMeasurementPointClickedCommand = AddCommand(EditMeasurementPointAsync, nameof(EditMeasurementPointClickedCommand), null);
			MeasurementPointTakePhotoClickedCommand = AddCommand(MeasurementPointTakePhotoAsync, nameof(MeasurementPointTakePhotoClickedCommand), null);
			MeasurementPointViewPhotoClickedCommand = AddCommand(MeasurementPointViewPhotoAsync, nameof(MeasurementPointViewPhotoClickedCommand), null);
			MeasurementPointPickPhotoClickedCommand = AddCommand(MeasurementPointPickPhotoAsync, nameof(MeasurementPointPickPhotoClickedCommand), null);

			// Attached here because the Item setter only moves handlers from an old reading to a
			// new one and there is no old reading yet.
			if (Item != null)
			{
				Item.PropertyChanged += OnItemPropertyChanged;
				Item.Photos.CollectionChanged += CollectionChanged;
			}

			if (Parent?.Item?.IndicatorToRead?.IndicatorStates != null)
			{
				// The capacity is the state count plus one for the sentinel. A duplicate state in
				// the indicator's list makes Add throw ArgumentException.
				IndicatorStateMap = new Dictionary<IndicatorState, IndicatorStatePageModel>(Parent.Item.IndicatorToRead.IndicatorStates.Count + 1) {{_nullIndicatorState, new IndicatorStatePageModel(null)}};
				Parent.Item.IndicatorToRead.IndicatorStates.ForEach(state =>
				{
					IndicatorStateMap.Add(state, new IndicatorStatePageModel(state));
				});
				// The list is built from the map's values, so it contains the sentinel's page
				// model as well as one page model per indicator state.
				IndicatorStates = IndicatorStateMap.Values.ToList();
			}
			else
			{
				IndicatorStateMap = new Dictionary<IndicatorState, IndicatorStatePageModel>
				{
					{ _nullIndicatorState, new IndicatorStatePageModel(null) }
				};
				IndicatorStates = new List<IndicatorStatePageModel>(0);
			}

			ColourItem = this;
			// The three colours are computed only after ColourItem refers to this instance;
			// OnItemPropertyChanged recomputes them later.
			StackLayoutBackgroundColour = StackLayoutSetColour();
			LabelTextColour = LabelTextSetColour();
			LabelColour = LabelSetColour();
			Item.IsChanged = false;
		}

		public async Task MeasurementPointViewPhotoAsync()
		{
			await this.PushPageModel<PhotoListPageModel, IPhotoItemPageModel>(this);
		}

		public async Task MeasurementPointTakePhotoAsync()
		{
			// The whole current check sheet is saved after the photo command returns, using the
			// server flags and the user's maximum photo size.
			await Media.TakePhoto(Permissions, CoreMethods, this, Platform, Trace, File);
			await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, CurrentCheckSheet, Settings?.CurrentEmployee, ImageManager, UserSettings?.MaximumPhotoSize, File, Trace);
		}

		public async Task MeasurementPointPickPhotoAsync()
		{
			await Media.PickPhoto(Permissions, CoreMethods, this, Platform, Trace, File);
			await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, CurrentCheckSheet, Settings?.CurrentEmployee, ImageManager, UserSettings?.MaximumPhotoSize, File, Trace);
		}

		public async Task PushNotesPageModel()
		{
			await this.PushPageModel<NotesPageModel, NotesInformation>(new NotesInformation(this));
		}

		private async Task EditMeasurementPointAsync()
		{
			// A deferred LINQ query over the selected reading's point names; it is enumerated
			// whenever the text input consumes it, so it reflects the list at that time.
			var takenNames = Parent.CurrentCheckSheet.SelectedReading.MeasurementPointReadings.Select(x => x.MeasurementPointName);
			var information = TextInputInformation.EditNameInformation(Item.MeasurementPointName, async name =>
				{
					// The new name is assigned on a thread-pool thread through Task.Run, so the
					// MeasurementPointName change handler runs there too.
					await Task.Run(() => Item.MeasurementPointName = name);
				},
			takenNames);

			await PushPopupPageModel<TextInputPageModel, TextInputInformation>(information);
		}

		public async Task RemoveMeasurementPoint()
		{
			// The MeasurementPoint can be removed if it was not uploaded
			// It can be a new one that was manually added to the collection
			// Check if the uploadTransaction has a uploadTransaction to remove
			var idStr = Item.UniversalID.ToString();
			if (Item.IsNew)
			{
				// A new point may still have a queued upload; it is found by class name and by the
				// reading's UniversalID as a string, and the first match is removed.
				var uploadTransaction = (await SQL.GetPersistentTable<UploadTransaction>(x => x.ClassName == "MeasurementPointReading" && x.UniversalIDOfTheInstance == idStr)).FirstOrDefault();
				if (uploadTransaction != null)
				{
					await SQL.Remove<UploadTransaction>(uploadTransaction.UniversalID);
				}
			}

			await SQL.DeletePhotosFromDatabase(Item.Photos);

			//Removing Match in CheckSheetTable Photos
			foreach (var photo in Item.Photos.ToList())
			{
				Item.Photos?.Remove(photo);
				Parent.CurrentCheckSheet.SelectedReading.MeasurementPointReadings.FirstOrDefault(x => x.UniversalID == Item.UniversalID).Photos.Remove(photo);
			}

			if (Parent.Item.IndicatorToRead.MeasurementPoints != null)
			{
				var indMP = Parent.Item.IndicatorToRead.MeasurementPoints.FirstOrDefault(x => x.MeasurementPointName == ReadingName);
				if (indMP != null)
				{
					// Page models after the removed one shift down to close the gap. For example,
					// removing ReliableSequence 2 of 1 to 4 turns 3 and 4 into 2 and 3. This only
					// happens when the indicator defines a point with this name.
					var removedSequence = Parent.MeasurementPointReadings.FirstOrDefault(x => x.UniversalID == UniversalID).ReliableSequence;
					for (var i = 0; i < Parent.MeasurementPointReadings.Count; i++)
					{
						if (Parent.MeasurementPointReadings[i].ReliableSequence > removedSequence)
						{
							var mpr = Parent.MeasurementPointReadings[i];
							mpr.ReliableSequence = mpr.ReliableSequence - 1;
						}
					}
					Parent.Item.IndicatorToRead.MeasurementPoints.Remove(indMP);
				}
			}

			// Remove the clicked on MeasurementPoint from the Parent MpReadings list
			// and renumber the MeasurementPoint sequences
			
			var origSequence = Parent.Item.MeasurementPointReadings.IndexOf(this.Item);
			if (origSequence + 1 < Parent.Item.MeasurementPointReadings.Count)
			{
				for (var i = origSequence + 1; i < Parent.Item.MeasurementPointReadings.Count; i++)
				{
					var measurementPointReading = Parent.Item.MeasurementPointReadings[i];
					measurementPointReading.Sequence = measurementPointReading.Sequence - 1;
				}
			}
			// The reading is removed from the model list, the check sheet's selected reading and
			// the parent's page model list before the parent refreshes the points it shows.
			Parent.Item.MeasurementPointReadings.Remove(this.Item);
			Parent.CurrentCheckSheet.SelectedReading.MeasurementPointReadings.Remove(this.Item);
			Parent.MeasurementPointReadings.Remove(Parent.MeasurementPointReadings.FirstOrDefault(x => x.UniversalID == UniversalID));
			Parent.RefreshMMPToShow();

			// Remove the removed MeasurementPoint from the cache
			await SQL.DeleteItemAndTransactionsAsync(Item, Parent.CurrentCheckSheet.UniversalID, Settings?.CurrentEmployee);
			await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, Parent.CurrentCheckSheet, Settings?.CurrentEmployee, ImageManager, UserSettings?.MaximumPhotoSize, File, Trace);
		}

		public void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// State, ValueCollected and Fixed have wrapper properties with the same names, so
			// e.PropertyName can be re-raised directly. The change is forwarded to Parent.Item,
			// and the colours are recomputed. Other property names are ignored.
			switch (e?.PropertyName)
			{
				case nameof(MeasurementPointReading.State):
				case nameof(MeasurementPointReading.ValueCollected):
				case nameof(MeasurementPointReading.Fixed):
					OnPropertyChanged(e.PropertyName);
					OnPropertyChanged(nameof(CurrentState));
					OnPropertyChanged(nameof(NonCumulativeCollected));
					OnPropertyChanged(nameof(CurrentStateInAlarm));
					Parent?.Item?.RaisePropertyChanged("CurrentState");
					Parent?.Item?.RaisePropertyChanged(e.PropertyName);
					StackLayoutBackgroundColour = StackLayoutSetColour();
					LabelTextColour = LabelTextSetColour();
					LabelColour = LabelSetColour();
					break;
				case nameof(MeasurementPointReading.MeasurementPointName):
					OnPropertyChanged(nameof(ReadingName));
					break;
			}
		}

		public override void ReverseInitialize(MeasurementPointReading returnedData)
		{
			// A null result from the popped page keeps the current reading.
			if (returnedData != null)
			{
				Item = returnedData;
			}
		}

		private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any add, remove or replace in Item's photo list re-raises Photos so bound views
			// reload it.
			OnPropertyChanged(nameof(Photos));
		}

		public override void OnPageWasPopped(object sender, EventArgs e)
		{
			base.OnPageWasPopped(sender, e);
			// Cleanup can run both here and on Dispose; removing a handler that is no longer
			// attached is a no-op, so a second call only resets the state collections again.
			Cleanup();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(true);
			if (disposing)
			{
				Cleanup();
			}
		}

		private void Cleanup()
		{
			Trace.TrackEvent<MeasurementPointReadingPageModel>("Disposing");
			if (Item != null)
			{
				Item.PropertyChanged -= OnItemPropertyChanged;
				if (Item.Photos != null)
				{
					Item.Photos.CollectionChanged -= CollectionChanged;
				}
			}
			// After this the CurrentState getter finds an empty map and rebuilds it with only the
			// sentinel entry.
			IndicatorStateMap = new Dictionary<IndicatorState, IndicatorStatePageModel>();
			IndicatorStates = new List<IndicatorStatePageModel>();
		}
	}
}

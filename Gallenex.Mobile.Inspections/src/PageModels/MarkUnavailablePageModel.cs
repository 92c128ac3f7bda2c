/*
 * Marks indicator readings as unavailable. It records the chosen asset operating condition, the
 * current employee and the UTC time, and clears any value, state, unit and lower cumulative
 * reading. The condition list comes from the current settings, and its first entry is preselected.
 * ApplyAdditionalWhereClauses narrows the candidate readings, and AppliesToReadingsAlreadyRead
 * decides whether readings that already have an entered value stay among them.
 */
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.PageModels
{
	public sealed class MarkUnavailablePageModel : BaseMarkAvailabilityPageModel
	{
		bool appliesToReadingsAlreadyRead = false;
		public bool AppliesToReadingsAlreadyRead
		{
			get { return this.appliesToReadingsAlreadyRead; }
			set
			{
				if (this.appliesToReadingsAlreadyRead == value) return;
				this.appliesToReadingsAlreadyRead = value;
				this.OnPropertyChanged();
			}
		}

		AssetOperatingCondition assetOperatingCondition;
		public AssetOperatingCondition AssetOperatingCondition
		{
			get { return this.assetOperatingCondition; }
			set
			{
				if (object.Equals(this.assetOperatingCondition, value)) return;
				this.assetOperatingCondition = value;
				this.OnPropertyChanged();
			}
		}

		IList<AssetOperatingCondition> assetOperatingConditionList;
		public IList<AssetOperatingCondition> AssetOperatingConditionList
		{
			get { return this.assetOperatingConditionList; }
			private set
			{
				if (object.Equals(this.assetOperatingConditionList, value)) return;
				this.assetOperatingConditionList = value;
				this.OnPropertyChanged();
			}
		}


		public MarkUnavailablePageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace,
													IUsageTimer usageTimer,
													IPlatform platform,
													IUserSettings userSettings,
													IIOC ioc,
													Model.Settings settings, IServerFlags serverFlags, IImageManager imageManager, IFile file)
						: base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, settings, serverFlags, imageManager, file)
		{
			// With no settings or no conditions, the list is empty and the selection becomes a
			// new, blank AssetOperatingCondition, so the selection is not null after construction.
			this.AssetOperatingConditionList = this.CurrentSettings?.AssetOperatingConditions ?? new List<AssetOperatingCondition>();

			this.AssetOperatingCondition = this.AssetOperatingConditionList.Count > 0 ? this.AssetOperatingConditionList.First() : new AssetOperatingCondition();
		}

		protected override IEnumerable<IndicatorReading> ApplyAdditionalWhereClauses(IEnumerable<IndicatorReading> readings)
		{
			// Readings already marked unavailable are dropped, and a null AssetUnavailable counts
			// as available. A null sequence is returned as null.
			readings = readings?.Where(r => r.AssetUnavailable != true);

			// The flag is read when this method runs, so changing it later does not alter a
			// sequence that has already been returned.
			if (this.AppliesToReadingsAlreadyRead == false)
			{
				readings = readings?.Where(r => r.ReadingEntered == false);
			}

			return readings;
		}

		protected override void ApplyToReading(IndicatorReading reading)
		{
			if (reading == null) return;

			this.Trace.TrackEvent<MarkUnavailablePageModel>("Mark Unavailable");
			reading.AssetUnavailable = true;
			reading.CurrentAssetOperatingCondition = this.AssetOperatingCondition;
			reading.CurrentState = null;
			reading.ValueCollected = null;

			reading.CollectedBy = this.CurrentSettings?.CurrentEmployee;
			reading.DateAndTimeCollected = DateTime.UtcNow;
			reading.UOMIdentifier = null;
			reading.LowerCumulativeReading = null;
			reading.AppliesTo = this.AppliesTo?.AppliesTo;

			// Records whether the mark was meant to cover readings that were already entered.
			reading.ReadingAlreadyEntered = AppliesToReadingsAlreadyRead;

			// The notification is raised on this page model under the name AssetUnavailable, not
			// on the reading.
			OnPropertyChanged(nameof(reading.AssetUnavailable));
		}
	}
}

/*
 * Marks an indicator reading as available again. ApplyToReading clears the unavailable flag, who
 * collected the reading and when, and its operating condition, and it restores the unit of measure
 * from the indicator being read.
 */
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using SQLiteNetExtensionsAsync.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.PageModels
{
	public sealed class MarkAvailablePageModel : BaseMarkAvailabilityPageModel
	{
		public MarkAvailablePageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace,
																	IUsageTimer usageTimer,
																	IPlatform platform,
																	IUserSettings userSettings,
																	IIOC ioc,
																	Model.Settings settings, IServerFlags serverFlags, IImageManager imageManager, IFile file)
								: base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, settings, serverFlags, imageManager, file)
		{
		}

		protected override void ApplyToReading(IndicatorReading reading)
		{
			// A null reading is ignored, and no event is tracked for it.
			if (reading == null) return;

			this.Trace.TrackEvent<MarkAvailablePageModel>("Mark Available");
			reading.AssetUnavailable = false;
			reading.CollectedBy = null;
			reading.DateAndTimeCollected = null;

			//Reset because we may have earlier changed it to lower because it was unavailable and then marked it available again.
			reading.UOMIdentifier = reading.IndicatorToRead?.UOMIdentifier;
			reading.CurrentAssetOperatingCondition = null;
			// AppliesTo here is the inherited selection, and its AppliesTo value is copied onto
			// the reading.
			reading.AppliesTo = AppliesTo.AppliesTo;
		}
	}
}

/*
 * Holds upload progress for display: a fraction in Progress with a whole-number percentage derived
 * from it, plus uploaded and total checksheet counts shown together as Status. On Initialize the
 * page model hands itself to the IUploadsChecksheets init data as its ProgressModel, so values
 * reach these properties through that object. Each setter returns early on an unchanged value and
 * otherwise also raises a change notice for the property derived from it.
 */
namespace Gallenex.Mobile.Inspections.PageModels
{
	using System;
    using System.Diagnostics.CodeAnalysis;
    using Gallenex.Mobile.Core.Interfaces;
    using Gallenex.Mobile.Core.Model;
    using Gallenex.Mobile.Core.PageModels;
    using Gallenex.Mobile.Inspections.Interfaces;
    using Gallenex.Mobile.Inspections.Model;
    using FreshMvvm;
    using Rg.Plugins.Popup.Contracts;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Progress Page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class ProgressPageModel : BaseInspectionsPageModel<IUploadsChecksheets, object>
    {
		private double progress;
		private int numberOfChecksheets;
		private int uploadedChecksheets;

		public ProgressPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
		{
		}

		public double Progress
		{
			get => this.progress;
			set
			{
				if (this.progress == value)
				{
					return;
				}

				this.progress = value;
				// ConvertedProgress has no field of its own, so it must be notified here or a
				// bound percentage would stay stale.
				this.OnPropertyChanged(nameof(ConvertedProgress));
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// The cast truncates: a Progress of 0.456 gives 45, not 46.
		/// </summary>
		public int ConvertedProgress => (int)(Progress * 100);

		public int NumberOfChecksheets
		{
			get => this.numberOfChecksheets;
			set
			{
				if (this.numberOfChecksheets == value)
				{
					return;
				}

				this.numberOfChecksheets = value;
				// Status reads both counts, so either count's setter notifies it.
				this.OnPropertyChanged(nameof(Status));
				this.OnPropertyChanged();
			}
		}

		public int UploadedChecksheets
		{
			get => this.uploadedChecksheets;
			set
			{
				if (this.uploadedChecksheets == value)
				{
					return;
				}

				this.uploadedChecksheets = value;
				this.OnPropertyChanged(nameof(Status));
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// For example, 3 uploaded of 10 gives "3/10".
		/// </summary>
		public string Status => this.UploadedChecksheets + "/" + this.NumberOfChecksheets;

		/// <inheritdoc />
		public override void Initialize(IUploadsChecksheets initData)
		{
			base.Initialize(initData);
			// This assignment gives the init data its ProgressModel reference to this instance.
			initData.ProgressModel = this;
		}
	}
}

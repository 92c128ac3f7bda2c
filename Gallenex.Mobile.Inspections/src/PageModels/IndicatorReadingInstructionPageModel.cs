/*
 * Shows an indicator reading's instructions as a flyout page. The master side is this page model,
 * and the detail side is an HTML viewer that DetailPageModelType and DetailPageInitData feed with
 * the reading's HTML instructions. Initialize takes the reading from the init data and marks the
 * page selected. ViewIsAppearingAsync fires an optional callback once the base appearing work is
 * done, and ViewIsDisappearingAsync saves the card layout for the signed-in employee.
 */
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using FreshMvvm;
using System;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.PageModels
{
	public class IndicatorReadingInstructionPageModel : BaseIndicatorReadingPageModel, IFlyoutPageModel
	{
		private Action viewAppearingCompleteCallback;
		/// <summary>
		/// Occurs when the view has finished appearing.
		/// </summary>
		public Action ViewAppearingCompleteCallback
		{
			get { return this.viewAppearingCompleteCallback; }
			set
			{
				// Skips both the assignment and the change notification when the same delegate is
				// set again.
				if (object.Equals(this.viewAppearingCompleteCallback, value)) return;
				this.viewAppearingCompleteCallback = value;
				this.OnPropertyChanged();
			}
		}
		public IAsyncCommand AddMeasurementPointClickedCommand { get; }
		public IndicatorReadingInstructionPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags, IIOC ioc, IMedia media, IPermissionChecker permissions, Model.Settings settings, IImageManager imageManager, IFile file)
										: base(loginProvider, db, trace, usageTimer, platform, userSettings, serverFlags, ioc, media, permissions, imageManager, file, settings)
		{
			this.AddMeasurementPointClickedCommand = this.AddCommand(this.AddMeasurementPointAsync, nameof(this.AddMeasurementPointClickedCommand));
		}

		public Type DetailPageModelType
		{
			get { return typeof(HtmlViewerPageModel); }
		}

		protected async Task AddMeasurementPointAsync()
		{
			await this.PushPageModel<AddMeasurementPointPageModel, BaseIndicatorReadingPageModel>(this, animate: true);
		}

		public object DetailPageInitData
		{
			// A null Item gives the viewer a null instruction body rather than throwing.
			get { return new HtmlViewerInformation(Resources.IndicatorReadingHtmlInstructions, this.Item?.HtmlInstructions); }
		}

		public override void Initialize(IndicatorReadingInformation initData)
		{
			base.Initialize(initData);

			// If init data is present but holds no Reading, the throw fires and names initData; a
			// null initData leaves Item and IsSelected untouched.
			if (initData != null)
			{
				this.Item = initData?.Reading ?? throw new ArgumentNullException(nameof(initData));
				this.IsSelected = true;
			}

			this.Title = Resources.IndicatorDetailPageTitle;
		}

		public override async Task ViewIsAppearingAsync()
		{
			await base.ViewIsAppearingAsync();
			this.ViewAppearingCompleteCallback?.Invoke();
		}

		protected override async Task ViewIsDisappearingAsync()
		{
			await base.ViewIsDisappearingAsync();

			// The layout is saved only when both it and a current employee exist, so it is always
			// stored under that employee's UniversalID.
			if (this.CardsLayout != null)
			{
				if (this.Settings?.CurrentEmployee != null)
				{
					this.CardsLayout.EmployeeID = this.Settings.CurrentEmployee.UniversalID;

					await this.SQL.InsertOrReplaceWithChildren(this.CardsLayout);
				}
			}
		}
	}
}

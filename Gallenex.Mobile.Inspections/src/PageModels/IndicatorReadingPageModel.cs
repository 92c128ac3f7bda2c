/*
 * Backs one indicator reading in a list and exposes the visibility flags and commands the view
 * binds to. AddCommand builds most of the commands from private handlers, and each handler pushes
 * another page model: text or HTML instructions, notes, adding a measurement point, or an NFC
 * read. The barcode command and the NFC result handler come from the caller. The handler is passed
 * on to the NFC read page, so the scanned data comes back through it.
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
using SQLite;
using System;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Inspections.PageModels
{
	public class IndicatorReadingPageModel : BaseIndicatorReadingPageModel,
																					 System.ComponentModel.INotifyPropertyChanged,
																					 IListItem<IndicatorReading>
	{
		public IAsyncCommand AddMeasurementPointClickedCommand { get; }
		public IAsyncCommand EditMeasurementPointClickedCommand { get; }
		public IAsyncCommand FormattedInstructionClickedCommand { get; }
		public IAsyncCommand GetLeftPreviousReadingCommand { get; }
		public IAsyncCommand GetRightPreviousReadingCommand { get; }
		public IAsyncCommand InstructionClickedCommand { get; }
		public IAsyncCommand ScanBarcodeCommand { get; }
		public IAsyncCommand ScanNFCCommand { get; }
		public IAsyncCommand EditNotesCommand { get; }
		/// <summary>
		/// Injected callback that processes an NFC read; ScanNFCAsync hands it to the read page as
		/// PostProcessFxn.
		/// </summary>
		public Func<NfcResult, Task> GetNFCData { get; }

		public Guid? ItemGuid
		{
			get { return this.Item?.UniversalID; }
		}

		public bool HtmlInstructionsVisible
		{
			get { return this.Item.HtmlInstructions != null; }
		}

		public bool IndicatorListTextInstructionsVisible
		{
			// Both list flags hide inline instructions while split screen is on, even when text or
			// HTML instructions exist.
			get { return this.Item.Instructions != null && !this.UserSettings.SplitScreenEnabled; }
		}
		public bool IndicatorListHtmlInstructionsVisible
		{
			get { return this.Item.HtmlInstructions != null && !this.UserSettings.SplitScreenEnabled; }
		}

		public bool ArrowsVisible
		{
			// The arrows appear only with two or more previous readings; with zero or one there is
			// nothing to step between.
			get { return this.PreviousReadings.Count > 1; }
		}

		public IndicatorReadingPageModel(ILoginProvider loginProvider, ISQLiteInstance db,
																		 IEventTrace trace,
																		 IUsageTimer usageTimer,
																		 IPlatform platform,
																		 IUserSettings userSettings,
																		 IServerFlags serverFlags,
																		 IIOC ioc,
																		 IMedia media,
																		 IPermissionChecker permissions,
																		 IAsyncCommand scanBarcodeCommand,
																		 Func<NfcResult, Task> getNFCData,
																		 IImageManager imageManager,
																		 IFile file,
																		 Model.Settings settings)
								: base(loginProvider, db, trace, usageTimer, platform, userSettings, serverFlags, ioc, media, permissions, imageManager, file, settings)
		{
			this.ScanBarcodeCommand = scanBarcodeCommand;
			this.GetNFCData = getNFCData;
			this.ScanNFCCommand = this.AddCommand(this.ScanNFCAsync, nameof(this.ScanNFCCommand));
			// The can-execute predicates disable each instruction command while Item has no
			// matching instructions, and they stay false when Item is null.
			this.InstructionClickedCommand = this.AddCommand(this.PushInstructionPage, nameof(this.InstructionClickedCommand), () => this.Item?.Instructions != null);
			this.FormattedInstructionClickedCommand = this.AddCommand(this.PushHtmlInstructionPage, nameof(this.FormattedInstructionClickedCommand), () => this.Item?.HtmlInstructions != null);
			this.AddMeasurementPointClickedCommand = this.AddCommand(this.AddMeasurementPointAsync, nameof(this.AddMeasurementPointClickedCommand));
			// Notes can always be edited, whatever the reading holds.
			this.EditNotesCommand = this.AddCommand(this.PushNotes, nameof(this.EditNotesCommand), () => true);
		}

		private async Task PushHtmlInstructionPage()
		{
			// Outside single-screen mode the instruction page is pushed through the parent's
			// navigation. CoreMethods is swapped for ParentCoreMethods during the push and put
			// back afterwards, and the previous page model records this one as its child. In
			// single-screen mode the HTML viewer is pushed directly with the same instructions.
			if (this.UserSettings.UseSingleScreen == false)
			{
				IPageModelCoreMethods tempCoreMethods = CoreMethods;
				CoreMethods = ParentCoreMethods;
				((IPageModel)this.PreviousPageModel).ChildPageModel = this;
				// At this point CoreMethods equals ParentCoreMethods, so the instruction page
				// receives the parent's navigation methods in both fields.
				var initData = new IndicatorReadingInformation(reading: Item, checksheet: CurrentCheckSheet,
																											 coreMethods: CoreMethods,
																											 parentCoreMethods: ParentCoreMethods);

				await this.PushPageModel<IndicatorReadingInstructionPageModel, IndicatorReadingInformation>(initData, animate: true);

				CoreMethods = tempCoreMethods;
			}
			else
			{
				await this.PushPageModel<HtmlViewerPageModel, HtmlViewerInformation>(
					new HtmlViewerInformation(Resources.IndicatorReadingHtmlInstructions, this.Item?.HtmlInstructions), animate: true);
			}
		}

		private async Task PushInstructionPage()
		{
			// Plain text instructions always open in the text viewer; only the child link on the
			// previous page model depends on the screen mode.
			if (this.UserSettings.UseSingleScreen == false)
			{
				((IPageModel)this.PreviousPageModel).ChildPageModel = this;
			}

			await this.PushPageModel<TextViewerPageModel, TextViewerInformation>(
				new TextViewerInformation(Resources.IndicatorReadingInstructions, this.Item?.Instructions), animate: true);
		}

		protected async Task PushNotes()
		{
			await this.PushPageModel<NotesPageModel, NotesInformation>(new NotesInformation(this), animate: true);
		}

		protected async Task AddMeasurementPointAsync()
		{
			await this.PushPageModel<AddMeasurementPointPageModel, BaseIndicatorReadingPageModel>(this, animate: true);
		}

		protected async Task ScanNFCAsync()
		{
			await this.PushPageModel<NfcReadPageModel, NfcReadPageModelData>(new NfcReadPageModelData()
			{
				PostProcessFxn = this.GetNFCData
			}, animate: true);
		}

		/// <summary>
		/// Explicit implementation so IListItem callers reach the same settings object this page
		/// model uses.
		/// </summary>
		IUserSettings IListItem<IndicatorReading>.UserSettings
		{
			get { return this.UserSettings; }
		}
	}
}

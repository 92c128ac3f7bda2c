/*
 * Backs a popup that shows release notes: the constructor reads the text once from IReleaseNotes
 * and builds a command that closes the popup through the IOC service. Text only raises a change
 * notice when the new string differs ordinally from the old one.
 */
namespace Gallenex.Mobile.Inspections.PageModels
{
    using System;
    using Gallenex.Mobile.Core;
    using Gallenex.Mobile.Core.Interfaces;
    using Gallenex.Mobile.Core.Model;
    using Gallenex.Mobile.Core.PageModels;
    using Gallenex.Mobile.Core.Services;
    using Gallenex.Mobile.Inspections.Interfaces;
    using FreshMvvm;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Release Notes Page.
    /// </summary>
    public class ReleaseNotesPageModel : BasePageModel<object, object>
    {
        private string text;

        /// <inheritdoc />
        public ReleaseNotesPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, IReleaseNotes releaseNotes) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            // A null IReleaseNotes leaves Text null rather than failing.
            this.Text = releaseNotes?.GetReleaseNotes();

            this.ClosePopupCommand = AddCommand(async () =>
            {
                // The popup is removed through the IOC service.
                await this.IOC.PopPopup();
            }, "ClosePopupCommand");
        }

        #region Properties

        public string Text
        {
            get => this.text;

            set
            {
                // The ordinal comparison treats text differing only in case as a change, and two
                // nulls as equal.
                if (string.Equals(this.text, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.text = value;
                this.OnPropertyChanged();
            }
        }

		#endregion

		#region ICommands

		/// <summary>
		/// Assigned once in the constructor, so bindings always see the same command instance.
		/// </summary>
		public IAsyncCommand ClosePopupCommand { get; }

        #endregion
    }
}

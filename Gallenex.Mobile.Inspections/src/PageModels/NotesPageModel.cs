namespace Gallenex.Mobile.Inspections.PageModels
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Gallenex.Mobile.Core.Interfaces;
    using Gallenex.Mobile.Inspections.Collections;
    using Gallenex.Mobile.Inspections.Interfaces;

    /// <summary>
    /// A PageModel class for the <see cref="Pages.NotesPage"/>.
    /// </summary>
    public sealed class NotesPageModel : BaseInspectionsPageModel<NotesInformation, object>
    {
        /// <summary>
        /// The backing field for <see cref="Reading"/>.
        /// </summary>
        IReadingPageModel reading;

        /// <summary>
        /// The backing field for <see cref="Photo"/>.
        /// </summary>
        Model.Image photo;

        /// <summary>
        /// Gets a <see cref="IReadingPageModel"/> containing information about the reading the page is for.
        /// </summary>
        public IReadingPageModel Reading
        {
            get
            {
                return this.reading;
            }

            set
            {
                // Equals compares by reference unless the reading type overrides it, so an equal
                // replacement raises no change.
                if (Equals(this.reading, value))
                {
                    return;
                }

                this.reading = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the image that's being edited.
        /// </summary>
        public Model.Image Photo
        {
            get
            {
                return this.photo;
            }

            set
            {
                if (Equals(this.photo, value))
                {
                    return;
                }

                this.photo = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// A command to exit the notes view.
        /// </summary>
        public IAsyncCommand ExitNotesCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotesPageModel"/> class.
        /// </summary>
        /// <param name="loginProvider">The login provider to use.</param>
        /// <param name="db">The database object to use.</param>
        /// <param name="trace">The event tracker to use.</param>
        /// <param name="usageTimer">Ticks when application is active.</param>
        /// <param name="platform">The platform interface to use.</param>
        /// <param name="userSettings">User settings to use.</param>
        /// <param name="ioc">The IOC interface to use.</param>
        public NotesPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            // Registers the exit handler under the command's own name so the base class can track
            // it by that key.
            this.ExitNotesCommand = this.AddCommand(this.ExitNotes, nameof(this.ExitNotesCommand));
        }

        /// <summary>
        /// Exits the notes page. Discards changes, but doesn't cancel the underlying inspection.
        /// </summary>
        /// <returns>A task to wait on.</returns>
        [SuppressMessage(
            "Major Code Smell",
            "S1172:Unused method parameters should be removed",
            Justification = "Cannot be synchronous.")]
        private async Task ExitNotes()
        {
            // Pops with no result, so the caller gets nothing back and edits on this page are not
            // returned.
            await this.PopPageModel(null);
        }

        /// <inheritdoc/>
        public override void Initialize(NotesInformation initData)
        {
            // Base initialisation runs first; initData is then read without a null check, so a
            // null argument fails here.
            base.Initialize(initData);
            this.Reading = initData.Reading;
            this.Photo = initData.Photo;
        }
    }
}

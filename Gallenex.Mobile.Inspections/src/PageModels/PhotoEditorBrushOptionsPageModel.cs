namespace Gallenex.Mobile.Inspections.PageModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Gallenex.Mobile.Core.Interfaces;
    using Gallenex.Mobile.Inspections.Collections;
    using Gallenex.Mobile.Inspections.Services;

    using SkiaSharp;
    using Xamarin.Forms;

    /// <summary>
    /// A PageModel class for the <see cref="Pages.PhotoEditorBrushOptionsPage"/>.
    /// </summary>
    public class PhotoEditorBrushOptionsPageModel : BaseInspectionsPageModel<PhotoEditorBrushOptionsInformation, object>
    {
        /// <summary>
        /// Backing field for the <see cref="Color"/> property.
        /// </summary>
        Color color;

        /// <summary>
        /// Backing field for the <see cref="Opacity"/> property.
        /// </summary>
        int opacity;

        /// <summary>
        /// Backing field for the <see cref="TextSize"/> property.
        /// </summary>
        int textSize;

        /// <summary>
        /// Backing field for the <see cref="StrokeWidth"/> property.
        /// </summary>
        int strokeWidth;

        /// <summary>
        /// Backing field for the <see cref="OriginalBrush"/> property.
        /// </summary>
        PhotoEditorBrush originalBrush;

        /// <summary>
        /// Backing field for the <see cref="SetBrush"/> property.
        /// </summary>
        Action<PhotoEditorBrush> setBrush;

        /// <summary>
        /// Gets the current color of the brush.
        /// </summary>
        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                if (this.color == value)
                {
                    return;
                }

                this.color = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the opacity of the brush.
        /// </summary>
        public int Opacity
        {
            get
            {
                return this.opacity;
            }

            set
            {
                if (this.opacity == value)
                {
                    return;
                }

                this.opacity = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the text size.
        /// </summary>
        public int TextSize
        {
            get
            {
                return this.textSize;
            }

            set
            {
                if (this.textSize == value)
                {
                    return;
                }

                this.textSize = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the stroke width.
        /// </summary>
        public int StrokeWidth
        {
            get
            {
                return this.strokeWidth;
            }

            set
            {
                if (this.strokeWidth == value)
                {
                    return;
                }

                this.strokeWidth = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the brush being edited.
        /// </summary>
        public PhotoEditorBrush OriginalBrush
        {
            get
            {
                return this.originalBrush;
            }

            set
            {
                if (Equals(this.originalBrush, value))
                {
                    return;
                }

                this.originalBrush = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets new brush action.
        /// This will be called when the brush is updated.
        /// </summary>
        public Action<PhotoEditorBrush> SetBrush
        {
            get
            {
                return this.setBrush;
            }

            set
            {
                if (Equals(this.setBrush, value))
                {
                    return;
                }

                this.setBrush = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a command to cancel brush changes.
        /// </summary>
        public IAsyncCommand CloseCommand { get; }

        /// <summary>
        /// Gets a command to save brush changes.
        /// </summary>
        public IAsyncCommand SaveCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoEditorBrushOptionsPageModel"/> class.
        /// </summary>
        /// <param name="loginProvider">The login provider to use.</param>
        /// <param name="db">The database object to use.</param>
        /// <param name="trace">The event tracker to use.</param>
        /// <param name="usageTimer">Ticks when application is active.</param>
        /// <param name="platform">The platform interface to use.</param>
        /// <param name="userSettings">User settings to use.</param>
        /// <param name="ioc">The IOC interface to use.</param>
        public PhotoEditorBrushOptionsPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            this.CloseCommand = this.AddCommand(this.Close, nameof(this.CloseCommand));
            this.SaveCommand = this.AddCommand(this.Save, nameof(this.SaveCommand));
        }

        /// <inheritdoc/>
        public override void Initialize(PhotoEditorBrushOptionsInformation initData)
        {
            base.Initialize(initData);
            // A missing brush or line paint leaves an empty colour, giving a transparent colour
            // and zero opacity.
            var paintColor = initData?.Brush?.LinePaint?.ColorF ?? SKColorF.Empty;
            this.Color = PhotoEditorBrushOptionsPageModel.ToFormsColor(paintColor);
            // Alpha from 0 to 1 is scaled to 0 to 255; for example 0.5 becomes 127 because the
            // cast truncates.
            this.Opacity = (int)(paintColor.Alpha * 255);
            // Defaults of 40 for text size and 10 for stroke width apply only when the brush or
            // paint is missing.
            this.TextSize = (int)(initData?.Brush?.TextPaint?.TextSize ?? 40);
            this.StrokeWidth = (int)(initData?.Brush?.LinePaint?.StrokeWidth ?? 10);
            this.OriginalBrush = initData?.Brush;
            this.SetBrush = initData?.SetBrush;

            // Checked after the fields are set, so a missing brush or callback still leaves the
            // defaults above in place before throwing.
            if (this.OriginalBrush == null || this.SetBrush == null)
            {
                throw new ArgumentNullException(nameof(initData));
            }
        }

        /// <summary>
        /// Closes the page.
        /// </summary>
        /// <returns>A task to wait on.</returns>
        [SuppressMessage(
            "Major Code Smell",
            "S1172:Unused method parameters should be removed",
            Justification = "Needs to be awaitable.")]
        private async Task Close()
        {
            await this.IOC.PopPopup();
        }

        /// <summary>
        /// Saves brush changes and closes the page.
        /// </summary>
        /// <returns>A task to wait on.</returns>
        private async Task Save()
        {
            // Opacity from 0 to 255 is turned back into an alpha from 0 to 1 and replaces the
            // alpha of the chosen colour; 255 gives 1.0.
            var newColor = PhotoEditorBrushOptionsPageModel
                .ToSKColorF(this.Color)
                .WithAlpha(this.Opacity / 255.0f);

            // The brush is changed in place, so the caller's object holds the new values even
            // before the callback runs.
            this.OriginalBrush.LinePaint.ColorF = newColor;
            this.OriginalBrush.TextPaint.ColorF = newColor;
            this.OriginalBrush.LinePaint.StrokeWidth = this.StrokeWidth;
            // Text outline width follows the text size; for example size 40 gives a stroke of 2.5.
            this.OriginalBrush.TextPaint.StrokeWidth = this.TextSize / 16.0f;
            this.OriginalBrush.TextPaint.TextSize = this.TextSize;
            // The callback lets the owner react to the change, such as assigning the brush back to
            // the editor.
            this.SetBrush.Invoke(this.OriginalBrush);

            await this.Close();
        }

        private static Color ToFormsColor(SKColorF c)
        {
            // Both colour types use channels from 0 to 1, so values copy across unchanged.
            return new Color(c.Red, c.Green, c.Blue, c.Alpha);
        }

        private static SKColorF ToSKColorF(Color c)
        {
            return new SKColorF((float)c.R, (float)c.G, (float)c.B, (float)c.A);
        }
    }
}

namespace Gallenex.Mobile.Inspections.PageModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Input;
    using Gallenex.Mobile.Core.Interfaces;
    using Gallenex.Mobile.Inspections.Collections;
    using Gallenex.Mobile.Inspections.Interfaces;
    using Gallenex.Mobile.Inspections.Services;
    using SkiaSharp;
    using TouchTracking;
    using Xamarin.Forms;

    /// <summary>
    /// A PageModel class for the <see cref="Pages.PhotoEditorPage"/>.
    /// </summary>
    public sealed class PhotoEditorPageModel : BaseInspectionsPageModel<Model.Image, object>
    {
        /// <summary>
        /// Backing field for <see cref="OriginalImage"/>.
        /// </summary>
        Model.Image originalImage;

        /// <summary>
        /// Backing field for <see cref="Editor"/>.
        /// </summary>
        IPhotoEditor editor;

        /// <summary>
        /// Backing field for <see cref="IsTextMode"/>.
        /// </summary>
        bool isTextMode;

        /// <summary>
        /// Backing field for <see cref="ImageScale"/>.
        /// </summary>
        float imageScale;

        /// <summary>
        /// Backing field for <see cref="PrevPanX"/>.
        /// </summary>
        float prevPanX;

        /// <summary>
        /// Backing field for <see cref="PrevPanY"/>.
        /// </summary>
        float prevPanY;

        /// <summary>
        /// Backing field for <see cref="CurrentPath"/>.
        /// </summary>
        SKPath currentPath;

        /// <summary>
        /// Gets the original photo edited by this instance.
        /// </summary>
        Model.Image OriginalImage
        {
            get
            {
                return this.originalImage;
            }

            set
            {
                if (Equals(this.originalImage, value))
                {
                    return;
                }

                this.originalImage = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a command to edit the selected brush's options.
        /// </summary>
        public IAsyncCommand EditBrushOptionsCommand { get; }

        /// <summary>
        /// Gets a command to selected the pen brush type.
        /// </summary>
        public new ICommand SelectPenCommand { get; }

        /// <summary>
        /// Gets a command to selected the highlighter brush type.
        /// </summary>
        public new ICommand SelectHighlighterCommand { get; }

        /// <summary>
        /// Gets a command to toggle between draw and text input mode.
        /// </summary>
        public new ICommand ToggleTextModeCommand { get; }

        /// <summary>
        /// Gets a command to undo the last set of operations.
        /// </summary>
        public new IAsyncCommand<ICanvasView> UndoCommand { get; }

        /// <summary>
        /// Gets a command to redo the set of operations undone by the last Undo command.
        /// </summary>
        public new IAsyncCommand<ICanvasView> RedoCommand { get; }

        /// <summary>
        /// Gets a command to save changes to the original image.
        /// </summary>
        public IAsyncCommand OkCommand { get; }

        /// <summary>
        /// Gets a command to cancel changes to the original image.
        /// </summary>
        public IAsyncCommand CancelCommand { get; }

        /// <summary>
        /// Gets the <see cref="IPhotoEditor"/> being used to handle edit operations.
        /// </summary>
        public IPhotoEditor Editor
        {
            get
            {
                return this.editor;
            }

            set
            {
                if (Equals(this.editor, value))
                {
                    return;
                }

                this.editor = value;
                // Both enabled flags are computed from the editor's lists, so a new editor must
                // refresh them.
                this.OnPropertyChanged(nameof(this.UndoEnabled));
                this.OnPropertyChanged(nameof(this.RedoEnabled));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether there are operations done that are available to be undone, such as drawing.
        /// </summary>
        public bool UndoEnabled => this.Editor.Operations.Count > 0;

        /// <summary>
        /// Whether there are operations undone that are available to be redone, such as drawing.
        /// </summary>
        public bool RedoEnabled => this.Editor.UndoneOperations.Count > 0;

        /// <summary>
        /// Whether the photo editor is set into text input mode.
        /// </summary>
        public bool IsTextMode
        {
            get
            {
                return this.isTextMode;
            }

            set
            {
                if (this.isTextMode == value)
                {
                    return;
                }

                this.isTextMode = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The scale of the image in the view, relative to the photo content's size.
        /// </summary>
        public float ImageScale
        {
            get
            {
                return this.imageScale;
            }

            set
            {
                if (this.imageScale == value)
                {
                    return;
                }

                this.imageScale = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The previous pan x value recorded on the photo editor.
        /// </summary>
        private float PrevPanX
        {
            get
            {
                return this.prevPanX;
            }

            set
            {
                if (this.prevPanX == value)
                {
                    return;
                }

                this.prevPanX = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The previous pan y value recorded on the photo editor.
        /// </summary>
        private float PrevPanY
        {
            get
            {
                return this.prevPanY;
            }

            set
            {
                if (this.prevPanY == value)
                {
                    return;
                }

                this.prevPanY = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The path currently being drawn on the photo.
        /// </summary>
        private SKPath CurrentPath
        {
            get
            {
                return this.currentPath;
            }

            set
            {
                if (Equals(this.currentPath, value))
                {
                    return;
                }

                this.currentPath = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoEditorPageModel"/> class.
        /// </summary>
        /// <param name="loginProvider">The login provider to use.</param>
        /// <param name="db">The database object to use.</param>
        /// <param name="trace">The event tracker to use.</param>
        /// <param name="usageTimer">Ticks when application is active.</param>
        /// <param name="platform">The platform interface to use.</param>
        /// <param name="userSettings">User settings to use.</param>
        /// <param name="ioc">The IOC interface to use.</param>
        public PhotoEditorPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IIOC ioc)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            this.EditBrushOptionsCommand = this.AddCommand(this.EditBrushOptions, nameof(this.EditBrushOptionsCommand));
            this.SelectPenCommand = this.AddCommand(this.SelectPen, nameof(this.SelectPenCommand));
            this.SelectHighlighterCommand = this.AddCommand(this.SelectHighlighter, nameof(this.SelectHighlighterCommand));
            this.UndoCommand = this.AddCommand<ICanvasView>(PhotoEditorPageModel.MakeInvalidatingAction(this.UndoAction), nameof(this.UndoCommand));
            this.RedoCommand = this.AddCommand<ICanvasView>(PhotoEditorPageModel.MakeInvalidatingAction(this.RedoAction), nameof(this.RedoCommand));
            this.ToggleTextModeCommand = this.AddCommand(this.ToggleTextMode, nameof(this.ToggleTextModeCommand));
            this.OkCommand = this.AddCommand(this.OkChanges, nameof(this.OkCommand));
            this.CancelCommand = this.AddCommand(this.CancelChanges, nameof(this.CancelCommand));
        }

        /// <inheritdoc/>
        public override void Initialize(Model.Image initData)
        {
            base.Initialize(initData);
            if (initData == null)
            {
                throw new ArgumentNullException(nameof(initData));
            }

            this.OriginalImage = initData;
            // Decode returns null for data it cannot read, which is reported as an argument error
            // instead.
            var bitmap = SKBitmap.Decode(initData.Photo);
            if (bitmap == null)
            {
                throw new ArgumentException("invalid image format");
            }

            this.Editor = new PhotoEditor(bitmap);
        }

        /// <summary>
        /// Selects the pen brush.
        /// </summary>
        public void SelectPen()
        {
            this.Editor.SelectPen();
        }

        /// <summary>
        /// Selects the highlight (marker/transparency) brush.
        /// </summary>
        public void SelectHighlighter()
        {
            this.Editor.SelectHighlighter();
        }

        /// <summary>
        /// Undoes an operation.
        /// </summary>
        public void UndoAction()
        {
            this.Editor.UndoAction();
            this.OnPropertyChanged(nameof(this.UndoEnabled));
            this.OnPropertyChanged(nameof(this.RedoEnabled));
        }

        /// <summary>
        /// Redoes an operation.
        /// </summary>
        public void RedoAction()
        {
            this.Editor.RedoAction();
            this.OnPropertyChanged(nameof(this.UndoEnabled));
            this.OnPropertyChanged(nameof(this.RedoEnabled));
        }

        /// <summary>
        /// Toggles text input mode.
        /// </summary>
        public void ToggleTextMode()
        {
            this.IsTextMode = !this.IsTextMode;
        }

        /// <summary>
        /// Wraps an Action in another action that invalidates a <see cref="ICanvasView"/> surface afterwards.
        /// </summary>
        /// <param name="action">The action to wrap.</param>
        /// <returns>The wrapped action.</returns>
        [SuppressMessage(
            "Critical Code Smell",
            "S1905:Redundant casts should not be used",
            Justification = "Compile-time codegen issue")]
        private static Action<ICanvasView> MakeInvalidatingAction(Action action)
        {
            // The view may be null; the action still runs, and only the redraw is skipped.
            return (ICanvasView canvasView) =>
            {
                action.Invoke();
                canvasView?.InvalidateSurface();
            };
        }

        /// <summary>
        /// Allows the user to select a brush, along with its options.
        /// </summary>
        /// <returns>A task to wait on.</returns>
        public async System.Threading.Tasks.Task EditBrushOptions()
        {
            // The popup edits the current brush and hands it back through this callback, which
            // puts it back into the editor.
            var brushInfo = new PhotoEditorBrushOptionsInformation(this.Editor.Brush, brush => this.Editor.Brush = brush);
            await this.PushPopupPageModel<PhotoEditorBrushOptionsPageModel, PhotoEditorBrushOptionsInformation>(brushInfo);
            // Cleared after the popup returns so the closed popup is not kept as the child.
            this.ChildPageModel = null;
        }

        /// <summary>
        /// Saves changes to the image and closes the page.
        /// </summary>
        public async void OkChanges()
        {
            // Saves the image including the temporary layer as JPEG at quality 95, replacing the
            // original bytes on the model.
            using var encoded = this.Editor.PhotoWithTemp.Encode(SKEncodedImageFormat.Jpeg, 95);
            this.OriginalImage.Photo = encoded.ToArray();
            // Returns the changed image to the caller, while cancel returns false instead.
            await this.PopPageModel(this.OriginalImage);
        }

        /// <summary>
        /// Cancels changes to the image and closes the page.
        /// </summary>
        public async void CancelChanges()
        {
            await this.PopPageModel(false);
        }

        /// <summary>
        /// Performs drawing operations on the editable image.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="info">Info about the canvas.</param>
        public void ScaleAndPaintCanvas(SKCanvas canvas, SKImageInfo info)
        {
            SKBitmap image = this.Editor.PhotoWithTemp;

            // scale to fit the canvas
            this.ImageScale = Math.Min((float)info.Width / image.Width, (float)info.Height / image.Height);

            // calc leftover space to center
            float x = (info.Width - (this.ImageScale * image.Width)) / 2f;
            float y = (info.Height - (this.ImageScale * image.Height)) / 2f;
            var scaledRect = new SKRect(x, y, x + (this.ImageScale * image.Width), y + (this.ImageScale * image.Height));

            // draw the bitmap letterbox style
            canvas.Clear();
            // Resets any transform so the rectangle is in raw canvas pixels, matching the
            // coordinate conversion.
            canvas.SetMatrix(SKMatrix.CreateIdentity());
            canvas.DrawBitmap(image, scaledRect);
        }

        /// <summary>
        /// Handles touch events from the canvas.
        /// </summary>
        /// <param name="canvasView">The canvas view the event originates from.</param>
        /// <param name="point">The tapped point.</param>
        /// <param name="type">The touch action type.</param>
        /// <returns>A task to wait on.</returns>
        [SuppressMessage(
            "Major Code Smell",
            "S4586:Non-async \"Task\"-returning methods should not return null",
            Justification = "Cannot be synchronous.")]
        public async System.Threading.Tasks.Task HandleTouchEvent(ICanvasView canvasView, TouchTrackingPoint point, TouchActionType type)
        {
            // In text mode only a release opens the text prompt; presses and moves are ignored.
            if (this.IsTextMode && type == TouchActionType.Released)
            {
                await this.HandleTextEvent(canvasView, point);
            }
            else if (!this.IsTextMode)
            {
                this.HandleDrawingEvent(canvasView, point, type);
            }
        }

        /// <summary>
        /// Handles touch events from the canvas.
        /// </summary>
        /// <param name="canvasView">The canvas view the event originates from.</param>
        /// <param name="p">The tapped point.</param>
        /// <returns>A task to wait on.</returns>
        private async System.Threading.Tasks.Task HandleTextEvent(ICanvasView canvasView, TouchTrackingPoint p)
        {
            var newPoint = this.ToImageCoords(canvasView, p);
            var newX = newPoint.X;
            var newY = newPoint.Y;

            // Runs the drawing on the main thread, as touches do, once the user confirms the text.
            async System.Threading.Tasks.Task saveAction(string text)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    this.DrawText(canvasView, text, newX, newY);
                });
            }

            var textInput = new TextInputInformation(string.Empty, saveAction, Enumerable.Empty<string>(), null, null, null, Resources.TextInputEmpty, null);
            await this.PushPopupPageModel<TextInputPageModel, TextInputInformation>(textInput);
            this.ChildPageModel = null;

            // Keeps the last position up to date so a drawing stroke that follows starts from a
            // known point.
            this.PrevPanX = newX;
            this.PrevPanY = newY;
        }

        /// <summary>
        /// Draws text onto a <see cref="SKCanvas"/>.
        /// </summary>
        /// <param name="canvasView">The canvas view the event originates from.</param>
        /// <param name="text">The text to draw.</param>
        /// <param name="x">The x coordinate to start drawing at.</param>
        /// <param name="y">The y coordinate to start drawing at.</param>
        public void DrawText(ICanvasView canvasView, string text, float x, float y)
        {
            // Empty or whitespace-only text leaves the image and its undo history unchanged.
            if (!string.IsNullOrWhiteSpace(text))
            {
                this.Editor.DrawText(text, x, y);
                this.OnPropertyChanged(nameof(this.UndoEnabled));
                this.OnPropertyChanged(nameof(this.RedoEnabled));
                canvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// Handles touch events from the canvas.
        /// </summary>
        /// <param name="canvasView">The canvas view the event originates from.</param>
        /// <param name="p">The tapped point.</param>
        /// <param name="type">The touch action type.</param>
        [SuppressMessage(
            "Major Code Smell",
            "S3971:\"GC.SuppressFinalize\" should not be called",
            Justification = "Cannot call .Close on path.")]
        private void HandleDrawingEvent(ICanvasView canvasView, TouchTrackingPoint p, TouchActionType type)
        {
            var newPoint = this.ToImageCoords(canvasView, p);
            var newX = newPoint.X;
            var newY = newPoint.Y;

            switch (type)
            {
                case TouchActionType.Pressed:
                    // A new path is started per stroke; the zero-length line makes a single tap
                    // still draw a dot.
                    this.CurrentPath = new SKPath();
                    this.CurrentPath.MoveTo(newX, newY);
                    this.CurrentPath.LineTo(newX, newY);
                    break;
                case TouchActionType.Moved:
                    // The full path is built for the final stroke, while a temporary segment from
                    // the last point gives live feedback.
                    this.CurrentPath.LineTo(newX, newY);
                    this.Editor.DrawTemporaryLine(this.PrevPanX, this.PrevPanY, newX, newY);
                    canvasView.InvalidateSurface();
                    break;
                case TouchActionType.Released:
                    // Commits the whole stroke at once, so the stroke counts as one drawing
                    // operation.
                    this.Editor.DrawPath(this.CurrentPath);
                    this.OnPropertyChanged(nameof(this.UndoEnabled));
                    this.OnPropertyChanged(nameof(this.RedoEnabled));
                    canvasView.InvalidateSurface();
                    break;
                case TouchActionType.Entered:
                case TouchActionType.Exited:
                case TouchActionType.Cancelled:
                default:
                    // These types return early so the last point is not moved by them.
                    return;
            }

            this.PrevPanX = newX;
            this.PrevPanY = newY;
        }

        /// <summary>
        /// Converts a touch point to image coordinates.
        /// </summary>
        /// <param name="canvasView">The canvas view the event originates from.</param>
        /// <param name="p">The points to convert.</param>
        /// <returns>A new converted point.</returns>
        private SKPoint ToImageCoords(ICanvasView canvasView, TouchTrackingPoint p)
        {
            // The touch and the view's position in the touched parent are both in view units, so
            // the position comes off first.
            // Converts view units to canvas pixels, because the canvas pixel size can differ from
            // the view size on high-density screens.
            var xInView = (float)(canvasView.CanvasSize.Width * (p.X - canvasView.X) / canvasView.Width);
            var yInView = (float)(canvasView.CanvasSize.Height * (p.Y - canvasView.Y) / canvasView.Height);
            // Reverses the centring and scaling done while painting; it relies on ImageScale set
            // by the last paint and is undefined while that is zero.
            var xInImage = (xInView - ((canvasView.CanvasSize.Width - (this.ImageScale * this.Editor.PhotoWithTemp.Width)) / 2f)) / this.ImageScale;
            yInView -= (canvasView.CanvasSize.Height - (this.ImageScale * this.Editor.PhotoWithTemp.Height)) / 2f;
            var yInImage = yInView / this.ImageScale;

            return new SKPoint(xInImage, yInImage);
        }
    }
}

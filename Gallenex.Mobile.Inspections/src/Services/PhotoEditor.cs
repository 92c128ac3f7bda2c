/*
 * Keeps an annotated copy of a photo with undo and redo. It holds three bitmaps: the untouched
 * original, the committed drawing (PhotoWithoutTemp) and the shown image (PhotoWithTemp), which
 * can also carry temporary preview lines. DrawPath and DrawText wrap their drawing in an action
 * that captures a clone of the current paint, run it and store it in Operations. Undo rebuilds the
 * image from the original by replaying the remaining actions. Canvas always draws into
 * PhotoWithTemp, so it is recreated every time that bitmap is replaced.
 */
using Gallenex.Mobile.Inspections.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Gallenex.Mobile.Inspections.Services
{
    public class PhotoEditor : IPhotoEditor
    {
        private SKBitmap OriginalPhoto { get; set; }
        public SKBitmap PhotoWithTemp { get; private set; }
        private SKBitmap PhotoWithoutTemp { get; set; }
        private SKCanvas Canvas { get; set; }

        /// <summary>
        /// Recorded actions in drawing order; undo replays them front to back.
        /// </summary>
        public List<Action<SKCanvas>> Operations { get; private set; } = new List<Action<SKCanvas>>();
        public List<Action<SKCanvas>> UndoneOperations { get; private set; } = new List<Action<SKCanvas>>();

        public PhotoEditorBrush Brush { get; set; }

        public PhotoEditor(SKBitmap data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            PhotoWithTemp = data;
            // The original copy feeds undo replays and the second copy is the committed base.
            // PhotoWithTemp is the caller's bitmap itself, so early preview lines land in it.
            OriginalPhoto = data.Copy();
            PhotoWithoutTemp = data.Copy();
            Canvas = new SKCanvas(PhotoWithTemp);
            Brush = new PhotoEditorBrush();
            SelectPen();
        }

        public void SelectPen()
        {
            Brush.SetDefaultPen();
        }

        public void SelectHighlighter()
        {
            Brush.SetDefaultHighlighter();
        }

        public void DrawTemporaryLine(float x1, float y1, float x2, float y2)
        {
            // The paint is cloned so that changing its alpha leaves the brush untouched. Previews
            // are drawn opaque, so the highlighter's 0.5 alpha becomes 1.0. They exist only on
            // PhotoWithTemp until the next recorded action, undo or redo.
            using var paint = Brush.LinePaint.Clone();
            paint.ColorF = paint.ColorF.WithAlpha(1.0f);
            Canvas.DrawLine(x1, y1, x2, y2, paint);
        }

        public void DrawPath(SKPath path)
        {
            // The paint is cloned now so that replays keep the style chosen at draw time, even
            // after a later SelectPen or SelectHighlighter.
            SKPaint savedPaint = Brush.LinePaint.Clone();
            PerformRecordedAction(canvas =>
            {
                canvas.DrawPath(path, savedPaint);
            });
        }

        public void DrawText(string text, float x, float y)
        {
            var savedPaint = Brush.TextPaint.Clone();
            PerformRecordedAction(canvas =>
            {
                canvas.DrawText(text, x, y, savedPaint);
            });
        }

        /// <summary>
        /// Resets the shown image to the committed one, which drops previews, then applies the
        /// action and commits the result. Recording a new action empties the redo list.
        /// </summary>
        private void PerformRecordedAction(Action<SKCanvas> action)
        {
            Canvas.Dispose();
            PhotoWithTemp.Dispose();
            PhotoWithTemp = PhotoWithoutTemp.Copy();
            Canvas = new SKCanvas(PhotoWithTemp);
            action(Canvas);
            PhotoWithoutTemp.Dispose();
            PhotoWithoutTemp = PhotoWithTemp.Copy();
            Operations.Add(action);
            UndoneOperations.Clear();
        }

        /// <summary>
        /// Does nothing when empty. With three operations, the third moves to UndoneOperations and
        /// the first two are replayed on a fresh copy of the original.
        /// </summary>
        public void UndoAction()
        {
            if (Operations.Count > 0)
            {
                Canvas.Dispose();
                PhotoWithTemp.Dispose();
                PhotoWithTemp = OriginalPhoto.Copy();
                Canvas = new SKCanvas(PhotoWithTemp);
                UndoneOperations.Add(Operations.LastOrDefault() ?? throw new InvalidOperationException("no action to undo"));
                Operations.RemoveAt(Operations.Count - 1);
                Operations.ForEach(operation => { operation(Canvas); });
                PhotoWithoutTemp.Dispose();
                PhotoWithoutTemp = PhotoWithTemp.Copy();
            }
        }

        public void RedoAction()
        {
            if (UndoneOperations.Count > 0)
            {
                Operations.Add(UndoneOperations.LastOrDefault() ?? throw new InvalidOperationException("no action to redo"));
                UndoneOperations.RemoveAt(UndoneOperations.Count - 1);
                // Starts from the committed image, so temporary lines are dropped, and draws the
                // redone operation onto it without replaying the others.
                Canvas.Dispose();
                PhotoWithTemp.Dispose();
                PhotoWithTemp = PhotoWithoutTemp.Copy();
                Canvas = new SKCanvas(PhotoWithTemp);
                Operations.LastOrDefault()?.Invoke(Canvas);
                PhotoWithoutTemp.Dispose();
                PhotoWithoutTemp = PhotoWithTemp.Copy();
            }
        }
    }
}

/*
 * Describes a SkiaSharp photo editor with a bitmap that includes temporary drawing, a brush with
 * pen and highlighter choices, lists of applied and undone canvas operations, and calls to draw
 * lines, paths and text or to undo and redo.
 */
using System;
using System.Collections.Generic;

using Gallenex.Mobile.Inspections.Services;

using SkiaSharp;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    public interface IPhotoEditor
    {
        SKBitmap PhotoWithTemp { get; }

        PhotoEditorBrush Brush { get; set; }

        List<Action<SKCanvas>> Operations { get; }
        List<Action<SKCanvas>> UndoneOperations { get; }

        void SelectPen();
        void SelectHighlighter();

        void DrawTemporaryLine(float x1, float y1, float x2, float y2);
        void DrawPath(SKPath path);
        void DrawText(string text, float x, float y);

        void UndoAction();
        void RedoAction();
    }
}

/*
 * Pairs the current PhotoEditorBrush with a callback that takes a chosen brush, both read-only
 * after construction.
 */
using System;

using Gallenex.Mobile.Inspections.Services;

namespace Gallenex.Mobile.Inspections.Collections
{
    public class PhotoEditorBrushOptionsInformation
    {
        public PhotoEditorBrush Brush { get; }
        public Action<PhotoEditorBrush> SetBrush { get; }

        public PhotoEditorBrushOptionsInformation(PhotoEditorBrush brush, Action<PhotoEditorBrush> setBrush)
        {
            Brush = brush;
            SetBrush = setBrush;
        }
    }
}

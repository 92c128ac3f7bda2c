/*
 * Passes an ImagePageModel to view together with a list of names already taken, both fixed at
 * construction.
 */
using Gallenex.Mobile.Inspections.PageModels;

using System.Collections.Generic;

namespace Gallenex.Mobile.Inspections.Collections
{
    public class PhotoViewerInformation
    {
        public ImagePageModel Photo { get; }
        public IEnumerable<string> TakenNames { get; }

        public PhotoViewerInformation(ImagePageModel photo, IEnumerable<string> takenNames)
        {
            Photo = photo;
            TakenNames = takenNames;
        }
    }
}

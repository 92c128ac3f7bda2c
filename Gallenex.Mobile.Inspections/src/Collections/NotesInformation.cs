/*
 * Holds either a reading page model or a photo, depending on which constructor is used, and the
 * other property stays null.
 */
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Collections
{
    public class NotesInformation
    {
        public IReadingPageModel Reading { get; set; }

        public Image Photo { get; set; }

        public NotesInformation(IReadingPageModel reading)
        {
            Reading = reading;
        }

        public NotesInformation(Image photo)
        {
            Photo = photo;
        }
    }
}

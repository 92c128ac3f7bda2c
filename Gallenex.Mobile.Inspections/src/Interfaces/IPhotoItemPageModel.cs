/*
 * Exposes an observable collection of Image photos and a prefix string for page models that hold
 * photos.
 */
using System.Collections.ObjectModel;

using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    public interface IPhotoItemPageModel
    {
        ObservableCollection<Image> Photos { get; set; }
        string PhotoPrefix { get; }
    }
}

/*
 * Page model for an image list item; it adds nothing to the base list item model beyond its
 * constructor.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Model;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public class ImagePageModel : ListItemPageModel<Image>
    {

        #region Constructors  (1) 

        public ImagePageModel(Image item, IUserSettings userSettings)
            : base(item, userSettings)
        {
        }

        #endregion Constructors 
    }
}

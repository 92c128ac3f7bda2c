/*
 * Extends the data collection set list item with a favourite flag and a heart icon that follows
 * it. Setting Favorited notifies both HeartIcon and Favorited, and HeartIcon picks one of two
 * static icons. It also exposes text colour criteria built from the item's activity date and
 * percent complete.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Model;
using Xamarin.Forms;
using Gallenex.Mobile.Core.Collections;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public sealed partial class DataCollectionSetPageModel : ListItemPageModel<DataCollectionSet>
    {

        #region Fields  (1) 
        
        /// <summary>
        /// Backing value for Favorited; it starts unfavourited, so HeartIcon begins as the outlined
        /// heart.
        /// </summary>
        private bool favorited= false;
        
        #endregion Fields 
        
        #region Properties  (5) 
        
        public bool Favorited
        {
            get { return favorited; }
            // Assigning the current value does nothing, so bindings are not refreshed for no-op
            // writes.
            set
            {
                if (favorited == value) return;
                favorited = value;
                // HeartIcon has no backing field and is derived from Favorited, so it must be
                // announced here for bound images to switch.
                RaisePropertyChanged(nameof(HeartIcon));
                RaisePropertyChanged(nameof(Favorited));
            }
        }

        /// <summary>
        /// Static, so one icon instance is shared by every item; each constructor call replaces it,
        /// and the most recent construction's theme colour applies to all items.
        /// </summary>
        public static FontImageSource OutlinedHeart { get; set; }

        public static FontImageSource FilledHeart { get; set; }

        public FontImageSource HeartIcon
        {
            get
            {
                return Favorited ? FilledHeart : OutlinedHeart;
            }
        }
        
        /// <summary>
        /// A new criteria object is built on every read from the item's current date and
        /// completion, so it never holds stale values.
        /// </summary>
        public DateToTextCriteriaInformation TextColourCriteria =>
            new DateToTextCriteriaInformation(Item.ActivityDate, Item.PercentComplete);

        #endregion Properties 

        #region Constructors  (1) 

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Gallenex.Mobile.Inspections.PageModels.DataCollectionSetPageModel" /> class.
        /// </summary>
        public DataCollectionSetPageModel(DataCollectionSet item, IUserSettings userSettings) : base(item, userSettings)
        {
            

            // Both icons use the same glyph and colour and differ only in font family. The theme's
            // heart colour is used when present; otherwise the fixed RGB fallback applies.
            OutlinedHeart = new FontImageSource()
            {
                FontFamily = "FontAwesomeRegular",
                Glyph = "\uf004",
                Color = UserSettings?.CurrentTheme?.HeartIconColour ?? Color.FromRgb(238, 62, 74)
            };

            FilledHeart = new FontImageSource()
            {
                FontFamily = "FontAwesomeSolid",
                Glyph = "\uf004",
                Color = UserSettings?.CurrentTheme?.HeartIconColour ?? Color.FromRgb(238, 62, 74)
            };
        }

        #endregion Constructors 
    }
}

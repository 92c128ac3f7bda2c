using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.PageModels;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
    /// <summary>
    /// A PageModel for a MobilePC item in a list.
    /// </summary>
    public sealed class MobilePCPageModel : ListItemPageModel<MobilePC>
    {
        /// <summary>
        /// Field for <see cref="Favorited"/>.
        /// </summary>
        bool favorited;

        /// <summary>
        /// Whether or not this MobilePC is favorited.
        /// </summary>
        public bool Favorited
        {
            get
            {
                return this.favorited;
            }

            set
            {
                if (this.favorited == value)
                {
                    return;
                }

                this.favorited = value;
                // HeartIcon is derived from Favorited, so bindings to it must be told here; its
                // own setter never raises anything for it.
                this.OnPropertyChanged(nameof(this.HeartIcon));
                this.OnPropertyChanged(nameof(this.Favorited));
            }
        }

        /// <summary>
        /// Icon footer for a outlined heart.
        /// </summary>
        public static FontImageSource OutlinedHeart { get; set; }

        /// <summary>
        /// Icon footer for a filled heart.
        /// </summary>
        public static FontImageSource FilledHeart { get; set; }

        /// <summary>
        /// Gets the currently applicable Heart icon.
        /// </summary>
        public FontImageSource HeartIcon
        {
            get
            {
                // Returns whichever shared icon was built by the most recently constructed item,
                // so every item shows that item's colour.
                return !this.Favorited ? MobilePCPageModel.OutlinedHeart : MobilePCPageModel.FilledHeart;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MobilePCPageModel"/> class.
        /// </summary>
        /// <param name="item">The item to get table from.</param>
        /// <param name="userSettings">User settings being used by this item.</param>
        public MobilePCPageModel(MobilePC item, IUserSettings userSettings) : base(item, userSettings)
        {
            // Falls back to a fixed red when there are no user settings, no current theme or no
            // theme colour.
            var footerColor = this.UserSettings?.CurrentTheme?.HeartIconColour ?? Color.FromRgb(238, 62, 74);
            // The icons are static and rebuilt by every constructor, so the last item created
            // decides the icon colour used by all items.
            MobilePCPageModel.OutlinedHeart = new FontImageSource()
            {
                FontFamily = "FontAwesomeRegular",
                Glyph = "\uf004",
                Color = footerColor,
            };

            // Same glyph as the outlined heart; only the font family differs, which switches
            // between the outline and filled styles.
            MobilePCPageModel.FilledHeart = new FontImageSource()
            {
                FontFamily = "FontAwesomeSolid",
                Glyph = "\uf004",
                Color = footerColor,
            };
        }
    }
}

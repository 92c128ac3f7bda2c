/*
 * Turns an IndicatorIconData's status into a Font Awesome Regular glyph coloured from the current
 * theme. Unavailable, InAlarm and Completed are tested in that order, and the first true flag
 * decides. Anything else, including values of other types, gets the default icon. Settings are
 * resolved from the container by the parameterless constructor, or passed in to the other one.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using FreshTinyIoC;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Converters
{
    /// <summary>
    /// Converter to add Icon to Indicator Card based on Indicator status
    /// </summary>
    [ContentProperty("Icon")]
    public sealed class IndicatorIconConverter : IValueConverter
    {
        /// <summary>
        /// Set once by a constructor and read on every Convert. CurrentTheme is read afresh each
        /// call, so new icons follow the current theme.
        /// </summary>
        public IUserSettings UserSettings { get; }

        /// <summary>
        /// Contructor to resolve userSettings
        /// </summary>
        public IndicatorIconConverter()
        {
            // Resolved at construction, so the container must already hold an IUserSettings when
            // this converter is created.
            UserSettings = FreshTinyIoCContainer.Current.Resolve<IUserSettings>();
        }

        /// <summary>
        /// Constructor to user in xaml.cs
        /// </summary>
        /// <param name="userSettings"></param>
        public IndicatorIconConverter(IUserSettings userSettings)
        {
            // Stored as given; it is first dereferenced in Convert.
            UserSettings = userSettings;
        }

        #region Methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IndicatorIconData indicatorItem)
            {
                // Unavailable outranks the other flags. For example, an item that is both
                // unavailable and in alarm gets the red icon.
                if (indicatorItem.Unavailable == true)
                {
                    return new FontImageSource
                    {
                        FontFamily = "FontAwesomeRegular",
                        Glyph = "\uf05e",
                        Color = UserSettings.CurrentTheme.BodyRedIconColour
                    };
                }

                if (indicatorItem.InAlarm == true)
                {
                    return new FontImageSource
                    {
                        FontFamily = "FontAwesomeRegular",
                        Glyph = "\uf06a",
                        Color = UserSettings.CurrentTheme.BodyOrangeIconColour
                    };
                }

                // Reached only when neither Unavailable nor InAlarm is true.
                if (indicatorItem.Completed == true)
                {
                    return new FontImageSource
                    {
                        FontFamily = "FontAwesomeRegular",
                        Glyph = "\uf192",
                        Color = UserSettings.CurrentTheme.BodyGreenIconColour
                    };
                }
            }

            // A new FontImageSource is built on every call. This default covers items with no flag
            // true and values of any other type.
            return new FontImageSource
            {
                FontFamily = "FontAwesomeRegular",
                Glyph = "\uf111",
                Color = UserSettings.CurrentTheme.BodyIconButtonColour
            };
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Gallenex.Mobile.Core.Model;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Styles
{
    /// <summary>
    /// The app's colour theme (light or dark): the colours page models read, and the same colours and sizes under
    /// their property names as the resource keys the XAML reads with DynamicResource.
    /// </summary>
    public class Theme
    {
        public Theme() : this(OSAppTheme.Light)
        {
        }

        public Theme(OSAppTheme theme)
        {
            CurrentTheme = theme == OSAppTheme.Dark ? OSAppTheme.Dark : OSAppTheme.Light;
            if (CurrentTheme != OSAppTheme.Dark)
                return;
            BackgroundColour = Color.FromHex("#121212");
            ForegroundColour = Color.FromHex("#1E1E1E");
            TextColour = Color.FromHex("#EEEEEE");
            BackgroundAlertColour = Color.FromHex("#5C1A1A");
            BackgroundGoodColour = Color.FromHex("#1B3D1F");
            BackgroundWarningColour = Color.FromHex("#4A3210");
            BodyIconButtonColour = Color.FromHex("#BDBDBD");
            ListItemColourUnselected = Color.FromHex("#424242");
            BorderColour = Color.FromHex("#424242");
        }

        /// <summary>Light or dark.</summary>
        public OSAppTheme CurrentTheme { get; }

        /// <summary>The server's alarm types by UniversalID, whose colours the readings in alarm are shown with.</summary>
        public Dictionary<Guid, AlarmType> ImportedAlarmColours { get; set; }

        public Color AlertColourPrimary { get; set; } = Color.FromHex("#D32F2F");

        public Color GoodColourPrimary { get; set; } = Color.FromHex("#388E3C");

        public Color BackgroundColour { get; set; } = Color.White;

        public Color BackgroundAlertColour { get; set; } = Color.FromHex("#FFCDD2");

        public Color BackgroundGoodColour { get; set; } = Color.FromHex("#C8E6C9");

        public Color BackgroundWarningColour { get; set; } = Color.FromHex("#FFE0B2");

        public Color ForegroundColour { get; set; } = Color.FromHex("#F5F5F5");

        public Color TextColour { get; set; } = Color.FromHex("#212121");

        public Color ButtonColour { get; set; } = Color.FromHex("#1565C0");

        public Color BodyBlueIconColour { get; set; } = Color.FromHex("#1976D2");

        public Color BodyGreenIconColour { get; set; } = Color.FromHex("#388E3C");

        public Color BodyOrangeIconColour { get; set; } = Color.FromHex("#F57C00");

        public Color BodyRedIconColour { get; set; } = Color.FromHex("#D32F2F");

        public Color BodyIconButtonColour { get; set; } = Color.FromHex("#616161");

        /// <summary>Icons on the navigation bar.</summary>
        public Color NavigationIconButtonColour { get; set; } = Color.White;

        public Color HeartIconColour { get; set; } = Color.FromRgb(238, 62, 74);

        public Color ListItemColourSelected { get; set; } = Color.FromHex("#1565C0");

        public Color ListItemColourUnselected { get; set; } = Color.FromHex("#E0E0E0");

        public Color ProgressRingColour { get; set; } = Color.FromHex("#1565C0");

        public Color BorderColour { get; set; } = Color.FromHex("#BDBDBD");

        public Thickness PagePadding { get; set; } = new Thickness(10);

        public Thickness CardPadding { get; set; } = new Thickness(8);

        public Thickness ListViewMargins { get; set; } = new Thickness(8, 4);

        /// <summary>Puts every colour and size of the theme into <paramref name="resources"/> under its property name.</summary>
        public void ApplyTo(ResourceDictionary resources)
        {
            foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(Color) || p.PropertyType == typeof(Thickness)))
                resources[property.Name] = property.GetValue(this);
        }
    }
}

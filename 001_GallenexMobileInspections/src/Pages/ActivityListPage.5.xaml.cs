using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityListPage : BaseInspectionsPage
    {
        /// <summary>
        /// This tunes the layout per platform, so it runs once the XAML named elements exist.
        /// </summary>
        void InitializeXamlItems()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS each row is three lines of the default label size less 10 units, so rows
                // follow the platform font size.
                ActivityListView.RowHeight = Device.GetNamedSize(NamedSize.Default, typeof(Label)) * 3 - 10;

                AssetHistoryScrollView.Padding = new Thickness(0, 20, 0, 20);
            }

            // Because && binds before ||, any desktop idiom enters this block on every platform,
            // including iOS.
            if (Device.RuntimePlatform != Device.iOS && (DeviceInfo.Platform == DevicePlatform.iOS &&
                DeviceInfo.Idiom == DeviceIdiom.Tablet) || DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                AssetHistoryContentView.Margin = new Thickness(0);
                ContentPage.Padding = new Thickness(8, 20, 0, 0);

                // When both blocks run, this fixed height replaces the iOS height set above.
                ActivityListView.RowHeight = 100;

                SearchResultStackLayout.Padding = new Thickness(19, 0, 20, 0);
                AddInspectionStackLayout.Padding = new Thickness(0, 0, 20, 0);

                RefreshImageButton.Margin = new Thickness(0, 9, 5, 0);
                RefreshImageButton.SetDynamicResource(ImageButton.SourceProperty, "RefreshStandardLightGreenAddButton");

                SearchButtonImage.Margin = new Thickness(0);
                DeviceButtonImage.Margin = new Thickness(0, 5, 0, 0);
            }
        }
    }
}

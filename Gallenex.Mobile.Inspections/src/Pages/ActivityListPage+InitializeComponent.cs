/*
 * Builds the activity list page in code: converter resources, a title view with toolbar items, a
 * search row, a busy indicator and a pull-to-refresh activity list. Most controls bind by property
 * name to the page's binding context, so their commands, visibility and data come from the page
 * model.
 */
using System.Collections.Generic;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Converters;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = Gallenex.Mobile.Inspections.Resources;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityListPage : BaseInspectionsPage
    {
        private CollectionView ActivityCollectionView;

        /// <summary>
        /// The flooring layout and refresh view are created before the collection view so the item
        /// template loader can receive the whole chain of containers, innermost first, before they
        /// are nested at the end.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "inverseBooleanConverter", new BooleanNegationConverter() },
                { "uriConverter", new DocumentTypeToImageUriConverter() },
                { "stringDate", new StringDateTimeConverter() },
                { "textColourConverter", new DateToTextColourConverter() }
            };

            var titleView = new TitleView { AutomationId = "activity_list_id" };
            titleView.SetBinding(TitleView.TitleProperty, "Title");
            titleView.SetValue(TitleView.SecondaryToolbarImageSourceProperty, CreateIcon("FontAwesomeRegular", "\uF141", "NavigationIconButtonColour"));

            var toolbarItems = (ICollection<ToolbarItem>)titleView.GetValue(TitleView.ToolbarItemsProperty);

            var barcodeItem = new BindableToolbarItem
            {
                Text = AppResources.ToolbarScanBarcode,
                AutomationId = "barcode_button_id",
                IconImageSource = CreateIcon("FontAwesomeSolid", "\uF464", "NavigationIconButtonColour")
            };
            barcodeItem.SetBinding(MenuItem.CommandProperty, "ScanBarcodeCommand");
            barcodeItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "ShowBarcode");
            toolbarItems.Add(barcodeItem);

            var nfcItem = new BindableToolbarItem
            {
                Text = AppResources.ToolbarNFCScan,
                AutomationId = "nfc_button_id",
                IconImageSource = CreateIcon("FontAwesomeRegular", "\uF143", "NavigationIconButtonColour")
            };
            nfcItem.SetBinding(MenuItem.CommandProperty, "ScanNFCCommand");
            nfcItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "ShowNFC");
            toolbarItems.Add(nfcItem);

            toolbarItems.Add(CreateToolbarItem(AppResources.ToolbarUpload, "UploadChecksheetsCommand", ToolbarItemOrder.Primary, "upload_button_id", "\uF0EE"));
            toolbarItems.Add(CreateToolbarItem(AppResources.ToolbarRefresh, "RefreshCommand", ToolbarItemOrder.Secondary, "refresh_button_id", "\uF021"));
            toolbarItems.Add(CreateToolbarItem(AppResources.ToolbarAbout, "AboutPageCommand", ToolbarItemOrder.Secondary, "about_button_id", "\uF05A"));
            toolbarItems.Add(CreateToolbarItem(AppResources.ToolbarLogout, "LogoutCommand", ToolbarItemOrder.Secondary, "logout_button_id", "\uF3C2"));
            toolbarItems.Add(CreateToolbarItem(AppResources.ToolbarSettings, "SettingsCommand", ToolbarItemOrder.Secondary, "settings_button_id", "\uF013"));

            NavigationPage.SetTitleView(this, titleView);

            var mainLayout = new StackLayout();
            mainLayout.Children.Add(new BarcodeNotification());

            var searchGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = 40 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 40 }
                }
            };

            var searchBar = new SearchBar
            {
                Placeholder = AppResources.ActivityListSearchbarPlaceholder,
                Margin = new Thickness(0, 4, 0, 0),
                StyleClass = new List<string> { "Search" },
                AutomationId = "search_bar"
            };
            searchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            searchBar.TextChanged += SearchBar_TextChanged;
            searchBar.SetBinding(VisualElement.IsEnabledProperty, "IsReady");
            searchGrid.Children.Add(searchBar, 0, 0);

            var filterButton = new ImageButton
            {
                Margin = new Thickness(0, 5, 9, 4),
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                AutomationId = "filter_button_id",
                Source = CreateIcon("FontAwesomeSolid", "\uF0B0", "ButtonColour")
            };
            filterButton.SetBinding(ImageButton.CommandProperty, "FilterCommand");
            searchGrid.Children.Add(filterButton, 1, 0);

            mainLayout.Children.Add(searchGrid);

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.OneWay);
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "ActivityIndicatorVisible");
            mainLayout.Children.Add(activityIndicator);

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshListCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            refreshView.SetBinding(VisualElement.IsEnabledProperty, "EnablePullToRefresh");

            var flooringLayout = new MeasurementFlooringLayout();

            var emptyView = new EmptyView();
            emptyView.SetBinding(EmptyView.SourceIconProperty, "NoWorkFoundIconSource");
            emptyView.SetValue(EmptyView.TextToShowProperty, AppResources.NoWorkFound);

            ActivityCollectionView = new CollectionView
            {
                StyleId = "ActivityCollectionView",
                EmptyView = emptyView
            };
            ActivityCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "ActivitiesToShow");
            ActivityCollectionView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedDataCollectionSet");
            ActivityCollectionView.Scrolled += CollectionView_Scrolled;

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new ActivityItemTemplate
            {
                parentValues = new object[] { itemTemplate, ActivityCollectionView, flooringLayout, refreshView, mainLayout, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            ActivityCollectionView.ItemTemplate = itemTemplate;

            flooringLayout.Children.Add(ActivityCollectionView);
            refreshView.Content = flooringLayout;
            mainLayout.Children.Add(refreshView);

            Content = mainLayout;
        }

        private static ToolbarItem CreateToolbarItem(string text, string commandPath, ToolbarItemOrder order, string automationId, string glyph)
        {
            // The barcode and NFC items are built inline instead because they need the bindable
            // visibility property.
            var item = new ToolbarItem
            {
                Text = text,
                Order = order,
                AutomationId = automationId,
                IconImageSource = CreateIcon("FontAwesomeSolid", glyph, "NavigationIconButtonColour")
            };
            item.SetBinding(MenuItem.CommandProperty, commandPath);
            return item;
        }

        private static FontImageSource CreateIcon(string fontFamily, string glyph, string colourKey)
        {
            var icon = new FontImageSource { FontFamily = fontFamily, Glyph = glyph };
            // A dynamic resource lets the icon colour follow later changes to that key.
            icon.SetDynamicResource(FontImageSource.ColorProperty, colourKey);
            return icon;
        }
    }
}

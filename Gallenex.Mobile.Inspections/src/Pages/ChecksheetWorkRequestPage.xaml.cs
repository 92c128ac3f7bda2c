/*
 * Code-behind for a Xamarin.Forms page that keeps the selected work request visible. When the
 * selection changes, it scrolls that item to the center without animation. A null reference error
 * is passed to an event trace resolved from the FreshMvvm container.
 */
using System;
using System.Linq;
using FreshMvvm;
using Gallenex.Mobile.Core.Interfaces;

namespace Gallenex.Mobile.Inspections.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChecksheetWorkRequestPage : BaseInspectionsPage
    {
        public ChecksheetWorkRequestPage()
        {
            InitializeComponent();
        }

        private void CollectionView_SelectionChanged(object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            try
            {
                // Scrolling is skipped when the source is null or another collection type, or when
                // it lacks the selected item.
                if (WorkRequestCollectionView.ItemsSource is Core.Collections.ObservableRangeCollection<PageModels.WorkRequestsPageModel> items && items.Contains(WorkRequestCollectionView.SelectedItem))
                {
                    WorkRequestCollectionView.ScrollTo(WorkRequestCollectionView.SelectedItem, -1, position: Xamarin.Forms.ScrollToPosition.Center, animate: false);
                }
            }
            catch (NullReferenceException ex)
            {
                FreshIOC.Container.Resolve<IEventTrace>()?.TrackException(ex);
            }
        }
    }
}

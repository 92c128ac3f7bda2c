/*
 * Couples the activity list's search bar and collection view to its ActivityListPageModel. Text
 * changes start a search, and the first scroll event at the top of the list centres the selected
 * item once, with the page model's flag stopping repeats.
 */
using System.Linq;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class ActivityListPage : BaseInspectionsPage
    {
        public ActivityListPage() : base(new ControlTemplate(typeof(Templates.ActivityListPageTemplate)))
        {
            InitializeComponent();
        }


        /// <summary>
        /// Runs a search on every text change. It does nothing when the binding context is not an
        /// ActivityListPageModel.
        /// </summary>
        async void SearchBar_TextChanged(object sender, System.EventArgs e)
        {
            if (BindingContext is ActivityListPageModel pageModel)
            {
                await pageModel.Searcher.SearchAsync();
            }
        }

        void CollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Acts only when an item is selected and the first visible index is 0, meaning the
            // list sits at its top.
            if (ActivityCollectionView?.SelectedItem != null && e.FirstVisibleItemIndex == 0)
            {
                if (BindingContext is ActivityListPageModel pageModel && 
                    !pageModel.IsScrolledToSelected)
                {
                    try
                    {
                        // The Contains check skips scrolling when the selected item is no longer
                        // in the current items source.
                        if ((ActivityCollectionView.ItemsSource as Core.Collections.ObservableRangeCollection<DataCollectionSetPageModel>).Contains(ActivityCollectionView.SelectedItem))
                            ActivityCollectionView.ScrollTo(ActivityCollectionView.SelectedItem, position: ScrollToPosition.Center, animate: true);
                    }
                    catch (System.Exception ex)
                    {
                        // Any exception from the lookup or scroll is reported through IEventTrace,
                        // if the container resolves one.
                        FreshMvvm.FreshIOC.Container.Resolve<Core.Interfaces.IEventTrace>()?.TrackException(ex);
                    }
                    // The flag is set outside the try, so a failed attempt is not retried on later
                    // scrolls either.
                    pageModel.IsScrolledToSelected = true;
                }
            }
        }
    }
}

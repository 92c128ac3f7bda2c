/*
 * A Xamarin.Forms list control for checksheet indicators that works only when its binding context
 * is a ChecksheetPageModel. Typing in the search bar runs the page model's searcher. Selection
 * changes and scroll events both bring the selected indicator into view. The scroll handler checks
 * and sets the page model's IsScrolledToSelected flag so that this jump happens once.
 */
using System;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorListCommon : StackLayout
    {
        public IndicatorListCommon()
        {
            InitializeComponent();
        }

        private async void SearchBar_TextChanged(object sender, EventArgs e)
        {
            // Any other binding context makes the search bar do nothing.
            if (BindingContext is ChecksheetPageModel pageModel)
                await pageModel.Searcher.SearchAsync();
        }

    
        //but also called when indicator which can't be scrolled into sight from the bottom of the list is selected
        private void CollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Acts only while the list shows its first item and something is selected.
            if (IndicatorCollectionView?.SelectedItem is not null && e.FirstVisibleItemIndex == 0)
                if (this.BindingContext is ChecksheetPageModel pageModel &&
                    !pageModel.IsScrolledToSelected)
                {
                    if (IndicatorCollectionView.SelectedItem is IndicatorReadingPageModel selectedItem)
                    {
                        try
                        {
                            var obsCol = IndicatorCollectionView.ItemsSource as ObservableRangeCollection<IndicatorReadingPageModel>;
                            // A selection that is already the first item is visible, so no scroll
                            // is needed.
                            if (obsCol.Contains(selectedItem) && obsCol[0] != selectedItem)
                            {
                                IndicatorCollectionView.ScrollTo(selectedItem, position: ScrollToPosition.MakeVisible, animate: true);
                                // Setting the flag stops later scroll events at the top from
                                // pulling the list back to the selection.
                                pageModel.IsScrolledToSelected = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are sent to the event trace resolved from FreshIOC rather
                            // than rethrown.
                            FreshIOC.Container.Resolve<IEventTrace>().TrackException(ex);
                        }
                    }
                }
        }

        private void IndicatorCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // Scrolls when the new selection's ReliableSequence is not 0, or when the deselected
            // item's ReliableSequence equals ReadingsToShow.Count minus 1. For example, with 10
            // readings, deselecting the item with sequence 9 triggers the scroll.
            if(BindingContext is ChecksheetPageModel pageModel &&
                ((IndicatorCollectionView?.SelectedItem is IndicatorReadingPageModel selectedItem
                    && selectedItem?.ReliableSequence != 0) ||
                    (e.PreviousSelection is { Count: > 0 }
                    && e.PreviousSelection[0] is IndicatorReadingPageModel deselected 
                    && deselected?.ReliableSequence == pageModel?.ReadingsToShow?.Count - 1))) 
                IndicatorCollectionView.ScrollTo(IndicatorCollectionView?.SelectedItem, position: ScrollToPosition.MakeVisible, animate: true);
        }


    }
}

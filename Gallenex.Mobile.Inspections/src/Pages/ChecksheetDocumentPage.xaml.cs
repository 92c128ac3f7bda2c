/*
 * Code-behind for the checksheet document page that keeps the selected item of its collection view
 * centred on screen, reporting null-reference failures to the event trace instead of throwing.
 */
using System;
using System.Linq;
using FreshMvvm;
using Xamarin.Forms;

using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class ChecksheetDocumentPage : BaseInspectionsPage
    {
        public ChecksheetDocumentPage()
        {
            InitializeComponent();
        }

        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var collectionView = (CollectionView)sender;

                // If ItemsSource is not this collection type, the cast yields null and the
                // Contains call below throws NullReferenceException, which the catch handles.
                var pageModelCollection = collectionView.ItemsSource as Core.Collections.ObservableRangeCollection<ChecksheetDocumentPageModel>;
                if (pageModelCollection.Contains(collectionView.SelectedItem))
                {
                    // Centres the selected item without animation.
                    collectionView.ScrollTo(collectionView.SelectedItem, -1, ScrollToPosition.Center, false);
                }

            }
            catch (NullReferenceException ex)
            {
                // The null-conditional call skips reporting when Resolve returns null.
                FreshIOC.Container.Resolve<IEventTrace>()?.TrackException(ex);
            }
        }
    }
}

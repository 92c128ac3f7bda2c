/*
 * Builds the data template and bindings for the indicator detail page; each call returns a new
 * instance, resolved against the target element's binding context.
 */
using Gallenex.Mobile.Inspections.Controls;
using Gallenex.Mobile.Inspections.Layout;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorDetailFlyoutPage
        : BaseInspectionsPage
    {
        private static DataTemplate CreateMeasurementPointReadingsTemplate()
        {
            // The template builds a new readings control for each rendered item, spaced 10 units
            // below the previous one.
            return new DataTemplate(() => new MeasurementPointReadingsControl
            {
                Margin = new Thickness(0, 10, 0, 0)
            });
        }

        private static Binding CreatePageModelBinding()
        {
            // The path "." binds to the binding context object itself, not one of its properties.
            return new Binding(".");
        }

        private static Binding CreateParentAssetBinding()
        {
            return new Binding("Item.IndicatorToRead.ParentAsset");
        }

        private static Binding CreateParentAssetExpandedBinding()
        {
            return new Binding("CardsLayout.ParentAssetExpanded");
        }

        private static Binding CreateParentAssetParentBinding()
        {
            // Goes two asset levels up; a null link anywhere along the path leaves the target
            // unset instead of throwing.
            return new Binding("Item.IndicatorToRead.ParentAsset.ParentAsset");
        }
    }
}

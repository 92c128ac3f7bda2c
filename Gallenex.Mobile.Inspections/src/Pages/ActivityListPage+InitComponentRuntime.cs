/*
 * Builds the page at runtime by loading its XAML markup, then binds the ActivityCollectionView
 * field to the element of that name.
 */
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Core.Styles;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class ActivityListPage : BaseInspectionsPage
    {
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Gallenex.Mobile.Inspections.Pages.ActivityListPage));
            // Must follow LoadFromXaml, because the lookup only finds names that the loaded markup
            // registered.
            ActivityCollectionView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "ActivityCollectionView");
        }
    }
}

/*
 * Indicator list page whose constructor hands the activity list control template to
 * BaseInspectionsPage, which runs before the XAML content loads.
 */
using Gallenex.Mobile.Core.Pages;
using Gallenex.Mobile.Inspections.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class IndicatorListPage : BaseInspectionsPage
  {
    public IndicatorListPage ()
    : base (new ControlTemplate (typeof (ActivityListPageTemplate)))
    {
      InitializeComponent ();
    }
  }
}

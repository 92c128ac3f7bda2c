/*
 * Builds the flyout's detail area only when the bound page model reports that its view has
 * appeared. At that point it wraps the model's init data, resolves a detail page for the model's
 * page type, and shows that page inside a navigation container.
 */
using FreshMvvm;
using System;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class IndicatorFlyoutPage : FlyoutPage
  {
    public FreshNavigationContainer DetailNavigation { get; set; }
    public Page DetailPage { get; set; }

    public IndicatorFlyoutPage ()
    {
      InitializeComponent ();
    }

    protected override void OnBindingContextChanged ()
    {
      base.OnBindingContextChanged ();
      if (BindingContext is IFlyoutPageModel model)
      {
        // The model calls this callback later; a binding context that is not an IFlyoutPageModel
        // leaves Detail unset.
        model.ViewAppearingCompleteCallback = new Action (OnViewAppearingComplete);
      }
    }

    protected void OnViewAppearingComplete ()
    {
      if (BindingContext is IFlyoutPageModel model)
      {
        Type modelType = model.DetailPageModelType;
        object pageModelData = model.DetailPageInitData;
        // Builds BasePageModelData of the data's runtime type, passing the data and null as
        // constructor arguments; null init data throws here.
        object dataContainer = Activator.CreateInstance (
          typeof (BasePageModelData<>).MakeGenericType (pageModelData.GetType ()),
          pageModelData, null);
        DetailPage = FreshPageModelResolver.ResolvePageModel (modelType, dataContainer);
        DetailNavigation = new FreshNavigationContainer (DetailPage, "DetailPageArea");
        Detail = DetailNavigation;
      }
    }
  }
}

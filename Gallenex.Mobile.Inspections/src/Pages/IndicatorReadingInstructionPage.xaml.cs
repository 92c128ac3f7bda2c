/*
 * Creates the flyout's detail content once the bound IFlyoutPageModel signals that its view has
 * appeared. The page registers a callback on the model, wraps the model's detail init data in a
 * typed container, resolves the detail page from the model's page-model type, and sets Detail to
 * that page inside a navigation container.
 */
using System;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class IndicatorReadingInstructionPage : FlyoutPage
  {
    public FreshNavigationContainer DetailNavigation { get; set; }
    public Page DetailPage { get; set; }

    public IndicatorReadingInstructionPage ()
    {
      InitializeComponent ();
    }

    protected override void OnBindingContextChanged ()
    {
      base.OnBindingContextChanged ();
      if (BindingContext is IFlyoutPageModel model)
      {
        // Detail is built only when the model invokes this callback, not when the binding context
        // is set.
        model.ViewAppearingCompleteCallback = new Action (OnViewAppearingComplete);
      }
    }

    protected void OnViewAppearingComplete ()
    {
      if (BindingContext is IFlyoutPageModel model)
      {
        Type modelType = model.DetailPageModelType;
        object pageModelData = model.DetailPageInitData;
        // The container's generic argument comes from the runtime type of the data, so a null
        // DetailPageInitData fails at GetType.
        object dataContainer = Activator.CreateInstance (
          typeof (BasePageModelData<>).MakeGenericType (pageModelData.GetType ()),
          pageModelData, null);
        DetailPage = FreshPageModelResolver.ResolvePageModel (modelType, dataContainer);
        // Registers the navigation container under the name "DetailPageArea", so pushes within the
        // detail area stay inside this container.
        DetailNavigation = new FreshNavigationContainer (DetailPage, "DetailPageArea");
        Detail = DetailNavigation;
      }
    }
  }
}

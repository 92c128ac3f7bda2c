/*
 * Page base that, while shown, listens for the App's Resumed event and reruns the bound page
 * model's ViewIsAppearingAsync; detaching on disappearing keeps hidden pages from reacting.
 */
using System;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Pages;
using FreshMvvm;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
    /// <inheritdoc />
    public class BaseInspectionsPage : BasePage
	{
		public BaseInspectionsPage()
		{
		}

		public BaseInspectionsPage(ControlTemplate template)
			: base(template)
		{
		}

		protected override void OnAppearing()
		{
			var currentApp = Application.Current as App;
			currentApp.Resumed += OnResumed;
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			var currentApp = Application.Current as App;
			currentApp.Resumed -= OnResumed;
			base.OnDisappearing();
		}

		async void OnResumed(object sender, EventArgs e)
		{
			// Binding contexts that are not IPageModel are ignored.
			if (BindingContext is IPageModel bindingContext)
				await bindingContext.ViewIsAppearingAsync();
		}
	}
}

/*
 * Code-behind for a page shown through an activity-list control template, which runs the bound
 * page model's search on each search bar text change.
 */
using System;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
    public partial class ComputerListPage : BaseInspectionsPage
    {
        public ComputerListPage() : base(new ControlTemplate(typeof(Templates.ActivityListPageTemplate)))
        {
            InitializeComponent();
        }

        private async void SearchBar_TextChanged(object sender, EventArgs e)
        {
            // The type check skips the search when the binding context is null or not this page
            // model.
            if (BindingContext is ComputerListPageModel pageModel)
            {
                await pageModel.Searcher.SearchAsync();
            }
        }
    }
}

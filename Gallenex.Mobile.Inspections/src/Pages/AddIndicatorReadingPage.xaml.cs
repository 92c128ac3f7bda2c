/*
 * Code-behind for a compiled XAML page; when the picker selection changes, it rebinds and shows or
 * hides the _readingCommon view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddIndicatorReadingPage : BaseInspectionsPage
    {
        public AddIndicatorReadingPage()
        {
            InitializeComponent();
        }


        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped when the binding context is not an AddIndicatorReadingPageModel, leaving
            // _readingCommon unchanged.
            if(BindingContext is AddIndicatorReadingPageModel pageModel)
            {
                _readingCommon.BindingContext = pageModel.IndicatorReadingPM;
                _readingCommon.IsVisible = pageModel.ViewIndicatorReading;
            }
        }
    }
}

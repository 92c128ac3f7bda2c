/*
 * Code-behind for a popup page whose XAML markup is compiled at build time and loaded by its
 * constructor.
 */
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextInputPage : PopupPage
    {
        public TextInputPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

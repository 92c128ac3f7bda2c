using ColorPicker.BaseClasses.ColorPickerEventArgs;

namespace Gallenex.Mobile.Inspections.Pages
{
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Photo editor brush options page.
    /// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoEditorBrushOptionsPage : PopupPage
	{
        /// <summary>
        /// Default constructor.
        /// </summary>
		public PhotoEditorBrushOptionsPage()
		{
			InitializeComponent();
        }

        /// <summary>
        /// Event Handler for the colour changed event.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments associated with the event.</param>
        private void OnSelectedColorChanged(object sender, ColorChangedEventArgs e)
        {
            // Unless the binding context is a PhotoEditorBrushOptionsPageModel, including while it
            // is still null, a picked colour is dropped and the model keeps its previous colour.
            if (BindingContext is PageModels.PhotoEditorBrushOptionsPageModel pageModel)
            {
                // Pushes the picker's new colour into the model from code, alongside the XAML
                // binding on SelectedColor.
                pageModel.Color = e.NewColor;
            }
        }
	}
}

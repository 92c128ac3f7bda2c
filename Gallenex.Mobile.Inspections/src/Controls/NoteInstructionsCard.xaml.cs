/*
 * A card control built on the core base card, its layout defined by XAML compiled at build time.
 */
namespace Gallenex.Mobile.Inspections.Controls
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NoteInstructionsCard : global::Gallenex.Mobile.Core.Controls.BaseCard
    {
        public NoteInstructionsCard()
        {
            // Builds the child elements declared in the XAML; named elements stay unset until this
            // runs.
            this.InitializeComponent();
        }
    }
}

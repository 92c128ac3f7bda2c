/*
 * A card control built from its paired XAML, compiled at build time, inheriting its behavior from
 * BaseCard.
 */
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Inspections.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingCard : BaseCard
    {
        public ReadingCard()
        {
            // Builds the XAML-defined content; named elements from the XAML stay null until this
            // call runs.
            InitializeComponent();
        }
    }
}

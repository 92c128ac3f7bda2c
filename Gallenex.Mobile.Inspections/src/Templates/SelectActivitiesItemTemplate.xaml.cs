/*
 * A Xamarin.Forms DataTemplate whose layout comes entirely from its paired XAML markup.
 */
using Gallenex.Mobile.Inspections.Model;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Templates
{
    public partial class SelectActivitiesItemTemplate : DataTemplate
    {
        public SelectActivitiesItemTemplate()
        {
            // Applies the XAML-defined content to this template.
            InitializeComponent();
        }
    }
}

/*
 * Sealed subclass adding nothing; all behaviour comes from the Core base page.
 */
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Pages
{
    public sealed class SelectActivitiesPage : Core.Pages.SelectActivitiesPage
    {
        public SelectActivitiesPage()
        {
        }
    }
}

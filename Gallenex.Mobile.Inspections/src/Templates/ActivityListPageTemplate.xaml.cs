/*
 * A sealed StackLayout with no members of its own that passes itself to
 * TemplateHelper.PopulateStackLayoutTemplate during construction.
 */
using Gallenex.Mobile.Core.Templates;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Templates
{
    public sealed class ActivityListPageTemplate : Xamarin.Forms.StackLayout
    {
        public ActivityListPageTemplate() 
        {
            TemplateHelper.PopulateStackLayoutTemplate(this);
        }  
    }
}

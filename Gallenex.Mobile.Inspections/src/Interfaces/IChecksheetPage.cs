/*
 * Exposes a checksheet page's binding context and its child Xamarin.Forms pages.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    public interface IChecksheetPage
    {
        object BindingContext { get; }
        IList<Page> Children { get; }
    }
}

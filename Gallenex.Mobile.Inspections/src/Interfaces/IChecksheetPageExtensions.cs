/*
 * Builds a map tab for a checksheet page and appends it to the page's tabs. Readings whose
 * indicator's parent asset has both latitude and longitude are filtered, deduplicated by a
 * comparer, pinned on the map and used to position it. When none exist, or location services are
 * off, error flags are set instead. Nothing happens unless the page's binding context is a
 * ChecksheetPageModel.
 */
using System.Linq;
using Gallenex.Mobile.Inspections.Collections;
using Gallenex.Mobile.Inspections.Pages;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Interfaces
{
    public static class IChecksheetPageExtensions
    {
        public static void RenderMapTab(this IChecksheetPage page, bool locationServicesEnabled)
        {
            if (page?.BindingContext is ChecksheetPageModel pageModel)
            {
                // A null Readings collection makes the whole chain yield null, which is then
                // handled the same way as an empty list.
                var readingsWithLocation = pageModel.Readings
                    ?.Where(x => x?.Item?.IndicatorToRead?.ParentAsset?.Latitude != null 
                                 && x?.Item?.IndicatorToRead?.ParentAsset?.Longitude != null)
                    .Distinct(new DistinctAssetComparer())
                    .ToList();
                
                var navigationIconButtonColour = pageModel.UserSettings.CurrentTheme.NavigationIconButtonColour;  
                var tabIconSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF5A0",
                    Color = navigationIconButtonColour
                };
                
                var mapPage = new MapPage(locationServicesEnabled)
                {
                    IconImageSource = tabIconSource
                };
                
                // Both pinning and positioning use the same filtered, deduplicated list.
                if (readingsWithLocation != null && readingsWithLocation.Any())
                {
                    readingsWithLocation.ForEach(reading => { mapPage.AddPin(reading); });
                    mapPage.PositionMap(readingsWithLocation);
                }
                else
                {
                    mapPage.MapPositionErrorMessage = true;
                }
                
                // This flag is independent of the position flag, so both can be set together.
                if (!locationServicesEnabled)
                {
                    mapPage.MapLocationErrorMessage = true;
                }

                mapPage.BindingContext = page.BindingContext;
                // The tab is added only after its pins, flags and binding context are set.
                page.Children.Add(mapPage);
            }
        }
    }
}

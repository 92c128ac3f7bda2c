using System.Collections.Generic;

using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Collections
{
    /// <summary>
    /// Readings whose parent asset is missing never compare equal, not even to themselves, so
    /// Distinct keeps every one of them; they all hash to 0.
    /// </summary>
    public sealed class DistinctAssetComparer : IEqualityComparer<IndicatorReadingPageModel>
    {
        // Custom comparer for the Distinct method 
        // used to return unique values in ReadingByAssetPageModel
        public bool Equals(IndicatorReadingPageModel x, IndicatorReadingPageModel y)
        {
            // Check whether the compared objects are null. 
            if (x?.Item?.IndicatorToRead?.ParentAsset == null || y?.Item?.IndicatorToRead?.ParentAsset == null)
                return false;

            // Check whether the parent assets are equal. 
            return x?.Item?.IndicatorToRead?.ParentAsset == y?.Item?.IndicatorToRead?.ParentAsset;
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.
        public int GetHashCode(IndicatorReadingPageModel obj)
        {
            // Get hash code for the parent asset 
            // if there is one, otherwise return 0. 
            return obj?.Item?.IndicatorToRead?.ParentAsset?.GetHashCode() ?? 0;
        }
    }
}

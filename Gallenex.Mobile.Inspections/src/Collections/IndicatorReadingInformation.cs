/*
 * Carries one IndicatorReading with its CheckSheet, two sets of FreshMvvm core methods (its own
 * and its parent's), and a Total taken from the check sheet's reading count.
 */
using Gallenex.Mobile.Inspections.Model;

using FreshMvvm;

namespace Gallenex.Mobile.Inspections.Collections
{
    public sealed class IndicatorReadingInformation
    {
        public IndicatorReading Reading { get; set; }

        public CheckSheet Checksheet { get; set; }

        public IPageModelCoreMethods CoreMethods { get; set; }

        public IPageModelCoreMethods ParentCoreMethods { get; set; }

        public int Total { get; set; }

        public IndicatorReadingInformation(IndicatorReading reading, CheckSheet checksheet, IPageModelCoreMethods coreMethods, IPageModelCoreMethods parentCoreMethods)
        {
            Reading = reading;
            Checksheet = checksheet;
            CoreMethods = coreMethods;
            ParentCoreMethods = parentCoreMethods;
            // Total stays 0 when the check sheet or its Readings list is null; with 12 readings it
            // is 12, counted once here and not updated if the list later changes.
            if (checksheet?.Readings != null)
                Total = checksheet.Readings.Count;
        }
    }
}

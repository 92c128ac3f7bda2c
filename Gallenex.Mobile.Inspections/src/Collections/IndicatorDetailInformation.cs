/*
 * Carries a CheckSheet together with an error message, a parent page model's FreshMvvm core
 * methods and a MobilePC, and only the check sheet is required.
 */
using System;

using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Model;

using FreshMvvm;

namespace Gallenex.Mobile.Inspections.Collections
{
    public sealed class IndicatorDetailInformation
    {
        public CheckSheet Checksheet { get; set; }

        public string ErrorMessage { get; set; }

        public IPageModelCoreMethods ParentCoreMethods { get; set; }

        public MobilePC MobilePC { get; set; }

        public IndicatorDetailInformation(CheckSheet checksheet, string errorMessage, IPageModelCoreMethods coreMethods, MobilePC mobilePC)
        {
            // A null check sheet throws ArgumentNullException at construction; the other three
            // arguments are stored as given, null or not.
            Checksheet = checksheet ?? throw new ArgumentNullException(nameof(checksheet));
            ErrorMessage = errorMessage;
            ParentCoreMethods = coreMethods;
            MobilePC = mobilePC;
        }
    }
}

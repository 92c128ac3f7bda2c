/*
 * Carries a WorkRequest with its CheckSheet and MobilePC plus an IsExisting flag, all settable and
 * stored as given without null checks.
 */
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Model;

namespace Gallenex.Mobile.Inspections.Collections
{
    public sealed class WorkRequestInformation
    {
        public CheckSheet Checksheet { get; set; }
        public MobilePC MobilePC { get; set; }
        public WorkRequest WorkRequest { get; set; }
        public bool IsExisting { get; set; }
        public WorkRequestInformation(CheckSheet checksheet, MobilePC mobilePC, WorkRequest workRequest, bool isExisting)
        {
            Checksheet = checksheet;
            MobilePC = mobilePC;
            WorkRequest = workRequest;
            IsExisting = isExisting;
        }
    }
}

/*
 * Bundles a MobilePC with a flag saying whether the computer changed; both are set by the
 * constructor and stay settable.
 */
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Inspections.Collections
{
    public class ActivityListInformation
    {
        public ActivityListInformation(MobilePC pc, bool computerChanged)
        {
            MobilePC = pc;
            ComputerChanged = computerChanged;
        }

        public MobilePC MobilePC { get; set; }

        public bool ComputerChanged { get; set; }
    }
}

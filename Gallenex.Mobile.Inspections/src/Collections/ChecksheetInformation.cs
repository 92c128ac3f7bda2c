/*
 * Pairs a DataCollectionSet with a MobilePC so both travel as one object; the constructor takes
 * the data first and the computer second.
 */
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Model;

namespace Gallenex.Mobile.Inspections.Collections
{
    public class ChecksheetInformation
    {
        public ChecksheetInformation(DataCollectionSet data, MobilePC pc)
        {
            DataCollectionSet = data;
            MobilePC = pc;
        }

        public MobilePC MobilePC { get; set; }

        public DataCollectionSet DataCollectionSet { get; set; }
    }
}

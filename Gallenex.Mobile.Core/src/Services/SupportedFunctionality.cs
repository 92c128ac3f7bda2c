using System.Collections.Generic;
using Gallenex.Mobile.Core.Model;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>The capabilities a server announces (JSON); a missing flag means unsupported.</summary>
    public class SupportedFunctionality
    {
        public string ServerVersion { get; set; }

        /// <summary>The server's mobile inspection endpoints; none means the inspections app cannot use it.</summary>
        public IEnumerable<SupportedConnection> MobileInspectionEndpoints { get; set; }

        public bool SupportsMultipleMeasurementPoints { get; set; }
        public bool SupportsMultipleMeasurementPointPhotos { get; set; }
        public bool SupportsChecksheetDownload { get; set; }
        public bool SwitchMobileComputer { get; set; }
        public bool AutoAssignChecksheetLoggedinUser { get; set; }
        public bool SupportsFluidSamples { get; set; }
        public bool BackgroundUpload { get; set; }
        public bool SupportsWorkRequests { get; set; }
        public bool SupportsAddIndicatorReading { get; set; }
        public bool SupportsWorkRequestPhoto { get; set; }
        public bool SupportsChecksheetDocuments { get; set; }
    }
}

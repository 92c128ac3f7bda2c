/*
 * A plain record of the server's announced flags and two download times, mapped column by column
 * by sqlite-net. Its flags carry the same meanings as the booleans of SupportedFunctionality.
 */
using System;
using Gallenex.Mobile.Core.Interfaces;
using SQLite;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>The signed-in server's capabilities, kept as the one row of table ServerFlags.</summary>
    [Table("ServerFlags")]
    public class ServerFlags : IServerFlags
    {
        public string ServerVersion { get; set; }
        /// <summary>
        /// Both times are nullable and stay null until a value is assigned.
        /// </summary>
        public DateTime? LastDownloadedOn { get; set; }
        public DateTime? LastDownloadedChecksheetDataAt { get; set; }
        public bool SupportsMultipleMeasurementPoints { get; set; }
        public bool SupportsMultipleMeasurementPointPhotos { get; set; }
        public bool SupportsChecksheetDownload { get; set; }
        public bool SwitchMobileComputer { get; set; }
        public bool AutoAssignChecksheetLoggedinUser { get; set; }
        public bool SupportsFluidSamples { get; set; }
        public bool BackgroundUpload { get; set; }
        public bool SupportsWorkRequests { get; set; }
        /// <summary>
        /// Unlike SupportedFunctionality's SupportsAddIndicatorReading, this name has no "s" after
        /// Support. Copying between the two types must therefore pair these by hand.
        /// </summary>
        public bool SupportAddIndicatorReading { get; set; }
        public bool SupportsWorkRequestPhoto { get; set; }
        public bool SupportsChecksheetDocuments { get; set; }
    }
}

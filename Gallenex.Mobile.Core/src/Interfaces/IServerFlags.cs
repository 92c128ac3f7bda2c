/*
 * Declares the signed-in server's version, two nullable download times and the capability flags it
 * reported, as settable properties kept in one stored row.
 */
using System;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>What the signed-in server supports, kept as one SQLite row (from <c>SupportedFunctionality</c>).</summary>
    public interface IServerFlags
    {
        /// <summary>
        /// The About popup reads this first and falls back to the trace's ServerVersion, then to an
        /// "unknown" text.
        /// </summary>
        string ServerVersion { get; set; }
        /// <summary>
        /// Nullable, so the row can exist before any download time is recorded.
        /// </summary>
        DateTime? LastDownloadedOn { get; set; }
        DateTime? LastDownloadedChecksheetDataAt { get; set; }
        bool SupportsMultipleMeasurementPoints { get; set; }
        bool SupportsMultipleMeasurementPointPhotos { get; set; }
        bool SupportsChecksheetDownload { get; set; }
        bool SwitchMobileComputer { get; set; }
        bool AutoAssignChecksheetLoggedinUser { get; set; }
        bool SupportsFluidSamples { get; set; }
        bool BackgroundUpload { get; set; }
        bool SupportsWorkRequests { get; set; }
        /// <summary>Stored from SupportedFunctionality.SupportsAddIndicatorReading.</summary>
        bool SupportAddIndicatorReading { get; set; }
        bool SupportsWorkRequestPhoto { get; set; }
        bool SupportsChecksheetDocuments { get; set; }
    }
}

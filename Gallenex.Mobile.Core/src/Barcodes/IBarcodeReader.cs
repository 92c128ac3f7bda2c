using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Barcodes
{
    /// <summary>The device's barcode scanner, implemented by the platform.</summary>
    public interface IBarcodeReader
    {
        /// <summary>Makes <paramref name="listener"/> the receiver of scans (the last registered wins).</summary>
        void RegisterBarcodeListener(IBarcodeListener listener);

        /// <summary>Stops delivering scans to <paramref name="listener"/> if it is the current receiver.</summary>
        void UnregisterBarcodeListener(IBarcodeListener listener);

        /// <summary>Triggers a scan for <paramref name="listener"/>; the code arrives through its OnBarcodeNFCReadAsync.</summary>
        Task ScanAsync(IBarcodeListener listener);

        /// <summary>Releases the scanner.</summary>
        void Uninitialize();
    }
}

using System.Linq;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Extensions;

namespace Gallenex.Mobile.Core.Barcodes
{
    public static class BarcodeListenerExtensions
    {
        /// <summary>Triggers a scan with the listener's reader; the code comes back through OnBarcodeNFCReadAsync.</summary>
        public static Task ScanBarcode(this IBarcodeListener listener) =>
            listener?.BarcodeReader?.ScanAsync(listener) ?? Task.CompletedTask;

        /// <summary>Detaches the listener from its reader and refreshes its scan commands.</summary>
        public static void UnregisterBarcodeReader(this IBarcodeListener listener)
        {
            listener?.BarcodeReader?.UnregisterBarcodeListener(listener);
            listener?.ScanBarcodeCommands?.Where(c => c != null).ForEach(c => c.ChangeCanExecute());
        }
    }
}

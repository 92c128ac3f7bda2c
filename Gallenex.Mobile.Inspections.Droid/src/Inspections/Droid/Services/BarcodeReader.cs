/*
 * Forwards hardware scans to one listener at a time. The constructor registers this receiver for
 * ScanAction. Uninitialize unregisters it and sets released, and the next RegisterBarcodeListener
 * registers it again, so a page can attach after a release. ScanAsync sends the DataWedge
 * soft-trigger broadcast and returns at once. The scanned code arrives later through OnReceive,
 * which awaits the current listener's handler.
 */
using System.Threading.Tasks;
using Android.Content;
using Gallenex.Mobile.Core.Barcodes;

namespace Gallenex.Mobile.Inspections.Droid.Services
{
    /// <summary>
    /// The hardware scanner: scans arrive as broadcast intents (DataWedge style) and go to the page
    /// that registered last.
    /// </summary>
    public class BarcodeReader : BroadcastReceiver, IBarcodeReader
    {
        public const string ScanAction = "com.gallenex.mobile.SCAN";
        public const string DataExtra = "com.symbol.datawedge.data_string";
        private const string DataWedgeAction = "com.symbol.datawedge.api.ACTION";
        private const string SoftScanTrigger = "com.symbol.datawedge.api.SOFT_SCAN_TRIGGER";

        private readonly Context context;
        private IBarcodeListener listener;
        private bool released;

        public BarcodeReader(Context context)
        {
            this.context = context;
            context.RegisterReceiver(this, new IntentFilter(ScanAction));
        }

        public void RegisterBarcodeListener(IBarcodeListener barcodeListener)
        {
            // The receiver is re-registered only after Uninitialize, so registering a second
            // listener while the receiver is live does not add it twice.
            if (released)
            {
                context.RegisterReceiver(this, new IntentFilter(ScanAction));
                released = false;
            }
            listener = barcodeListener;
            // Lets each of the new listener's scan commands re-query CanExecute now that it is the
            // target; null entries are skipped.
            foreach (var command in barcodeListener.ScanBarcodeCommands)
            {
                command?.ChangeCanExecute();
            }
        }

        public void UnregisterBarcodeListener(IBarcodeListener barcodeListener)
        {
            // Only the current listener can detach itself, so a page that leaves after another
            // page has registered does not clear the newer one.
            if (ReferenceEquals(listener, barcodeListener))
            {
                listener = null;
            }
        }

        /// <summary>Presses the scanner's trigger; the code comes back as a scan intent.</summary>
        public Task ScanAsync(IBarcodeListener barcodeListener)
        {
            // The caller becomes the listener before the trigger fires, so the scan that comes
            // back reaches it.
            listener = barcodeListener;
            context.SendBroadcast(new Intent(DataWedgeAction).PutExtra(SoftScanTrigger, "START_SCANNING"));
            return Task.CompletedTask;
        }

        public void Uninitialize()
        {
            context.UnregisterReceiver(this);
            released = true;
        }

        public override async void OnReceive(Context context, Intent intent)
        {
            var code = intent.GetStringExtra(DataExtra);
            // A broadcast with no listener, or with a missing or empty data string, is dropped.
            if (listener != null && !string.IsNullOrEmpty(code))
            {
                await listener.OnBarcodeNFCReadAsync(code);
            }
        }
    }
}

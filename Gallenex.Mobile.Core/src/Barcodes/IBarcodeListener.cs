using System.Collections.Generic;
using System.Threading.Tasks;
using FreshMvvm;
using Gallenex.Mobile.Core.Interfaces;

namespace Gallenex.Mobile.Core.Barcodes
{
    /// <summary>A page model that receives scanned barcodes and NFC tags.</summary>
    public interface IBarcodeListener
    {
        IPageModelCoreMethods CoreMethods { get; }

        IPlatform Platform { get; }

        Task PushPageModel<T, TI>(TI data, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        IBarcodeReader BarcodeReader { get; }

        /// <summary>The commands that start a scan; their CanExecute depends on the reader.</summary>
        IEnumerable<IAsyncCommand> ScanBarcodeCommands { get; }

        /// <summary>Receives a scanned barcode or the text of an NFC tag.</summary>
        Task OnBarcodeNFCReadAsync(string barcode);
    }
}

/*
 * On leaving the page, stops barcode delivery, saves the checksheet while busy, tells the previous
 * activity list to update its percent complete without awaiting it, and then tries a background
 * upload.
 */
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Barcodes;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Extensions;

namespace Gallenex.Mobile.Inspections.PageModels {
	public partial class ChecksheetPageModel {
        protected override async Task ViewIsDisappearingAsync() {
             this.UnregisterBarcodeReader();
			await base.ViewIsDisappearingAsync();

			IsScrolledToSelected = false;
            await WrapInIsBusy(async () => {
                await SQL.SaveCheckSheetAsync(ServerFlags.SupportsChecksheetDownload, ServerFlags.AutoAssignChecksheetLoggedinUser, Checksheet, CurrentSettings?.CurrentEmployee, ImageManager, CurrentSettings?.InspectionPhotoMaxSize, File, Trace);
            });
			(PreviousPageModel as ActivityListPageModel)?.UpdatePercentCompleteAsync(DataCollectionSet, Checksheet);

	        await this.BackgroundUploadChecksheet();
        }
	}
}

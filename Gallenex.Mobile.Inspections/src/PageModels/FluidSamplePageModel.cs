/*
 * Drives a fluid-sample page that collects three barcodes for an indicator reading: one each for
 * asset, bottle and syringe. Each scan command first sets CurrentType and then starts an NFC read
 * or a barcode scan. OnBarcodeNFCReadAsync writes the incoming code into the Fluid field chosen by
 * CurrentType, so CurrentType is the state shared between starting a scan and receiving its
 * result. Initialize must supply an IndicatorReadingPageModel before any reads or saves can work.
 * Save checks the asset, bottle and syringe codes in that order against the reading and settings,
 * and only persists the check sheet and closes the page when all three pass.
 */
using System;
using Xamarin.Forms;
using FreshMvvm;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Barcodes;
using Gallenex.Mobile.Inspections.Extensions;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Interfaces;
using System.Globalization;
using Gallenex.Mobile.Core.Services;

using static Gallenex.Mobile.Core.PageModels.BasePageModel;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public sealed class FluidSamplePageModel : BaseInspectionsPageModel<IReadingPageModel, object>, IBarcodeListener
    {
        IBarcodeReader barcodeReader;
        IPermissionChecker permissionChecker;
        public IBarcodeReader BarcodeReader
        {
            get => barcodeReader;
            set
            {
                // Each setter in this class returns early on equality, so change notification is
                // raised only on a real change.
                if (object.Equals(barcodeReader, value))
                    return;
                barcodeReader = value;
                OnPropertyChanged();
            }
        }

        public IPermissionChecker PermissionChecker
        {
            get => permissionChecker;
            set
            {
                if (object.Equals(permissionChecker, value))
                    return;
                permissionChecker = value;
                OnPropertyChanged();
            }
        }

        IReadingPageModel reading;
        public IReadingPageModel Reading
        {
            get => reading;
            set
            {
                if (object.Equals(reading, value))
                    return;
                reading = value;
                OnPropertyChanged();
            }
        }

        FluidSampleInfo fluid;
        public FluidSampleInfo Fluid
        {
            get => fluid;
            set
            {
                if (object.Equals(fluid, value))
                    return;
                fluid = value;
                OnPropertyChanged();
            }
        }

        IndicatorReading indicatorReading;
        public IndicatorReading IndicatorReading
        {
            get => indicatorReading;
            set
            {
                if (object.Equals(indicatorReading, value))
                    return;
                indicatorReading = value;
                OnPropertyChanged();
            }
        }

        public IAsyncCommand CancelCommand { get; }

        public IAsyncCommand ScanNFCCommandAsset { get; }
        public IAsyncCommand ScanNFCCommandBottle { get; }
        public IAsyncCommand ScanNFCCommandSyringe { get; }

        /// <summary>
        /// Yields the three barcode commands in Asset, Bottle, Syringe order. The property is
        /// re-read on each enumeration, so it reflects any command later assigned through the
        /// setters.
        /// </summary>
        public IEnumerable<IAsyncCommand> ScanBarcodeCommands
        {
            get
            {
                yield return ScanBarcodeCommandAsset;
                yield return ScanBarcodeCommandBottle;
                yield return ScanBarcodeCommandSyringe;
            }
        }
        IAsyncCommand scanBarcodeCommandAsset;
        public IAsyncCommand ScanBarcodeCommandAsset
        {
            get => scanBarcodeCommandAsset;
            set
            {
                if (object.Equals(scanBarcodeCommandAsset, value))
                    return;
                scanBarcodeCommandAsset = value;
                OnPropertyChanged();
            }
        }

        IAsyncCommand scanBarcodeCommandBottle;
        public IAsyncCommand ScanBarcodeCommandBottle
        {
            get => scanBarcodeCommandBottle;
            set
            {
                if (object.Equals(scanBarcodeCommandBottle, value))
                    return;
                scanBarcodeCommandBottle = value;
                OnPropertyChanged();
            }
        }

        IAsyncCommand scanBarcodeCommandSyringe;
        public IAsyncCommand ScanBarcodeCommandSyringe
        {
            get => scanBarcodeCommandSyringe;
            set
            {
                if (object.Equals(scanBarcodeCommandSyringe, value))
                    return;
                scanBarcodeCommandSyringe = value;
                OnPropertyChanged();
            }
        }

        bool scanned;
        public bool Scanned
        {
            get => scanned;
            set
            {
                if (scanned == value)
                    return;
                scanned = value;
                OnPropertyChanged();
            }
        }

        public IAsyncCommand ClearScannedCommand { get; }
        public IAsyncCommand OkCommand { get; }
        SampleType currentType;
        public SampleType CurrentType
        {
            get => currentType;
            private set
            {
                if (currentType == value)
                    return;
                currentType = value;
                OnPropertyChanged();
            }
        }

        public IServerFlags ServerFlags { get; }

        public Settings CurrentSettings { get; }

        public IImageManager ImageManager { get; }
        public IFile File { get; }

        /// <summary>
        /// Selects which Fluid barcode field a scan result is written to, and names the failing
        /// code in validation alerts.
        /// </summary>
        public enum SampleType
        {
            Asset,
            Bottle,
            Syringe
        }

        /// <summary>
        /// Opens the NFC reader page, which calls GetNFCData as its post-processing step, so the
        /// result returns to this page model rather than being returned here.
        /// </summary>
        private Task AddScanNFCCommandAsync()
        {
            return PushPageModel<NfcReadPageModel, NfcReadPageModelData>(new NfcReadPageModelData()
            {
                PostProcessFxn = GetNFCData
            });
        }    

        private async Task NFCScan(SampleType type)
        {
            // Must be set before the scan starts, because the result is routed by whatever
            // CurrentType holds when it arrives.
            CurrentType = type;
            await AddScanNFCCommandAsync();
        }

        private async Task BarcodeScan(SampleType type)
        {
            CurrentType = type;
            await this.ScanBarcode();
        }
        int counter;
        public int Counter
        {
            get => counter;
            set
            {
                if(counter == value)
                    return;
                counter = value;
                OnPropertyChanged();
            }
        }
        public FluidSamplePageModel(
            ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer,
            IPlatform platform, IUserSettings userSettings, IServerFlags serverFlags,
            IIOC ioc, Settings currentSettings, IPermissionChecker permissions, IBarcodeReader barcodeReader, IImageManager imageManager, IFile file) :
            base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
        {
            ServerFlags = serverFlags;
            CurrentSettings = currentSettings;
            ImageManager = imageManager;
            PermissionChecker = permissions;
            BarcodeReader = barcodeReader;
            File = file;
            // Every command is wrapped through AddCommand. The three NFC and three barcode
            // commands differ only in the SampleType they pass.
            OkCommand = AddCommand(Save);
            CancelCommand = AddCommand(ExitFluidSample);
            ScanNFCCommandAsset = AddCommand(() => NFCScan(SampleType.Asset));
            ScanNFCCommandBottle = AddCommand(() => NFCScan(SampleType.Bottle));
            ScanNFCCommandSyringe = AddCommand(() => NFCScan(SampleType.Syringe));
            ScanBarcodeCommandAsset = AddCommand(() => BarcodeScan(SampleType.Asset));
            ScanBarcodeCommandBottle = AddCommand(() => BarcodeScan(SampleType.Bottle));
            ScanBarcodeCommandSyringe = AddCommand(() => BarcodeScan(SampleType.Syringe));
        }

        /// <summary>
        /// Failed NFC reads are dropped silently. Only a successful read's data enters the same
        /// routing path as a barcode.
        /// </summary>
        public async Task GetNFCData(NfcResult outcome)
        {
            if (outcome.Success)
            {
                await OnBarcodeNFCReadAsync(outcome.Data);
            }
        }

        public async Task ExitFluidSample()
        {
            await PopPageModel();
        }

        public async Task Save()
        {
            // On failure the page stays open and the alert shows the enum name of the first
            // failing type and its code, which is empty text when no code was entered.
            if (!ValidateSavedBarCodes(
                out string message,
                out SampleType invalidType,
                CurrentSettings,
                IndicatorReading))
            {
                await this.DisplayAlert(
                    Resources.IndicatorReadingBarcodeErrorTitle,
                    string.Format(CultureInfo.InvariantCulture, Resources.IndicatorReadingBarcodeInvalid, Enum.GetName(typeof(SampleType), invalidType), message),
                Resources.IndicatorReadingBarcodeOk);
            }
            else
            {
                // Persists the reading's current check sheet together with server options, the
                // current employee, image handling and the photo size limit. The page is popped
                // only after this await completes.
                await SQL.SaveCheckSheetAsync(
                ServerFlags.SupportsChecksheetDownload,
                ServerFlags.AutoAssignChecksheetLoggedinUser,
                Reading?.CurrentCheckSheet,
                CurrentSettings?.CurrentEmployee,
                ImageManager,
                UserSettings?.MaximumPhotoSize,
                File,
                Trace);

                await PopPageModel();

            }
        }

        public override void Initialize(IReadingPageModel initData)
        {
            base.Initialize(initData);
            Reading = initData;
            // Only an IndicatorReadingPageModel fills Fluid and IndicatorReading. Any other
            // reading type leaves both unset.
            if (Reading is IndicatorReadingPageModel rd)
            {
                if (rd.Item.FluidSampleInfo is null)
                {
                    // Created lazily with a fresh id, a back-reference to the reading and IsNew
                    // set. Reopening the page therefore reuses the existing sample info and keeps
                    // barcodes entered earlier.
                    rd.Item.FluidSampleInfo = new FluidSampleInfo()
                    {
                        UniversalID = Guid.NewGuid(),
                        IndicatorReading = rd.Item,
                        IsNew = true
                    };
                }
                Fluid = rd.Item.FluidSampleInfo;
                IndicatorReading = rd.Item;
            }
        }

        public async override Task ViewIsAppearingAsync()
        {
            await base.ViewIsAppearingAsync();
            // Registered after the base appearing logic runs, so barcode results reach this page
            // only while it is shown. The reader is uninitialized again when the view disappears.
            BarcodeReader.RegisterBarcodeListener(this);
        }

        protected async override Task ViewIsDisappearingAsync()
        {
            await base.ViewIsDisappearingAsync();
            BarcodeReader.Uninitialize();
        }

        public async Task OnBarcodeNFCReadAsync(string barcode)
        {
            // The event is recorded for every incoming code, before it is routed and whatever its
            // type.
            Trace.TrackEvent<IndicatorDetailPageModel>("Scanned Barcode");
            switch (CurrentType)
            {
                case SampleType.Asset:
                    Fluid.AssetBarCode = barcode;
                    break;
                case SampleType.Bottle:
                    Fluid.BottleBarCode = barcode;
                    break;
                case SampleType.Syringe:
                    Fluid.SyringeBarCode = barcode;
                    break;
                // Reached only when CurrentType holds a value outside the three named members.
                default:
                    await this.DisplayAlert(Resources.IndicatorReadingBarcodeErrorTitle, string.Format(CultureInfo.InvariantCulture, Resources.IndicatorReadingBarcodeInvalid, barcode), null, Resources.IndicatorReadingBarcodeOk);
                    break;
            }
        }

        private static bool IsValidBarCode(SampleType type, string barCode,
            Settings settings = null, IndicatorReading reading = null)
        {
            bool res = false;
            // Null, empty or whitespace codes always fail, regardless of type.
            if (string.IsNullOrWhiteSpace(barCode))
                return false;
            switch (type)
            {
                case SampleType.Asset:
                    // The code must equal the barcode string of the indicator's parent asset. Any
                    // missing link in that chain yields null, which cannot equal the non-blank
                    // code, so the check fails.
                    res = barCode == reading?.IndicatorToRead?.ParentAsset?.BarCode?.BarCodeString;
                    break;
                case SampleType.Bottle:
                    // Valid only if some label is unused and carries this exact string. For
                    // example, code "B1" fails against labels {Used=true,"B1"} and
                    // {Used=false,"B2"}, because the only match is already used.
                    res = settings.FluidSampleBottleLabels.Any(x => x?.Used == false && x?.BarCode?.BarCodeString == barCode);
                    break;
                case SampleType.Syringe:
                    res = settings.FluidSampleSyringeLabels.Any(x => x?.Used == false && x?.BarCode?.BarCodeString == barCode);
                    break;
                default:
                    res = false;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Checks the asset, then the bottle, then the syringe code, and returns at the first
        /// failure with that code and its type. When all pass, the message is empty and the type
        /// stays at its Asset default.
        /// </summary>
        public static bool ValidateSavedBarCodes(out string invalidMessage,out SampleType invalidType,
           Settings settings, IndicatorReading reading)
        {
            bool res = true;
            invalidMessage = "";
            invalidType = SampleType.Asset;
            // Only the reading is passed for the asset check and only the settings for the bottle
            // and syringe checks, matching what IsValidBarCode reads for each type.
            if(!IsValidBarCode(SampleType.Asset, reading.FluidSampleInfo?.AssetBarCode, reading: reading))
            {
                invalidMessage = reading.FluidSampleInfo?.AssetBarCode;
                invalidType = SampleType.Asset;
                return false;
            }

            if (!IsValidBarCode(SampleType.Bottle, reading.FluidSampleInfo?.BottleBarCode, settings: settings))
            {
                invalidMessage = reading.FluidSampleInfo?.BottleBarCode;
                invalidType = SampleType.Bottle;
                return false;
            }

            if (!IsValidBarCode(SampleType.Syringe, reading.FluidSampleInfo?.SyringeBarCode, settings: settings))
            {
                invalidMessage = reading.FluidSampleInfo?.SyringeBarCode;
                invalidType = SampleType.Syringe;
                return false;
            }
            return res;
        }

        /// <summary>
        /// Hands the base page's navigation methods and platform to the barcode listener contract,
        /// so the scanning helpers can present pages and use the platform for this page.
        /// </summary>
        IPageModelCoreMethods IBarcodeListener.CoreMethods => CoreMethods;

        IPlatform IBarcodeListener.Platform => Platform;
    }

}

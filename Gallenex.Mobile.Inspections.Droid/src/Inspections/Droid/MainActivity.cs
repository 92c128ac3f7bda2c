using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using FreshMvvm;
using GALLENEX.Mobile.Common.Droid.Startup;
using Gallenex.Mobile.Core.Barcodes;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Droid.Services;
using Xamarin.Forms.Platform.Android;

namespace Gallenex.Mobile.Inspections.Droid
{
    /// <summary>
    /// The app's only activity: starts Xamarin.Forms, registers the services only the platform can
    /// give, and loads the app with the deep link the intent carries.
    /// </summary>
    [Activity(Label = "Gallenex Mobile Inspections", MainLauncher = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "gallenex")]
    public class MainActivity : FormsAppCompatActivity
    {
        private readonly NfcService nfc = new NfcService();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.Init(bundle);

            FreshIOC.Container.Register<IBarcodeReader>(new BarcodeReader(this));
            FreshIOC.Container.Register<INfc>(nfc);
            FreshIOC.Container.Register<IManagedConfigurationWrapper>(new ManagedConfigurationWrapper(this));
            FreshIOC.Container.Register<IReadMediaImagesPermission>(new ReadMediaImagesPermission());

            // A link such as gallenex://activity?computer=…&activity=… opens that level directly.
            LoadApplication(new App(Intent?.Data?.Host, Intent?.Data?.Query));
        }

        public override void OnBackPressed() => this.HandleBackPressed(base.OnBackPressed);

        /// <summary>Tags come near while the app is in front; a link that arrives mid-session pops back first.</summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent?.Action == NfcAdapter.ActionNdefDiscovered)
            {
                nfc.OnTagDiscovered(intent);
            }
            else if (intent?.Data != null && FreshIOC.Container.Resolve<IPlatform>() is PlatformService platform)
            {
                platform.SetLink(intent.Data.Host, intent.Data.Query, true);
            }
        }
    }
}

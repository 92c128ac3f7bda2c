/*
 * Sets up the inspections app. The constructor sets the login title, loads the XAML, registers
 * services in the FreshMvvm container as singletons, and starts navigation at the computer list
 * page model. On start, it runs the shared startup with a per-platform key string and then moves
 * cached data into the database. Sleep and resume are logged, and resume also sets a flag and
 * raises this class's own Resumed event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Gallenex.Mobile.Core;
using Gallenex.Mobile.Core.Interfaces;

using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Inspections.Services;

using FreshMvvm;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections
{
    public partial class App
    {
        internal const string APP_NAME = "GallenexMobileInspections";

        private static readonly IReadOnlyDictionary<string, string> AppSecrets = new Dictionary<string, string>()
        {
            { "Android_Store", "<android-store-app-secret>" },
            { "Android_Development", "<android-development-app-secret>" },
            { "iOS_Store", "<ios-store-app-secret>" },
            { "iOS_Development", "<ios-development-app-secret>" },
        };

        /// <summary>
        /// Declared with new, so it hides the base member; it is raised with a null sender.
        /// </summary>
        public new event EventHandler Resumed;

        private static string GetAppCenterTokenString()
        {
            var env = "_Development";
            //build not support conditional *string builds, yet?
            env = "_Store";
            // The result has the form "android=<value>;ios=<value>". Because the second assignment
            // to env replaces the first, the lookups use the "Android_Store" and "iOS_Store"
            // entries.
            return $"android={AppSecrets["Android" + env]};ios={AppSecrets["iOS" + env]}";
        }

        public App(string linkLocation = null, string linkQueries = null) : base(linkLocation, linkQueries)
        {
            AppTitle = Inspections.Resources.LoginTitle;
            InitializeComponent();

            RegisterTypes();

            this.SetupNavigationStack<ComputerListPageModel>();
        }

        #region Implementation of ICoreApp

        public override ITableTypeProvider TableTypeProvider
        {
            get
            {
                // Each read builds a new provider instance.
                return new TableTypeProvider();
            }
        }

        #endregion

        protected static async Task TransferCache()
        {
            var transfer = new CacheTransfer(SQL, SecureStorage, ServerFlags, Trace);
            await transfer.TransferCacheToDatabase();
        }

        protected override async void OnStart()
        {
            OnStartCommon(GetAppCenterTokenString());
            // The cache transfer starts only after the common startup has run.
            await TransferCache();
        }

        protected override void OnSleep()
        {
            FreshIOC.Container.Resolve<IEventTrace>().TrackEvent<App>("Sleep and possibly close");
        }

        protected override void OnResume()
        {
            FreshIOC.Container.Resolve<IEventTrace>().TrackEvent<App>("Resumed");
            IsResuming = true;
            // IsResuming is set before handlers run, so they can read it.
            this.Resumed?.Invoke(null, new System.EventArgs());
        }

        private static void RegisterTypes()
        {
            FreshIOC.Container.Register<IDataRepository, DataRepository>().AsSingleton();
            // DataRepository serves both repository interfaces.
            FreshIOC.Container.Register<ICoreDataRepository, DataRepository>().AsSingleton();
            FreshIOC.Container.Register<IReleaseNotes, ReleaseNotes>().AsSingleton();
            FreshIOC.Container.Register<IPhotoRotate, PhotoRotate>().AsSingleton();
        }
    }
}

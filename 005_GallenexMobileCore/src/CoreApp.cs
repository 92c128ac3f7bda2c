// COMPILE STUB for the non-UI half of the core: CoreApp belongs to the UI half, whose writer replaces this file.
// Signatures as 001's App uses them (gaps/core-services.md §2.2).
using System;
using FreshMvvm;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core
{
    public abstract class CoreApp : Application, ICoreApp
    {
        protected CoreApp(string linkLocation = null, string linkQueries = null)
        {
        }

        public abstract ITableTypeProvider TableTypeProvider { get; }

        public static ISQLiteInstance SQL => FreshIOC.Container.Resolve<ISQLiteInstance>();

        public static ISecure SecureStorage => FreshIOC.Container.Resolve<ISecure>();

        public static IServerFlags ServerFlags => FreshIOC.Container.Resolve<IServerFlags>();

        public static IEventTrace Trace => FreshIOC.Container.Resolve<IEventTrace>();

        public string AppTitle { get; set; }

        public static bool IsResuming { get; set; }

        public event EventHandler Resumed;

        protected void OnStartCommon(string appCenterSecret)
        {
        }

        public void SetupNavigationStack<TPageModel>() where TPageModel : FreshBasePageModel
        {
        }
    }
}

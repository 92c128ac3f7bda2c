// Replacement for the navigation part of FreshMvvm 4.x (not served): page models bound to pages by naming
// convention (XPageModel shows XPage), push/pop with Init/ReverseInit, modal pages and named navigation services.
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when this model's page has been popped off its navigation stack.</summary>
        public event EventHandler PageWasPopped;

        public FreshBasePageModel PreviousPageModel { get; set; }

        public Page CurrentPage { get; set; }

        public IPageModelCoreMethods CoreMethods { get; set; }

        public string CurrentNavigationServiceName { get; set; } = Constants.DefaultNavigationServiceName;

        public virtual void Init(object initData)
        {
        }

        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void RaisePageWasPopped() => PageWasPopped?.Invoke(this, EventArgs.Empty);

        internal void WireEvents(Page page)
        {
            // These plain lambdas let the page keep the model reachable for as long as the page
            // lives; FreshMvvm subscribes these handlers through weak event handlers instead.
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }

    public static class Constants
    {
        public const string DefaultNavigationServiceName = "DefaultNavigationServiceName";
    }

    /// <summary>
    /// Declares only push, pop and the two alerts; the FreshMvvm interface also has members such as
    /// PopToRoot and DisplayActionSheet, which code written against this stub cannot call.
    /// </summary>
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PopPageModel(bool modal = false, bool animate = true);
        Task PopPageModel(object data, bool modal = false, bool animate = true);
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }

    /// <summary>
    /// Lacks PopToRoot, which the FreshMvvm navigation service also declares alongside PushPage and
    /// PopPage.
    /// </summary>
    public interface IFreshNavigationService
    {
        Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true);
        Task PopPage(bool modal = false, bool animate = true);
    }

    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel =>
            ResolvePageModel(typeof(T), initData);

        public static Page ResolvePageModel(Type pageModelType, object initData = null) =>
            ResolvePageModel(initData, (FreshBasePageModel)FreshIOC.Container.Resolve(pageModelType));

        /// <summary>Finds the page by name (PageModel → Page), binds it to the model, then calls Init.</summary>
        public static Page ResolvePageModel(object initData, FreshBasePageModel pageModel)
        {
            var modelType = pageModel.GetType();
            var name = modelType.AssemblyQualifiedName.Replace("PageModel", "Page").Replace("ViewModel", "Page");
            var pageType = Type.GetType(name)
                ?? modelType.Assembly.GetType(modelType.FullName.Replace("PageModel", "Page").Replace("ViewModel", "Page"))
                ?? throw new InvalidOperationException("No page found for " + modelType.FullName);
            var page = (Page)FreshIOC.Container.Resolve(pageType);
            pageModel.WireEvents(page);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page currentPage;
        readonly FreshBasePageModel currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            this.currentPage = currentPage;
            currentPageModel = pageModel;
        }

        public Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var pageModel = FreshIOC.Container.Resolve<T>();
            var page = FreshPageModelResolver.ResolvePageModel(data, pageModel);
            pageModel.PreviousPageModel = currentPageModel;
            pageModel.CurrentNavigationServiceName = currentPageModel.CurrentNavigationServiceName;
            return Navigation.PushPage(page, pageModel, modal, animate);
        }

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            if (data != null)
                currentPageModel.PreviousPageModel?.ReverseInit(data);
            await PopPageModel(modal, animate);
        }

        public Task PopPageModel(bool modal = false, bool animate = true) => Navigation.PopPage(modal, animate);

        public Task DisplayAlert(string title, string message, string cancel) => currentPage.DisplayAlert(title, message, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            currentPage.DisplayAlert(title, message, accept, cancel);

        IFreshNavigationService Navigation =>
            FreshIOC.Container.Resolve<IFreshNavigationService>(currentPageModel.CurrentNavigationServiceName);
    }

    /// <summary>A navigation page that serves as a named navigation service for the page models inside it.</summary>
    public class FreshNavigationContainer : NavigationPage, IFreshNavigationService
    {
        public FreshNavigationContainer(Page page)
            : this(page, Constants.DefaultNavigationServiceName)
        {
        }

        public FreshNavigationContainer(Page page, string navigationPageName)
            : base(page)
        {
            var pageModel = (FreshBasePageModel)page.BindingContext;
            pageModel.CurrentNavigationServiceName = navigationPageName;
            FreshIOC.Container.Register<IFreshNavigationService>(this, navigationPageName);
            Popped += (sender, e) => (e.Page.BindingContext as FreshBasePageModel)?.RaisePageWasPopped();
        }

        public Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true) =>
            modal ? Navigation.PushModalAsync(page is NavigationPage || page is TabbedPage || page is FlyoutPage ? page : new NavigationPage(page), animate)
                : Navigation.PushAsync(page, animate);

        public async Task PopPage(bool modal = false, bool animate = true)
        {
            if (!modal)
            {
                await Navigation.PopAsync(animate);
                return;
            }
            var popped = await Navigation.PopModalAsync(animate);
            var inner = (popped as NavigationPage)?.Navigation.NavigationStack.LastOrDefault() ?? popped;
            (inner?.BindingContext as FreshBasePageModel)?.RaisePageWasPopped();
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Controls
{
    /// <summary>
    /// The custom navigation bar of a page (set as NavigationPage.TitleView): its <see cref="Title"/> becomes the
    /// page's title in the bar, and its <see cref="ToolbarItems"/> become the page's toolbar items (primary ones as
    /// icons, secondary ones in the menu behind <see cref="SecondaryToolbarImageSource"/>); a
    /// <see cref="BindableToolbarItem"/> shows only while it is visible. The items get the page's binding context.
    /// </summary>
    public class TitleView : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(TitleView), null, propertyChanged: (b, o, n) => ((TitleView)b).ShowTitle());

        /// <summary>The icon of the secondary items' menu.</summary>
        public static readonly BindableProperty SecondaryToolbarImageSourceProperty =
            BindableProperty.Create(nameof(SecondaryToolbarImageSource), typeof(ImageSource), typeof(TitleView));

        public static readonly BindableProperty ToolbarItemsProperty =
            BindableProperty.Create(nameof(ToolbarItems), typeof(ICollection<ToolbarItem>), typeof(TitleView), defaultValueCreator: b => ((TitleView)b).CreateItems());

        /// <summary>True when the bar belongs to a detail area rather than the whole screen.</summary>
        public static readonly BindableProperty DetailToolbarProperty =
            BindableProperty.Create(nameof(DetailToolbar), typeof(bool), typeof(TitleView), false);

        private Page page;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource SecondaryToolbarImageSource
        {
            get => (ImageSource)GetValue(SecondaryToolbarImageSourceProperty);
            set => SetValue(SecondaryToolbarImageSourceProperty, value);
        }

        public ICollection<ToolbarItem> ToolbarItems => (ICollection<ToolbarItem>)GetValue(ToolbarItemsProperty);

        public bool DetailToolbar
        {
            get => (bool)GetValue(DetailToolbarProperty);
            set => SetValue(DetailToolbarProperty, value);
        }

        /// <summary>Puts the visible items on the page's toolbar, in this bar's order, after the page's own items.</summary>
        internal void Refresh()
        {
            if (page == null)
                return;
            var items = ToolbarItems.ToList();
            var shown = items.Where(i => !(i is BindableToolbarItem b) || b.IsVisible).ToList();
            var current = page.ToolbarItems.Where(items.Contains).ToList();
            if (current.SequenceEqual(shown))
                return;
            foreach (var item in current)
                page.ToolbarItems.Remove(item);
            foreach (var item in shown)
                page.ToolbarItems.Add(item);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            var parent = Parent as Page;
            if (parent == page)
                return;
            if (page != null)
                foreach (var item in ToolbarItems.Where(page.ToolbarItems.Contains).ToList())
                    page.ToolbarItems.Remove(item);
            page = parent;
            ShowTitle();
            Refresh();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in ToolbarItems)
                SetInheritedBindingContext(item, BindingContext);
            Refresh();
        }

        private ICollection<ToolbarItem> CreateItems()
        {
            var items = new ObservableCollection<ToolbarItem>();
            items.CollectionChanged += (sender, e) =>
            {
                foreach (var item in e.NewItems?.OfType<BindableToolbarItem>() ?? Enumerable.Empty<BindableToolbarItem>())
                    item.Owner = this;
                foreach (var item in e.NewItems?.OfType<ToolbarItem>() ?? Enumerable.Empty<ToolbarItem>())
                    SetInheritedBindingContext(item, BindingContext);
                if (e.Action != NotifyCollectionChangedAction.Add && page != null)
                    foreach (var item in page.ToolbarItems.Where(i => !items.Contains(i) && e.OldItems?.Contains(i) == true).ToList())
                        page.ToolbarItems.Remove(item);
                Refresh();
            };
            return items;
        }

        private void ShowTitle()
        {
            if (page != null && Title != null)
                page.Title = Title;
        }
    }

    /// <summary>
    /// A toolbar item that can be hidden by binding <see cref="IsVisible"/> (it then leaves the page's toolbar) and
    /// whose order can be bound through <see cref="Toolbar"/>.
    /// </summary>
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), true, propertyChanged: (b, o, n) => ((BindableToolbarItem)b).Show());

        public static readonly BindableProperty ToolbarProperty =
            BindableProperty.Create(nameof(Toolbar), typeof(ToolbarItemOrder), typeof(BindableToolbarItem), ToolbarItemOrder.Default,
                propertyChanged: (b, o, n) => ((ToolbarItem)b).Order = (ToolbarItemOrder)n);

        private object shownContext;
        private Page host;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public ToolbarItemOrder Toolbar
        {
            get => (ToolbarItemOrder)GetValue(ToolbarProperty);
            set => SetValue(ToolbarProperty, value);
        }

        /// <summary>The title view whose items this belongs to, if any.</summary>
        internal TitleView Owner { get; set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is Page page)
                host = page;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            shownContext = BindingContext;
        }

        /// <summary>
        /// Adds or removes the item. While the page hands out a new binding context it is walking its toolbar, so the
        /// change waits for the main thread's next turn.
        /// </summary>
        private void Show()
        {
            if (BindingContext != shownContext)
                Device.BeginInvokeOnMainThread(Apply);
            else
                Apply();
        }

        private void Apply()
        {
            if (Owner != null)
                Owner.Refresh();
            else if (host != null && IsVisible != host.ToolbarItems.Contains(this))
            {
                if (IsVisible)
                    host.ToolbarItems.Add(this);
                else
                    host.ToolbarItems.Remove(this);
            }
        }
    }
}

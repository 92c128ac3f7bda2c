// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android.dll): the activity
// that hosts the app, renderer bases, image source handlers and the colour/font extensions. Renderers
// are created by the device screen for the elements they are registered for (the platform's own serve search bars, web
// views and carousels no export claims); they draw nothing.
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using ABitmap = Android.Graphics.Bitmap;
using Bundle = Android.OS.Bundle;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        enum State { None, Create, Start, Restart, Resume, Pause, Stop, Destroy }

        State previous, current;
        Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            global::Android.DeviceScreen.Current?.Load(this, application);
        }

        protected internal override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Move(State.Create); }
        protected internal override void OnStart() { base.OnStart(); Move(State.Start); }
        protected internal override void OnRestart() { base.OnRestart(); Move(State.Restart); }
        protected internal override void OnResume() { base.OnResume(); Move(State.Resume); }
        protected internal override void OnPause() { base.OnPause(); Move(State.Pause); }
        protected internal override void OnStop() { base.OnStop(); Move(State.Stop); }
        protected internal override void OnDestroy() { base.OnDestroy(); Move(State.Destroy); }

        /// <summary>The application hears start, resume and sleep from the activity's lifecycle, as on Android.</summary>
        void Move(State next)
        {
            previous = current;
            current = next;
            if (previous == State.Create && next == State.Start)
            {
                application?.SendStart();
            }
            else if (previous == State.Restart && next == State.Start)
            {
                application?.SendResume();
            }
            else if (previous == State.Pause && next == State.Stop)
            {
                application?.SendSleep();
            }
        }

        /// <summary>Back goes to the top modal page or the main page; unhandled, the activity's own back runs.</summary>
        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            var root = modal ?? main;
            if (root != null && root.SendBackButtonPressed())
            {
                return;
            }

            if (modal != null)
            {
                main.Navigation.PopModalAsync();
                return;
            }

            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public global::Android.Views.View View => this;

        public global::Android.Views.ViewGroup ViewGroup => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnPropertyChanged;
            }

            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
            => ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public void Dispose() => SetElement(null);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(AContext context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default;

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
    {
        public SearchBarRenderer(AContext context) : base(context) { }

        protected override global::Android.Widget.SearchView CreateNativeControl() => new global::Android.Widget.SearchView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(CreateNativeControl());
            }

            if (Control != null && e.NewElement != null)
            {
                Control.QueryHint = e.NewElement.Placeholder;
                Control.SetQuery(e.NewElement.Text, false);
            }
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(AContext context) : base(context) { }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                var web = CreateNativeControl();
                web.Settings.JavaScriptEnabled = true;
                web.Settings.DomStorageEnabled = true;
                SetNativeControl(web);
            }
        }
    }

    public abstract class ItemsViewRenderer<TItemsView> : VisualElementRenderer<TItemsView> where TItemsView : ItemsView
    {
        protected ItemsViewRenderer(AContext context) : base(context) { }

        public virtual void OnChildAttachedToWindow(global::Android.Views.View child) { }
    }

    /// <summary>
    /// Keeps the carousel's Position and CurrentItem in step with the item its list shows, as Xamarin.Forms'
    /// renderer does: a change of either makes the list scroll on a later turn, and the scroll sets both.
    /// </summary>
    public class CarouselViewRenderer : ItemsViewRenderer<ItemsView>
    {
        /// <summary>A pending jump to a position (-1: none); the head's fix reads and clears it by name.</summary>
        private int _gotoPosition = -1;

        /// <summary>A scroll to <see cref="_gotoPosition"/> is under way; it ends on a later turn of the UI loop.</summary>
        private bool _scrolling;

        /// <summary>The target of a first jump to 0, which scrolls nowhere, so no scroll ends it: the next Position scrolls back to it.</summary>
        private bool _stale;

        public CarouselViewRenderer(AContext context) : base(context) { }

        CarouselView Carousel => Element as CarouselView;

        System.Collections.Generic.List<object> Items => Carousel?.ItemsSource?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();

        /// <summary>At the first layout the current item wins over the position; without one the position's item becomes current.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<ItemsView> e)
        {
            base.OnElementChanged(e);
            var first = _gotoPosition = Carousel == null ? -1 : InitialPosition();
            Scrolled();
            if (_stale = first == 0) _gotoPosition = 0;
        }

        /// <summary>As the platform's renderer: a new list, Position or CurrentItem makes the list scroll, and the scroll sets both.</summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Carousel == null) return;
            if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName) JumpTo(InitialPosition());
            else if (e.PropertyName == CarouselView.PositionProperty.PropertyName) JumpTo(_stale && _gotoPosition != -1 ? _gotoPosition : Carousel.Position);
            else if (e.PropertyName == CarouselView.CurrentItemProperty.PropertyName) JumpTo(Items.IndexOf(Carousel.CurrentItem));
        }

        int InitialPosition()
        {
            var items = Items;
            var position = items.IndexOf(Carousel.CurrentItem);
            return position >= 0 ? position : Math.Clamp(Carousel.Position, 0, Math.Max(0, items.Count - 1));
        }

        /// <summary>A jump scrolls later; a newer jump replaces one not yet made; none is needed when Position and CurrentItem agree.</summary>
        void JumpTo(int position)
        {
            var items = Items;
            if (position < 0 || position >= items.Count) return;
            if (position == Carousel.Position && Equals(items[position], Carousel.CurrentItem))
            {
                if (!_stale) _gotoPosition = -1;
                return;
            }

            _gotoPosition = position;
            if (_scrolling) return;
            _scrolling = true;
            Device.BeginInvokeOnMainThread(Scrolled);
        }

        /// <summary>The end of a scroll: the carousel is told its position and current item.</summary>
        void Scrolled()
        {
            _scrolling = _stale = false;
            var (items, position) = (Items, _gotoPosition);
            _gotoPosition = -1;
            if (Carousel == null || position < 0 || position >= items.Count) return;
            IElementController controller = Carousel;
            controller.SetValueFromRenderer(CarouselView.PositionProperty, position);
            controller.SetValueFromRenderer(CarouselView.CurrentItemProperty, items[position]);
        }
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<ABitmap> LoadImageAsync(ImageSource imagesource, AContext context, CancellationToken cancelationToken = default);
    }

    /// <summary>The platform's font image handler, which the head's FontImageSourceHandlerWrapper holds; the wrapper draws by itself.</summary>
    public sealed class FontImageSourceHandler { }

    public static class ColorExtensions
    {
        static int Byte(double component) => (int)Math.Round(Math.Clamp(component, 0, 1) * 255);

        public static AColor ToAndroid(this Color self) => new AColor(Byte(self.R), Byte(self.G), Byte(self.B), Byte(self.A));
    }

    public static class FontExtensions
    {
        /// <summary>The typeface of a font family: an [ExportFont] font of the app, else the system's family of that name.</summary>
        public static global::Android.Graphics.Typeface ToTypeFace(string fontFamily, FontAttributes attr = FontAttributes.None)
        {
            var style = (attr.HasFlag(FontAttributes.Bold) ? global::Android.Graphics.TypefaceStyle.Bold : 0)
                | (attr.HasFlag(FontAttributes.Italic) ? global::Android.Graphics.TypefaceStyle.Italic : 0);
            if (string.IsNullOrEmpty(fontFamily))
            {
                return global::Android.Graphics.Typeface.Default;
            }

            var (hasFont, path) = FontRegistrar.HasFont(fontFamily);
            return hasFont && path != null
                ? global::Android.Graphics.Typeface.CreateFromFile(path)
                : global::Android.Graphics.Typeface.Create(fontFamily, style);
        }
    }
}

// Stand-in for Mono.Android's views: View, ViewGroup, Android.Widget.SearchView and
// Android.Webkit.WebView, as far as renderers use them. Nothing is drawn: the device screen prints
// the Xamarin.Forms elements; these native views only hold what renderers set.
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Views
{
    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    public class View
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Resources.System;
        public int Id { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Color BackgroundColor { get; private set; } = Color.Transparent;
        public LayerType LayerType { get; private set; }

        public virtual View FindViewById(int id) => id != 0 && Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public virtual void SetBackgroundColor(Color color) => BackgroundColor = color;
        public virtual void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child)
        {
            // Android's ViewGroup gives a child without layout parameters wrap-content in both
            // directions and throws if the child already has a parent; here the width is
            // match-parent and no parent is checked.
            child.LayoutParameters ??= new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            children.Add(child);
        }

        public virtual void RemoveView(View child) => children.Remove(child);

        public override View FindViewById(int id)
        {
            var found = base.FindViewById(id);
            for (var i = 0; found == null && i < children.Count; i++)
            {
                found = children[i].FindViewById(id);
            }

            return found;
        }

        public void Layout(int l, int t, int r, int b) => OnLayout(true, l, t, r, b);

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    /// <summary>A search field; like Android's it holds a "search_plate" view behind the text, drawn as an underline.</summary>
    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context)
        {
            var plate = new View(context) { Id = Resources.GetIdentifier("android:id/search_plate", null, null) };
            plate.SetBackgroundColor(Color.Black);
            AddView(plate);
        }

        public string Query { get; private set; }
        public string QueryHint { get; set; }
        /// <summary>
        /// The submit flag is ignored, whereas Android's SearchView submits the query when it is
        /// true.
        /// </summary>
        public void SetQuery(string query, bool submit) => Query = query;
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public void LoadUrl(string url) => Url = url;
        /// <summary>
        /// Only the base URL is kept; Android's WebView loads the data as the page.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Url = baseUrl;
    }
}

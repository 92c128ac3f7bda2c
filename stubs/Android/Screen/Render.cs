// Part of the Android stand-in's device screen: what the display shows. The pages on screen get
// Appearing/Disappearing as the platform gives them, then the current page is printed as text:
// title, tabs, toolbar, numbered elements, list items through their templates, popups and dialogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Essentials = Xamarin.Essentials;

namespace Android
{
    public sealed partial class DeviceScreen
    {
        const int DialogLayer = 1000;
        /// <summary>
        /// The screen is one fixed 411 by 835 rectangle, and every page is laid out to it. A real
        /// device takes its size from its own display, and that size changes when the device
        /// rotates.
        /// </summary>
        static readonly Rectangle Display = new Rectangle(0, 0, 411, 835);
        readonly ConditionalWeakTable<Element, Dictionary<object, Element>> itemViews = new();
        readonly ConditionalWeakTable<VisualElement, object> renderers = new();
        readonly ConditionalWeakTable<ImageSource, object> drawnIcons = new();
        List<Page> shown = new List<Page>();

        sealed class Snapshot
        {
            public readonly StringBuilder Lines = new StringBuilder();
            public readonly List<Target> Targets = new List<Target>();
            public readonly List<ItemEntry> Items = new List<ItemEntry>();
            public readonly List<CarouselView> Carousels = new List<CarouselView>();
            public readonly List<RefreshView> Refreshers = new List<RefreshView>();
            public readonly Dictionary<Element, ItemEntry> ItemRoots = new Dictionary<Element, ItemEntry>();
            public int Layer;
            public string Text => Lines.ToString();

            public int Add(object element, string text, bool numbered = true)
            {
                var number = numbered ? Targets.Count(t => t.Number > 0) + 1 : 0;
                Targets.Add(new Target { Number = number, Element = element, Text = text, Layer = Layer });
                return number;
            }
        }

        sealed class Target
        {
            public int Number;
            public object Element;
            public string Text;
            public int Layer;
        }

        sealed class ItemEntry
        {
            public int Number;
            public Element Owner;
            public object Item;
            public Element View;
            public Cell Cell;
            public int Index;
            public int Layer;
        }

        sealed class DialogButton
        {
            public Dialog Dialog;
            public int Index;
        }

        sealed class Dialog
        {
            public string Kind, Title, Message, Placeholder, Text;
            public readonly List<(string text, Action choose)> Buttons = new List<(string, Action)>();
            public Action Cancel;

            public static Dialog Alert(AlertArguments a)
            {
                var d = new Dialog { Kind = "alert", Title = a.Title, Message = a.Message, Cancel = () => a.SetResult(false) };
                if (a.Accept != null) d.Buttons.Add((a.Accept, () => a.SetResult(true)));
                if (a.Cancel != null) d.Buttons.Add((a.Cancel, () => a.SetResult(false)));
                return d;
            }

            public static Dialog Sheet(ActionSheetArguments a)
            {
                var d = new Dialog { Kind = "choose", Title = a.Title, Cancel = () => a.SetResult(a.Cancel) };
                foreach (var text in new[] { a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>()).Append(a.Cancel).Where(t => t != null))
                {
                    d.Buttons.Add((text, () => a.SetResult(text)));
                }

                return d;
            }

            public static Dialog Prompt(PromptArguments a)
            {
                var d = new Dialog { Kind = "prompt", Title = a.Title, Message = a.Message, Placeholder = a.Placeholder, Text = a.InitialValue ?? string.Empty };
                d.Cancel = () => a.SetResult(null);
                d.Buttons.Add((a.Accept ?? "OK", () => a.SetResult(d.Text)));
                d.Buttons.Add((a.Cancel ?? "Cancel", () => a.SetResult(null)));
                return d;
            }
        }

        Page Root => Application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application?.MainPage;

        static IEnumerable<Page> Chain(Page page)
        {
            if (page == null) yield break;
            yield return page;
            var inner = page is FlyoutPage flyout ? new[] { flyout.Flyout, flyout.Detail }
                : page is IPageContainer<Page> container ? new[] { container.CurrentPage }
                : Array.Empty<Page>();
            foreach (var child in inner.SelectMany(Chain)) yield return child;
        }

        /// <summary>Appearing/Disappearing for pages that came on or went off the screen, and a layout for new ones.</summary>
        bool SyncPages()
        {
            if (background || ended) return false;
            var now = Chain(Root).Concat(PopupNavigation.Instance.PopupStack.SelectMany(Chain)).Distinct().ToList();
            var changed = false;
            foreach (var page in shown.AsEnumerable().Reverse().Where(p => !now.Contains(p)))
            {
                changed = true;
                Guard(page.SendDisappearing);
            }

            foreach (var page in now.Where(p => !shown.Contains(p)))
            {
                changed = true;
                page.IsPlatformEnabled = true;
                Guard(page.SendAppearing);
            }

            shown = now;
            return changed;
        }

        void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Crash(e); }
        }

        Snapshot Render()
        {
            var f = new Snapshot();
            if (ended)
            {
                f.Lines.AppendLine("=== (the app has ended) ===");
                return f;
            }

            if (background)
            {
                f.Lines.AppendLine("=== (home screen) ===");
                f.Lines.AppendLine("   the app is in the background: `resume` brings it back");
                return f;
            }

            var root = Root;
            var chain = Chain(root).ToList();
            f.Lines.AppendLine($"=== {TitleOf(root)} ===");
            var status = new List<string>();
            if (Essentials.Connectivity.NetworkAccess == Essentials.NetworkAccess.None) status.Add("offline");
            if (chain.Any(p => p.IsBusy)) status.Add("busy");
            if (status.Count > 0) f.Lines.AppendLine($"({string.Join(", ", status)})");
            foreach (var tabbed in chain.OfType<TabbedPage>())
            {
                f.Lines.AppendLine("tabs: " + string.Join(" ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? $"[{c.Title}]" : c.Title)));
            }

            var tools = chain.SelectMany(p => p.ToolbarItems).ToList();
            if (tools.Count > 0)
            {
                string Tool(ToolbarItem t)
                {
                    var text = string.IsNullOrEmpty(t.Text) ? ImageName(t.IconImageSource) : t.Text;
                    var twin = f.Targets.Any(x => x.Element is ToolbarItem && x.Text == text);
                    f.Add(t, text, numbered: false);
                    // An item labelled like another one is told (and tapped) by its icon.
                    var icon = twin && t.IconImageSource != null ? ImageName(t.IconImageSource) : null;
                    if (icon != null) f.Add(t, icon, numbered: false);
                    return $"[{text}{(icon != null ? $" ({icon})" : string.Empty)}]" + (t.IsEnabled ? string.Empty : "(off)");
                }

                var primary = tools.Where(t => t.Order != ToolbarItemOrder.Secondary).Select(Tool).ToList();
                var menu = tools.Where(t => t.Order == ToolbarItemOrder.Secondary).Select(Tool).ToList();
                f.Lines.AppendLine("toolbar: " + string.Join(" ", primary) + (menu.Count > 0 ? "   menu: " + string.Join(" ", menu) : string.Empty));
            }

            RenderPage(f, root);
            var popups = PopupNavigation.Instance.PopupStack;
            for (var i = 0; i < popups.Count; i++)
            {
                f.Layer = i + 1;
                f.Lines.AppendLine(string.IsNullOrEmpty(popups[i].Title) ? "--- popup ---" : $"--- popup: {popups[i].Title} ---");
                RenderPage(f, popups[i]);
            }

            f.Layer = DialogLayer;
            foreach (var dialog in dialogs)
            {
                f.Lines.AppendLine($"--- {dialog.Kind}: {dialog.Title} ---");
                if (!string.IsNullOrEmpty(dialog.Message)) f.Lines.AppendLine("   " + dialog.Message.Replace("\n", "\n   "));
                if (dialog.Kind == "prompt")
                {
                    f.Lines.AppendLine($"{f.Add(dialog, dialog.Placeholder ?? string.Empty),2} [{dialog.Placeholder}] = {dialog.Text}");
                }

                f.Lines.AppendLine(string.Join(dialog.Kind == "choose" ? "\n" : "  ", dialog.Buttons.Select((b, i) =>
                    $"{f.Add(new DialogButton { Dialog = dialog, Index = i }, b.text),2} <{b.text}>")));
            }

            if (gallery != null) f.Lines.AppendLine("--- gallery: type the path of a picture, or `back` ---");
            return f;
        }

        static string TitleOf(Page page) => page switch
        {
            null => "(no page)",
            FlyoutPage flyout when string.IsNullOrEmpty(flyout.Title) => TitleOf(flyout.Detail),
            NavigationPage nav => TitleOf(nav.CurrentPage),
            _ => string.IsNullOrEmpty(page.Title) ? $"({page.GetType().Name})" : page.Title,
        };

        void RenderPage(Snapshot f, Page page)
        {
            switch (page)
            {
                case null:
                    return;
                case FlyoutPage flyout:
                    f.Lines.AppendLine("-- flyout --");
                    RenderPage(f, flyout.Flyout);
                    f.Lines.AppendLine("-- detail --");
                    RenderPage(f, flyout.Detail);
                    return;
                case IPageContainer<Page> container:
                    RenderPage(f, container.CurrentPage);
                    return;
            }

            if (page.Bounds != Display) Guard(() => page.Layout(Display));
            var titleView = NavigationPage.GetTitleView(page);
            if (titleView != null) RenderElement(f, titleView, null);
            foreach (var child in ((IElementController)page).LogicalChildren.Where(c => c != titleView))
            {
                RenderElement(f, child, null);
            }
        }

        /// <summary>Prints an element (or, inside a list item, adds it to the item's parts) and its visible children.</summary>
        void RenderElement(Snapshot f, Element element, List<string> parts)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible) return;
                visual.IsPlatformEnabled = true;
                EnsureRenderer(visual);
            }

            void Emit(string text, string matchText = null, bool numbered = true)
            {
                var off = element is VisualElement v && !v.IsEnabled ? "(off)" : string.Empty;
                if (parts != null && element is Label)
                {
                    f.Add(element, matchText ?? text, numbered: false);
                    parts.Add(text);
                }
                else if (parts != null)
                {
                    parts.Add(numbered ? $"{f.Add(element, matchText ?? text)} {text}{off}" : text);
                }
                else
                {
                    f.Lines.AppendLine(numbered ? $"{f.Add(element, matchText ?? text),2} {text}{off}" : $"   {text}");
                }
            }

            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text)) Emit(OneLine(text), text);
                    return;
                case Entry entry:
                    Emit($"[{entry.Placeholder}] = {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", entry.Placeholder);
                    return;
                case Editor editor:
                    Emit($"[{editor.Placeholder}] = {OneLine(editor.Text)}", editor.Placeholder);
                    return;
                case SearchBar search:
                    var plate = renderers.TryGetValue(search, out var sr) && sr is SearchBarRenderer bar && bar.Control != null
                        ? bar.Control.FindViewById(bar.Control.Resources.GetIdentifier("android:id/search_plate", null, null)) : null;
                    var underline = plate != null && plate.BackgroundColor != global::Android.Graphics.Color.Transparent ? " (underlined)" : string.Empty;
                    Emit($"search [{search.Placeholder}] = {search.Text}{underline}", search.Placeholder);
                    return;
                case Button button:
                    var caption = string.IsNullOrEmpty(button.Text) ? ImageName(button.ImageSource)
                        : button.Text.All(c => c >= '\uE000' && c <= '\uF8FF') ? "icon " + string.Join(" ", button.Text.Select(c => ((int)c).ToString("x")))
                        : button.Text;
                    Emit($"<{caption}>", caption);
                    return;
                case ImageButton imageButton:
                    Emit($"<{ImageName(imageButton.Source)}>", ImageName(imageButton.Source));
                    return;
                case Image image:
                    if (IsTappable(image)) Emit($"<{ImageName(image.Source)}>", ImageName(image.Source));
                    else if (!(image.Source is FontImageSource) && image.Source != null) Emit($"(image {ImageName(image.Source)})", numbered: false);
                    return;
                case Switch toggle:
                    Emit("switch: " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case CheckBox check:
                    Emit(check.IsChecked ? "[x]" : "[ ]");
                    return;
                case RadioButton radio:
                    Emit($"({(radio.IsChecked ? "*" : " ")}) {radio.Content}", radio.Content?.ToString());
                    return;
                case Picker picker:
                    var options = picker.Items.Take(12).ToList();
                    Emit($"picker [{picker.Title}] = {picker.Items.ElementAtOrDefault(picker.SelectedIndex)}"
                        + $"   ({string.Join(" / ", options)}{(picker.Items.Count > options.Count ? " / …" : string.Empty)})", picker.Title);
                    return;
                case ColorPicker.ColorTriangle triangle:
                    Emit($"colour triangle = {triangle.SelectedColor.ToHex()}");
                    return;
                case DatePicker date:
                    Emit($"date = {date.Date:yyyy-MM-dd}");
                    return;
                case TimePicker time:
                    Emit($"time = {time.Time:hh\\:mm}");
                    return;
                case Slider slider:
                    Emit($"slider {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})");
                    return;
                case Stepper stepper:
                    Emit($"stepper {stepper.Value:0.##} ({stepper.Minimum:0.##}..{stepper.Maximum:0.##})");
                    return;
                case ProgressBar progress:
                    Emit($"progress {progress.Progress * 100:0}%", numbered: parts == null);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Emit("(working…)", numbered: false);
                    return;
                case WebView web:
                    var source = web.Source is HtmlWebViewSource html ? Regex.Replace(Regex.Replace(html.Html ?? string.Empty, "<[^>]*>", " "), "\\s+", " ").Trim()
                        : (web.Source as UrlWebViewSource)?.Url;
                    var js = renderers.TryGetValue(web, out var r) && r is WebViewRenderer w && w.Control != null ? w.Control.Settings.JavaScriptEnabled : true;
                    Emit($"web: {Cut(source, 300)} (javascript {(js ? "on" : "off")})");
                    return;
                case Xamarin.Forms.Maps.Map map when parts == null:
                    RenderMap(f, map);
                    return;
                case RefreshView refresh:
                    f.Refreshers.Add(refresh);
                    break;
                case CarouselView carousel when parts == null:
                    RenderCarousel(f, carousel);
                    return;
                case ListView list when parts == null:
                    RenderItems(f, list, list.ItemsSource, list.ItemTemplate, Enumerable.Empty<object>());
                    return;
                case ItemsView items when parts == null:
                    var selected = items is SelectableItemsView s
                        ? (s.SelectionMode == SelectionMode.Multiple ? s.SelectedItems.AsEnumerable() : new[] { s.SelectedItem })
                        : Enumerable.Empty<object>();
                    RenderItems(f, items, items.ItemsSource, items.ItemTemplate, selected);
                    return;
                case ItemsView _:
                case ListView _:
                    parts.Add($"({Enumerate(element is ListView l ? l.ItemsSource : ((ItemsView)element).ItemsSource).Count} items)");
                    return;
                case Layout layout when parts == null && BindableLayout.GetItemsSource(layout) != null:
                    RenderBindableItems(f, layout);
                    return;
            }

            var children = ((IElementController)element).LogicalChildren;
            if (children.Count == 0 && element is View && element.GetType().Assembly != typeof(View).Assembly && !(element is Layout))
            {
                Emit($"[{element.GetType().Name}]", element.GetType().Name, numbered: IsTappable(element));
                return;
            }

            foreach (var child in children)
            {
                RenderElement(f, child, parts);
            }
        }

        void RenderCarousel(Snapshot f, CarouselView carousel)
        {
            if (renderers.TryGetValue(carousel, out var renderer) && renderer is global::Android.Views.ViewGroup list) Guard(() => list.Layout(0, 0, (int)carousel.Width, (int)carousel.Height));
            var items = Enumerate(carousel.ItemsSource);
            f.Carousels.Add(carousel);
            f.Lines.AppendLine($"   carousel {(items.Count == 0 ? 0 : carousel.Position + 1)}/{items.Count}   (swipe left|right)");
            if (items.Count > 0)
            {
                RenderElement(f, ItemView(carousel, items[Math.Clamp(carousel.Position, 0, items.Count - 1)], carousel.ItemTemplate, out _), null);
            }
        }

        void RenderItems(Snapshot f, Element owner, IEnumerable source, DataTemplate template, IEnumerable<object> selected)
        {
            var items = Enumerate(source);
            if (items.Count == 0 && owner is ItemsView withEmpty && (withEmpty.EmptyView != null || withEmpty.EmptyViewTemplate != null))
            {
                if (withEmpty.EmptyView is View emptyView)
                {
                    if (emptyView.Parent == null) withEmpty.AddLogicalChild(emptyView);
                    RenderElement(f, emptyView, null);
                }
                else if (withEmpty.EmptyViewTemplate != null)
                {
                    RenderElement(f, ItemView(owner, withEmpty.EmptyView ?? withEmpty, withEmpty.EmptyViewTemplate, out _), null);
                }
                else
                {
                    f.Lines.AppendLine($"   (empty) {withEmpty.EmptyView}");
                }

                return;
            }

            // Every item in the source gets a view made and a line printed here, however long the
            // list is. A real ListView or CollectionView on Android creates views only for the
            // rows that fit on screen.
            for (var i = 0; i < items.Count; i++)
            {
                var view = ItemView(owner, items[i], template, out var cell);
                var parts = new List<string>();
                if (cell is TextCell textCell)
                {
                    parts.Add(textCell.Text);
                    if (!string.IsNullOrEmpty(textCell.Detail)) parts.Add(textCell.Detail);
                    f.Add(textCell, textCell.Text, numbered: false);
                }
                else
                {
                    RenderElement(f, view, parts);
                }

                var entry = new ItemEntry { Number = f.Items.Count + 1, Owner = owner, Item = items[i], View = view, Cell = cell, Index = i, Layer = f.Layer };
                f.Items.Add(entry);
                f.ItemRoots[view] = entry;
                var mark = selected.Contains(items[i]) || (owner is ListView lv && Equals(lv.SelectedItem, items[i])) ? "*" : string.Empty;
                f.Lines.AppendLine($"   #{entry.Number}{mark} {string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p)))}");
            }
        }

        /// <summary>A map as its region and its pins, one item each (a finger on an item taps the pin's marker).</summary>
        void RenderMap(Snapshot f, Xamarin.Forms.Maps.Map map)
        {
            var region = map.VisibleRegion is Xamarin.Forms.Maps.MapSpan r
                ? $": {r.Center.Latitude:0.######}, {r.Center.Longitude:0.######} ±{r.LatitudeDegrees / 2:0.######}°/{r.LongitudeDegrees / 2:0.######}°" : string.Empty;
            f.Lines.AppendLine($"   map ({map.MapType.ToString().ToLowerInvariant()}){region}");
            for (var i = 0; i < map.Pins.Count; i++)
            {
                var entry = new ItemEntry { Number = f.Items.Count + 1, Owner = map, Item = map.Pins[i], View = map.Pins[i], Index = i, Layer = f.Layer };
                f.Items.Add(entry);
                f.Lines.AppendLine($"   #{entry.Number} pin {map.Pins[i].Label} | {map.Pins[i].Position}");
            }
        }

        void RenderBindableItems(Snapshot f, Layout layout)
        {
            var i = 0;
            foreach (var child in ((IElementController)layout).LogicalChildren.OfType<View>().Where(c => c.IsVisible))
            {
                var parts = new List<string>();
                RenderElement(f, child, parts);
                var entry = new ItemEntry { Number = f.Items.Count + 1, Owner = layout, Item = child.BindingContext, View = child, Index = i++, Layer = f.Layer };
                f.Items.Add(entry);
                f.ItemRoots[child] = entry;
                f.Lines.AppendLine($"   #{entry.Number} {string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p)))}");
            }
        }

        /// <summary>The view an item is shown with, made once per item from its (selected) template, as the platform does.</summary>
        Element ItemView(Element owner, object item, DataTemplate template, out Cell cell)
        {
            var views = itemViews.GetOrCreateValue(owner);
            var key = item ?? owner;
            if (!views.TryGetValue(key, out var view))
            {
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, owner);
                var content = template?.CreateContent() ?? (owner is ListView ? new TextCell { Text = item?.ToString() } : (object)new Label { Text = item?.ToString() });
                view = content as Element;
                view.BindingContext = item;
                if (owner is ItemsView itemsView) itemsView.AddLogicalChild(view);
                else view.Parent = owner;
                views[key] = view;
            }

            cell = view as Cell;
            return view is ViewCell viewCell ? viewCell.View : view;
        }

        void EnsureRenderer(VisualElement element)
        {
            if (renderers.TryGetValue(element, out _)) return;
            object renderer = null;
            // The platform's own renderers serve the views no [ExportRenderer] claims.
            var type = Registrar.Registered.GetHandlerType(element.GetType()) ?? element switch
            {
                SearchBar _ => typeof(SearchBarRenderer),
                WebView _ => typeof(WebViewRenderer),
                CarouselView _ => typeof(CarouselViewRenderer),
                _ => null,
            };
            if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                try
                {
                    renderer = Activator.CreateInstance(type, Activity);
                    ((IVisualElementRenderer)renderer).SetElement(element);
                }
                catch (Exception e)
                {
                    Crash(e.InnerException ?? e);
                }
            }

            // An element whose type has no registered renderer, other than a SearchBar, WebView or
            // CarouselView, is stored with null and never gets a platform view. Xamarin.Forms on
            // Android falls back to a default renderer for such elements instead.
            renderers.AddOrUpdate(element, renderer);
        }

        /// <summary>An image as text: a file's name, a URI, or a font glyph (drawn by the registered handler) as "icon f015".</summary>
        string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font:
                    if (!string.IsNullOrEmpty(font.Glyph) && !drawnIcons.TryGetValue(font, out _))
                    {
                        drawnIcons.AddOrUpdate(font, null);
                        var handler = Registrar.Registered.GetHandlerType(font.GetType());
                        if (handler != null && Activator.CreateInstance(handler) is IImageSourceHandler h)
                        {
                            Guard(() => h.LoadImageAsync(font, Activity).Wait());
                        }
                    }

                    return "icon " + string.Join(" ", (font.Glyph ?? string.Empty).EnumerateRunes().Select(r => r.Value < 128 ? ((char)r.Value).ToString() : r.Value.ToString("x")));
                case null: return string.Empty;
                default: return "image";
            }
        }

        static bool IsTappable(Element element) => element is View view && (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || TouchOwner(view).owner != null);

        static List<object> Enumerate(IEnumerable source) => source?.Cast<object>().ToList() ?? new List<object>();

        static string OneLine(string text) => (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " ⏎ ");

        static string Cut(string text, int length) => text == null || text.Length <= length ? text : text.Substring(0, length) + "…";
    }
}

// Part of the Android stand-in's device screen: touch. Each command does what a finger does on the
// element the last printed screen showed: the same events, gesture recognizers, commands and
// selection changes the platform raises.
using System;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Services;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;

namespace Android
{
    public sealed partial class DeviceScreen
    {
        void Touch(string verb, string rest)
        {
            var split = rest.Split(' ', 2);
            var argument = split.Length > 1 ? split[1] : string.Empty;
            switch (verb)
            {
                case "tap":
                    Reach(Find(rest), Tap);
                    return;
                case "type":
                    Reach(ByNumber(split[0]), target => Type(target, argument));
                    return;
                case "pick":
                    Reach(ByNumber(split[0]), target => Pick(target, argument));
                    return;
                case "toggle":
                    Reach(ByNumber(split[0]), target => Toggle(target.Element));
                    return;
                case "slide":
                    Reach(ByNumber(split[0]), target => Slide(target.Element, argument));
                    return;
                case "item":
                    var item = int.TryParse(rest, out var n) ? frame.Items.FirstOrDefault(i => i.Number == n) : null;
                    if (item == null) Notice($"there is no item #{rest} on the screen");
                    else Reach(new Target { Element = item.View, Text = $"#{n}", Layer = item.Layer }, _ => TapItem(item));
                    return;
                case "tab":
                    Tab(rest);
                    return;
                case "swipe":
                    Swipe(rest);
                    return;
                default:
                    Notice($"unknown command `{verb}`; {Help}");
                    return;
            }
        }

        Target ByNumber(string number)
        {
            var target = int.TryParse(number, out var n) ? frame.Targets.FirstOrDefault(t => t.Number == n) : null;
            if (target == null) Notice($"there is no element {number} on the screen");
            return target;
        }

        /// <summary>A numbered element, else the first whose text is the given text, else the first containing it.</summary>
        Target Find(string what)
        {
            if (int.TryParse(what, out _)) return ByNumber(what);
            var candidates = frame.Targets.Where(t => dialogs.Count == 0 || t.Layer == DialogLayer).OrderByDescending(t => t.Layer).ToList();
            var target = candidates.FirstOrDefault(t => string.Equals(t.Text?.Trim(), what, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(t => t.Text?.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
            if (target == null) Notice($"nothing called \"{what}\" on the screen");
            return target;
        }

        /// <summary>
        /// Touches reach an element only if nothing covers it: an open dialog takes every touch; a touch
        /// outside the top popup is a click on its background (and goes through if the background is transparent).
        /// </summary>
        void Reach(Target target, Action<Target> touch)
        {
            if (target == null) return;
            if (dialogs.Count > 0 && target.Layer != DialogLayer)
            {
                Notice("a dialog is open: answer it, or `back`");
                return;
            }

            var popups = PopupNavigation.Instance.PopupStack;
            if (target.Layer != DialogLayer && target.Layer < popups.Count)
            {
                var top = popups[popups.Count - 1];
                var through = top.BackgroundInputTransparent;
                top.SendBackgroundClick();
                if (!through)
                {
                    Notice("the touch landed outside the popup");
                    return;
                }
            }

            touch(target);
        }

        void Tap(Target target)
        {
            switch (target.Element)
            {
                case DialogButton button:
                    dialogs.Remove(button.Dialog);
                    button.Dialog.Buttons[button.Index].choose();
                    return;
                case ToolbarItem tool:
                    if (tool.IsEnabled) ((IMenuItemController)tool).Activate();
                    else Notice($"[{target.Text}] is off");
                    return;
                case TextCell cell:
                    TapItem(frame.Items.First(i => i.Cell == cell));
                    return;
            }

            // The finger lands on the element; whatever first handles a touch, from it up to its page, takes it.
            for (var element = target.Element as Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                {
                    Notice($"{target.Text} is off");
                    return;
                }

                switch (element)
                {
                    case Button button:
                        Press(button);
                        return;
                    case ImageButton imageButton:
                        Press(imageButton);
                        return;
                    case Switch _:
                    case CheckBox _:
                    case RadioButton _:
                        Toggle(element);
                        return;
                    case Entry _:
                    case Editor _:
                    case SearchBar _:
                    case Picker _:
                    case DatePicker _:
                    case TimePicker _:
                        // Tapping an Entry, Editor, SearchBar, Picker, DatePicker or TimePicker
                        // does nothing here, whereas on a device the tap focuses the field and
                        // raises its keyboard or opens its picker dialog.
                        return;
                }

                if (SendTapped(element)) return;
                var (owner, effect) = TouchOwner(element);
                if (owner == element)
                {
                    var centre = Centre((View)target.Element, owner);
                    Stroke(owner, effect, centre, centre);
                    return;
                }

                if (frame.ItemRoots.TryGetValue(element, out var item))
                {
                    Select(item);
                    return;
                }
            }
        }

        static void Press(IButtonController button)
        {
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        /// <summary>The view (the element or a parent) whose TouchEffect hears a finger on the element, and that effect.</summary>
        static (View owner, TouchEffect effect) TouchOwner(Element element)
        {
            for (; element != null && !(element is Page); element = element.Parent)
            {
                if (element is View view && view.Effects.OfType<TouchEffect>().FirstOrDefault() is TouchEffect effect) return (view, effect);
            }

            return (null, null);
        }

        /// <summary>The middle of a view in the units of the touch-tracked view holding it.</summary>
        static Point Centre(View view, View owner)
        {
            var point = new Point(view.Width / 2, view.Height / 2);
            for (Element e = view; e != owner && e is VisualElement v; e = e.Parent) point = point.Offset(v.X, v.Y);
            return point;
        }

        /// <summary>A finger on a touch-tracked view: pressed at the first point, moved through the others, released at the last.</summary>
        static void Stroke(View owner, TouchEffect effect, params Point[] points)
        {
            var id = Environment.TickCount64;
            for (var i = 0; i < points.Length; i++)
            {
                var type = i == 0 ? TouchActionType.Pressed : i == points.Length - 1 ? TouchActionType.Released : TouchActionType.Moved;
                effect.OnTouchAction(owner, new TouchActionEventArgs(id, type, new TouchTrackingPoint((float)points[i].X, (float)points[i].Y), type != TouchActionType.Released));
            }
        }

        static bool SendTapped(Element element)
        {
            var taps = element is View view ? view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() : null;
            if (taps == null || taps.Count == 0) return false;
            taps.ForEach(tap => tap.SendTapped((View)element));
            return true;
        }

        /// <summary>A finger in the middle of a list item: a tap gesture on the item's root (or its only visible child) takes it, else the item is selected.</summary>
        void TapItem(ItemEntry item)
        {
            for (var element = item.View; element != null;)
            {
                if (element is VisualElement visual && !visual.IsEnabled) return;
                if (SendTapped(element)) return;
                var children = ((IElementController)element).LogicalChildren.Where(c => !(c is VisualElement v) || v.IsVisible).ToList();
                element = element is Layout && children.Count != 1 ? null : children.FirstOrDefault();
            }

            Select(item);
        }

        void Select(ItemEntry item)
        {
            switch (item.Owner)
            {
                case Xamarin.Forms.Maps.Map _ when item.Item is Xamarin.Forms.Maps.Pin pin:
                    pin.SendMarkerClick();
                    return;
                case ListView list:
                    list.NotifyRowTapped(item.Index, item.Cell ?? (Cell)item.View.Parent);
                    return;
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Single:
                    selectable.SelectedItem = item.Item;
                    return;
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Multiple:
                    if (!selectable.SelectedItems.Remove(item.Item)) selectable.SelectedItems.Add(item.Item);
                    return;
            }
        }

        void Type(Target target, string text)
        {
            switch (target.Element)
            {
                case Dialog dialog:
                    dialog.Text = text;
                    return;
                case VisualElement visual when !visual.IsEnabled:
                    Notice($"{target.Text} is off");
                    return;
                case Entry entry:
                    // The whole text is set at once, so TextChanged is raised once rather than
                    // once per key as on a device. Completed is then always sent, where on a
                    // device it comes only when the user presses the return key.
                    Focus(entry, () => { entry.Text = text; ((IEntryController)entry).SendCompleted(); });
                    return;
                case Editor editor:
                    // The text is set in one step, so TextChanged is raised once for the whole
                    // text rather than per keystroke as a device keyboard would raise it.
                    Focus(editor, () => { editor.Text = text.Replace("\\n", "\n"); ((IEditorController)editor).SendCompleted(); });
                    return;
                case SearchBar search:
                    // SearchButtonPressed and the search command always follow the typing here,
                    // where on a device they come only when the user presses the keyboard's search
                    // key.
                    Focus(search, () => { search.Text = text; ((ISearchBarController)search).OnSearchButtonPressed(); });
                    return;
                case DatePicker date when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day):
                    date.Date = day.Date;
                    return;
                case TimePicker time when TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var clock):
                    time.Time = clock;
                    return;
                case Picker _:
                    Pick(target, text);
                    return;
                default:
                    Notice($"{target.Text} takes no typing");
                    return;
            }
        }

        static void Focus(VisualElement element, Action typing)
        {
            var controller = (IElementController)element;
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            typing();
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        void Pick(Target target, string option)
        {
            if (target.Element is ColorPicker.ColorTriangle triangle)
            {
                // The colour under the finger, named (Blue) or in hex (#RRGGBB, #AARRGGBB).
                try { triangle.SelectedColor = (Color)new ColorTypeConverter().ConvertFromInvariantString(option); }
                catch (InvalidOperationException) { Notice($"\"{option}\" is not a colour"); }
                return;
            }

            if (!(target.Element is Picker picker))
            {
                Notice($"{target.Text} is not a picker");
                return;
            }

            if (!picker.IsEnabled)
            {
                Notice($"{target.Text} is off");
                return;
            }

            var items = picker.Items.ToList();
            var index = items.FindIndex(i => string.Equals(i, option, StringComparison.OrdinalIgnoreCase));
            if (index < 0) index = items.FindIndex(i => i?.IndexOf(option, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0 && int.TryParse(option, out var number) && number >= 1 && number <= items.Count) index = number - 1;
            if (index < 0) Notice($"the picker has no option \"{option}\"");
            else picker.SelectedIndex = index;
        }

        void Toggle(object element)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                Notice("it is off");
                return;
            }

            switch (element)
            {
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                case CheckBox check: check.IsChecked = !check.IsChecked; return;
                case RadioButton radio: radio.IsChecked = true; return;
                default: Notice("that is not a switch or check box"); return;
            }
        }

        void Slide(object element, string value)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                Notice($"\"{value}\" is not a number");
                return;
            }

            switch (element)
            {
                case Slider slider when slider.IsEnabled: slider.Value = Math.Clamp(number, slider.Minimum, slider.Maximum); return;
                case Stepper stepper when stepper.IsEnabled: stepper.Value = Math.Clamp(number, stepper.Minimum, stepper.Maximum); return;
                default: Notice("that is not a slider that is on"); return;
            }
        }

        void Tab(string name)
        {
            if (dialogs.Count > 0)
            {
                Notice("a dialog is open: answer it, or `back`");
                return;
            }

            var pages = Chain(Root).OfType<TabbedPage>().Reverse().SelectMany(t => t.Children.Select(c => (tabs: t, page: c))).ToList();
            var found = pages.FirstOrDefault(p => string.Equals(p.page.Title, name, StringComparison.OrdinalIgnoreCase));
            if (found.page == null) found = pages.FirstOrDefault(p => p.page.Title?.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found.page == null) Notice($"there is no tab \"{name}\"");
            else found.tabs.CurrentPage = found.page;
        }

        void Swipe(string direction)
        {
            if (direction == "down")
            {
                // A pull down on the list: the refresh view starts refreshing (and runs its command) if it is enabled.
                var refresh = frame.Refreshers.FirstOrDefault();
                if (refresh == null || dialogs.Count > 0 || !refresh.IsEnabled) Notice("there is nothing to pull down");
                else refresh.SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                return;
            }

            var carousel = frame.Carousels.FirstOrDefault();
            var surface = frame.Targets.Where(t => t.Layer == 0).Select(t => t.Element as View).FirstOrDefault(v => v != null && TouchOwner(v).owner != null);
            if (carousel == null && surface != null && dialogs.Count == 0 && PopupNavigation.Instance.PopupStack.Count == 0)
            {
                // A finger drawn across the middle of a touch-tracked view, from one side to the other.
                var (owner, effect) = TouchOwner(surface);
                var centre = Centre(surface, owner);
                var sign = direction == "left" ? -1 : 1;
                Stroke(owner, effect, Enumerable.Range(0, 5).Select(i => centre.Offset(sign * surface.Width * (i - 2) / 5, 0)).ToArray());
                return;
            }

            if (carousel == null || dialogs.Count > 0)
            {
                Notice("there is nothing to swipe");
                return;
            }

            var count = Enumerate(carousel.ItemsSource).Count;
            var step = direction == "left" ? 1 : direction == "right" ? -1 : 0;
            var next = carousel.Loop && count > 0 ? (carousel.Position + step + count) % count : Math.Clamp(carousel.Position + step, 0, Math.Max(0, count - 1));
            if (step == 0 || !carousel.IsSwipeEnabled || next == carousel.Position) return;
            carousel.Position = next;
            carousel.CurrentItem = Enumerate(carousel.ItemsSource)[next];
        }
    }
}

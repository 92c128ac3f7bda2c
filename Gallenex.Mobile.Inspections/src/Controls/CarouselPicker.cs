/*
 * Extends a Xamarin.Forms Picker with two bindable properties: CurrentItems, which becomes the
 * picker's ItemsSource, and CurrentItem, which is kept in step with SelectedItem in both
 * directions. A CurrentItem change is copied into SelectedItem, and a non-null SelectedItem change
 * is copied back into CurrentItem. The ChangingItemsSource flag stops that copy-back while the
 * items are being swapped.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Gallenex.Mobile.Core.Controls;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.Controls
{
    public sealed class CarouselPicker : Picker
    {
        public static readonly BindableProperty CurrentItemsProperty = BindableProperty.Create(nameof(CurrentItems),
            typeof(IList), typeof(Picker), null, BindingMode.OneWay, propertyChanged: OnItemsChanged);

        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem),
            typeof(object), typeof(Picker), default(object), BindingMode.TwoWay, propertyChanged: OnCurrentItemChanged);

        /// <summary>
        /// Set only around the ItemsSource swap in OnItemsChanged; while it is true, selection
        /// changes are not pushed to CurrentItem.
        /// </summary>
        public bool ChangingItemsSource { get; set; }

        public IList CurrentItems
        {
            get => (IList)GetValue(CurrentItemsProperty);
            set => SetValue(CurrentItemsProperty, value);
        }

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A null selection, or one made during an items swap, is not copied, so the bound
            // CurrentItem keeps its value.
            if (propertyName == nameof(SelectedItem)
                && !ChangingItemsSource
                && SelectedItem != null)
            {
                CurrentItem = SelectedItem;
            }
        }

        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // FlagMaintainer gets one delegate that raises the flag and one that reselects
            // CurrentItem in the new list and then lowers the flag.
            if (bindable is CarouselPicker carouselPicker)
                using (new FlagMaintainer(() => carouselPicker.ChangingItemsSource = true,
                    () =>
                    {
                        carouselPicker.SelectedItem = carouselPicker.CurrentItem;
                        return carouselPicker.ChangingItemsSource = false;
                    }))
                {
                    carouselPicker.ItemsSource = carouselPicker.CurrentItems;
                }
        }
        private static void OnCurrentItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The copy back to CurrentItem in OnPropertyChanged passes the same value, so no
            // further propertyChanged call follows.
            if (bindable is CarouselPicker carouselPicker) carouselPicker.SelectedItem = carouselPicker.CurrentItem;
        }
    }
}

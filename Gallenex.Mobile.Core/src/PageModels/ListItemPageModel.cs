using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FreshMvvm;
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.PageModels
{
    /// <summary>
    /// A list row showing <typeparamref name="T"/>: selectable, with the border colour of its selection. Rows are
    /// equal when their items are (and a row equals its own item), so lists can be merged in place.
    /// </summary>
    public class ListItemPageModel<T> : FreshBasePageModel, IListItem<T>
    {
        private T item;
        private bool isSelected;

        public ListItemPageModel(T item, IUserSettings userSettings)
        {
            this.item = item;
            UserSettings = userSettings;
        }

        public T Item
        {
            get => item;
            set
            {
                item = value;
                RaisePropertyChanged();
            }
        }

        public IUserSettings UserSettings { get; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(BorderColour));
            }
        }

        /// <summary>The theme's selected or unselected list colour.</summary>
        public Color BorderColour =>
            (IsSelected ? UserSettings?.CurrentTheme?.ListItemColourSelected : UserSettings?.CurrentTheme?.ListItemColourUnselected) ?? Color.Default;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null) => RaisePropertyChanged(propertyName);

        public override bool Equals(object obj) =>
            obj is ListItemPageModel<T> other ? ReferenceEquals(this, other) || EqualityComparer<T>.Default.Equals(item, other.item)
            : obj is T value && EqualityComparer<T>.Default.Equals(item, value);

        public override int GetHashCode() => item == null ? 0 : EqualityComparer<T>.Default.GetHashCode(item);
    }
}

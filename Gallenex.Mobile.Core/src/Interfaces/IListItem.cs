namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>A row of a list that can be the selected one.</summary>
    public interface ISelectableListItem
    {
        bool IsSelected { get; set; }
    }

    /// <summary>A row of a list showing <typeparamref name="T"/>.</summary>
    public interface IListItem<T> : ISelectableListItem
    {
        T Item { get; }

        /// <summary>The user's settings, for the theme's colours.</summary>
        IUserSettings UserSettings { get; }
    }

    public static class ListItemExtensions
    {
        /// <summary>
        /// Moves the selection from <paramref name="previous"/> to <paramref name="newItem"/> and returns the new
        /// selection.
        /// </summary>
        public static TItem UpdateSelectedItem<TItem>(this TItem newItem, TItem previous) where TItem : class, ISelectableListItem
        {
            if (previous != null && !ReferenceEquals(previous, newItem))
                previous.IsSelected = false;
            if (newItem != null)
                newItem.IsSelected = true;
            return newItem;
        }
    }
}

// Replacement for Rg.Plugins.Popup 2.x (not served): the enums the popup pages' XAML sets.
using System;

namespace Rg.Plugins.Popup.Enums
{
    /// <summary>Sides of a popup that keep the system padding (status bar, navigation bar).</summary>
    [Flags]
    public enum PaddingSide
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom
    }

    /// <summary>Where a popup's content comes in from and goes out to.</summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

// Replacement for Rg.Plugins.Popup 2.x (not served): the popup animation settings the XAML sets.
// Nothing is animated here; the settings are held so a screen can read them.
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    /// <summary>How a popup appears and disappears.</summary>
    public interface IPopupAnimation
    {
        uint DurationIn { get; }

        uint DurationOut { get; }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>Scales the content in and out while moving it from/to a side.</summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;

        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

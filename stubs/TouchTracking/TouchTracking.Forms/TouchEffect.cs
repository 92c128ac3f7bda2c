// Replacement for TouchTracking.Forms (not served): the effect a page attaches to a view to receive
// its touches. The platform (or a device screen) reports a touch by calling OnTouchAction.
using TouchTracking;
using Xamarin.Forms;

namespace TouchTracking.Forms
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public class TouchActionEventArgs : System.EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, TouchTrackingPoint location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        /// <summary>Identifies one finger (or the mouse) from press to release.</summary>
        public long Id { get; }

        public TouchActionType Type { get; }

        public TouchTrackingPoint Location { get; }

        public bool IsInContact { get; }
    }

    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("TouchTracking.TouchEffect")
        {
        }

        /// <summary>True keeps sending a touch to this view after it leaves the view.</summary>
        public bool Capture { get; set; }

        public event TouchActionEventHandler TouchAction;

        /// <summary>Raises <see cref="TouchAction"/> with the element the effect is attached to as sender.</summary>
        public void OnTouchAction(Element element, TouchActionEventArgs args) => TouchAction?.Invoke(element, args);
    }
}

// Replacement for TouchTracking (TouchTracking.Forms package, not served): the touch point and touch
// kinds that PhotoEditorPageModel.HandleTouchEvent receives.
namespace TouchTracking
{
    /// <summary>A touch location in the view's layout units.</summary>
    public struct TouchTrackingPoint
    {
        public TouchTrackingPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public override string ToString() => $"{X}, {Y}";
    }

    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited
    }
}

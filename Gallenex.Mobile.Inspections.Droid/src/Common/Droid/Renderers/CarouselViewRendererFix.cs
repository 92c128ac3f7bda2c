/*
 * Android renderer for every CarouselView that remembers the position the carousel was created at
 * and, when that start is 0, resets the base renderer's private pending go-to position to -1 on
 * the first Position change. It reaches that private field by reflection and clears a start above
 * 0 after the first layout. It also stretches each attached item to the full height.
 */
using Android.Content;
using System.ComponentModel;
using System.Reflection;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CarouselView), typeof(GALLENEX.Mobile.Common.Droid.Renderers.CarouselViewRendererFix))]

namespace GALLENEX.Mobile.Common.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class CarouselViewRendererFix : CarouselViewRenderer
    {
        private int? originalPosition;
        
        /// <summary>
        /// Looked up once for the type; GotoPosition works only if CarouselViewRenderer has a
        /// private int instance field named _gotoPosition.
        /// </summary>
        public static FieldInfo GotoPositionField { get; } =
            typeof(CarouselViewRenderer).GetField("_gotoPosition", BindingFlags.Instance | BindingFlags.NonPublic);
        
        protected int GotoPosition
        {
            get { return (int)GotoPositionField.GetValue(this); }
            set { GotoPositionField.SetValue(this, value); }
        }
        
        public CarouselViewRendererFix(Context context) : base(context)
        {
        } 
        
        protected override void OnElementChanged(ElementChangedEventArgs<ItemsView> elementChangedEvent)
        {
            base.OnElementChanged(elementChangedEvent);
            if (elementChangedEvent?.NewElement is CarouselView carouselView)
            {
                // Cleared by the first Position change when it is 0, or by the first layout when
                // it is greater than 0.
                this.originalPosition = carouselView.Position;
            }
        }

        protected override void OnElementPropertyChanged(object sender,
            PropertyChangedEventArgs changedProperty)
        {
            // Example: created at 0, then swiped to 2: the first change clears the start and
            // resets the pending target, and later changes skip this block.
            if (changedProperty?.PropertyName == nameof(CarouselView.Position)
                && this.originalPosition.HasValue
                && this.originalPosition == 0)
            {
                this.originalPosition = null;
                if (GotoPosition != -1)
                {
                    this.GotoPosition = -1; //For whatever reason, there's a 0 in here sometimes and the value is then set on the carousel, somehow reverting it (there is also an issue with stepping on this when flicking super quickly)
                }
            }
            // Runs after the reset so the base handler reads -1.
            base.OnElementPropertyChanged(sender, changedProperty);
        }
        
        public override void OnChildAttachedToWindow(View child)
        {
            base.OnChildAttachedToWindow(child);
            
            //force each item inside to have a matchheight param
            var layoutParameters = child.LayoutParameters;
            layoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
            child.LayoutParameters = layoutParameters;
        }
        
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // A null start compares false here, so only a positive start is cleared.
            if (this.originalPosition > 0)
            {
                this.originalPosition = null;
            }
        }
    }
}

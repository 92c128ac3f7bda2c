/*
 * Pinch and pan gestures zoom and move the layout: pinch scale is kept between MinZoom and
 * MaxZoom, and pan offsets are multiplied by the scale recorded when the last pinch started or
 * ended. On Android a pan adds onto the current translation; on other platforms it starts from the
 * position saved when the last pan ended.
 */
using System;
using Gallenex.Mobile.Inspections.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoViewerPage : BaseInspectionsPage
    {
	    double InitialScale = 1;
	    private readonly double MinZoom = 1;
	    private readonly double MaxZoom = 4;
		
        public PhotoViewerPage()
		{
			InitializeComponent();
        }
		
	    double InitialX;
	    double InitialY;

		void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			switch(e.Status)
			{
				case GestureStatus.Started:
                    InitialScale = StackLayout.Scale;
					break;

				case GestureStatus.Running:
					// With the scale at 2 and an update reporting 1.1, the scale becomes 2 + 0.1 ×
					// 2 = 2.2.
					StackLayout.Scale += (e.Scale - 1)  * InitialScale;
					StackLayout.Scale = Math.Clamp(StackLayout.Scale, MinZoom, MaxZoom);
					break;

				case GestureStatus.Completed:
					InitialScale = StackLayout.Scale;
					break;
			}
		}
		
		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				case GestureStatus.Running:
					// On platforms other than Android, with InitialX 10, TotalX 5 and scale 2, the
					// result is 10 + 5 × 2 = 20.
					StackLayout.TranslationX = InitialX + e.TotalX * InitialScale + IfAndroid(StackLayout.TranslationX,0);
					StackLayout.TranslationY = InitialY + e.TotalY * InitialScale + IfAndroid(StackLayout.TranslationY,0);
					break;

				case GestureStatus.Completed:
					// On Android the offset stays zero because each update adds onto the current
					// translation.
					InitialX = IfAndroid(0, StackLayout.TranslationX);
					InitialY = IfAndroid(0, StackLayout.TranslationY);
					break;
			}

		}  
		
		private static T IfAndroid<T>(T androidValue, T value)
		{
			return Device.RuntimePlatform == Device.Android ? androidValue : value;
		}

	}
}

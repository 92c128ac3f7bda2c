using Gallenex.Mobile.Inspections.PageModels;
using Gallenex.Mobile.Inspections.Services;
using SkiaSharp.Views.Forms;
using TouchTracking.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoEditorPage : BaseInspectionsPage
	{
		public PhotoEditorPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The model draws the photo with its edits; nothing is drawn before it has its editor.
		/// </summary>
		private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			if (BindingContext is PhotoEditorPageModel pageModel && pageModel.Editor != null)
			{
				pageModel.ScaleAndPaintCanvas(e.Surface.Canvas, e.Info);
			}
		}

		/// <summary>
		/// Hands each touch to the model with the canvas behind the same interface its undo and
		/// redo commands receive.
		/// </summary>
		private async void OnTouchEffectAction(object sender, TouchActionEventArgs args)
		{
			if (BindingContext is PhotoEditorPageModel pageModel && pageModel.Editor != null)
			{
				await pageModel.HandleTouchEvent(new SKCanvasViewWrapper(CanvasView), args.Location, args.Type);
			}
		}
	}
}

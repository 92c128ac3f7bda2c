[assembly: Xamarin.Forms.Dependency(typeof(Gallenex.Mobile.Inspections.Features.DefaultDialogHandlingService))]

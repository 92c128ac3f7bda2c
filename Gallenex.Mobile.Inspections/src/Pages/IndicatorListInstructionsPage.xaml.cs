/*
 * Lets the user zoom the page's web view by fixed steps or by pinching, and exposes a bindable
 * command for instruction clicks. Neither zoom path scales the view below 1.
 */
using System;
using System.Windows.Input;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Inspections.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class IndicatorListInstructionsPage : BaseInspectionsPage
    {
        /// <summary>
        /// Backs InstructionClicked so it can be bound from XAML; it is null until set.
        /// </summary>
        public static readonly BindableProperty InstructionClickedProperty = BindableProperty.Create (propertyName: "InstructionClicked",
            returnType: typeof (ICommand),
            declaringType: typeof (Image),
            defaultValue: default (ICommand));

        public ICommand InstructionClicked
        {
            get => (ICommand) GetValue (InstructionClickedProperty);
            set => SetValue (InstructionClickedProperty, value);
        }

        public IndicatorListInstructionsPage () : base (new ControlTemplate (typeof (ActivityListPageTemplate)))
        {
            InitializeComponent ();
        }

        public void Zoom (bool zoomIn)
        {
            // Steps by 0.05, but a zoom-out only applies from 1.05 up. For example, 1.10 goes to
            // 1.05, while 1.00 stays put.
            _webView.Scale += (zoomIn ? .05 : _webView.Scale >= 1.05 ? -.05 : 0);
        }

        #region Pinch Zoom properties
        double PivotPinchScale { get; set;}
        /// <summary>
        /// The gesture's scale is relative to its start, so the scale at began is kept and
        /// multiplied on each change. For example, 1.2 × 0.5 gives 0.6, which is clamped to 1.
        /// </summary>
        public void Zoom(bool began, bool changed, float scale)
        {
            if(began)
            {
                PivotPinchScale= _webView.Scale;
            }
            else if(changed)
            {
                var newPinchScale=PivotPinchScale* scale;
                newPinchScale= Math.Max(1, newPinchScale);
                _webView.Scale = newPinchScale;
            }
        }
        #endregion
    }
}

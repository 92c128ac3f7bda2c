/*
 * Shows an inspection item's instruction text as a stack of labels, one per text line, and lets
 * the user scale that stack with buttons or a pinch. When the binding context becomes an
 * IndicatorReadingPageModel with non-null instructions, the stack is rebuilt. Both Zoom overloads
 * then change the same stack's Scale.
 */
using System;
using System.IO;
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Inspections.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Device = Xamarin.Forms.Device;

namespace Gallenex.Mobile.Inspections.Controls
{
    public partial class InstructionsCard : BaseCard
    {
        public InstructionsCard()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is IndicatorReadingPageModel model)
            {
                var instructions = model.Item.Instructions;

                if (instructions != null)
                {
                    // The stack is cleared first so a new binding replaces the old labels instead
                    // of adding to them; null instructions leave the old labels in place.
                    _stackLayout.Children?.Clear();
                    using (var reader = new StringReader(instructions))
                    {
                        Style dataLabelStyle = null;
                        // The style is looked up once for all lines; if the resource is missing,
                        // labels keep the default look.
                        if (Application.Current.Resources.TryGetValue("DataLabel", out var textStyle))
                        {
                            dataLabelStyle = (Style)textStyle;
                        }
                        
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            var label = new Label {HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill};

                            if (dataLabelStyle != null)
                            {
                                label.Style = dataLabelStyle;
                            }

                            label.Text = line;
                            _stackLayout.Children.Add(label);
                        }
                    }
                }
            }
        }

        public void Zoom(bool zoomIn)
        {
            // Steps are 0.05, and zooming in has no upper limit; from 1.10, zooming out gives
            // 1.05, while from 1.04 zooming out leaves the scale unchanged.
            _stackLayout.Scale += zoomIn ? .05 : _stackLayout.Scale >= 1.05 ? -.05 : 0;
        }

        private double PivotPinchScale { get; set; }
        public void Zoom(bool began, bool changed, float scale)
        {
            if (began)
            {
                // The scale at gesture start is stored so that each later pinch factor multiplies
                // this value rather than the current scale.
                PivotPinchScale = _stackLayout.Scale;
                return;
            }

            if (changed)
            {
                var newPinchScale = PivotPinchScale * scale;
                // For example, a stored scale of 1.2 and a pinch factor of 0.5 give 0.6, which is
                // raised to 1.
                newPinchScale = Math.Max(1, newPinchScale);
                _stackLayout.Scale = newPinchScale;
            }
        }
    }
}

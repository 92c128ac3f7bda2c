// Replacement for ColorPicker.Xamarin.Forms (not served): namespace ColorPicker.Sliders, which
// PhotoViewerPageModel imports; nothing uses its slider, so it holds the type that names the namespace.
using Xamarin.Forms;

namespace ColorPicker.Sliders
{
    public class HueSlider : Slider { }
}

// Stand-in for Syncfusion.XForms.Core and Syncfusion.XForms.EffectsView (Syncfusion Xamarin,
// not served here): an orientation-dependent string holder and an effects view with no effects.
using Xamarin.Forms;

namespace Syncfusion.XForms.Core
{
    public class OnPlatformOrientationStringValue
    {
        public string Default { get; set; }

        public string iOSPhoneLandscape { get; set; }

        public string iOSTabletLandscape { get; set; }
    }
}

namespace Syncfusion.XForms.EffectsView
{
    public class SfEffectsView : ContentView
    {
        public Thickness CornerRadius { get; set; }
    }
}

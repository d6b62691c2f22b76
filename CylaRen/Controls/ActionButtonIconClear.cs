using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Icon-only button on no background.
    /// </summary>
    public class ActionButtonIconClear : SfButton
    {
        /// <summary>
        /// The icon is the only content, so Center needs no ImageAlignment.
        /// </summary>
        public ActionButtonIconClear(string imageName, PPImageAlignment imageAlignment)
        {
            BackgroundColor = Color.Transparent;
            BorderWidth = 0;
            ImageSource = imageName;
            ShowIcon = true;
        }
    }
}

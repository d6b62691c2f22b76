using CylaRen.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Round icon-only button on the brand colour; Tag carries what the tap acts on.
    /// </summary>
    public class ActionButtonIconCircular : SfButton
    {
        public object Tag { get; set; }

        /// <summary>
        /// The icon is the only content, so Center needs no ImageAlignment.
        /// </summary>
        public ActionButtonIconCircular(string imageName, PPImageAlignment imageAlignment)
        {
            BackgroundColor = Constants.AppColorPrimary;
            BorderWidth = 0;
            CornerRadius = 25;
            WidthRequest = 50;
            HeightRequest = 50;
            ImageSource = imageName;
            ShowIcon = true;
        }
    }
}

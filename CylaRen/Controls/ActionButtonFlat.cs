using CylaRen.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Flat button: white text on the brand colour, square corners.
    /// </summary>
    public class ActionButtonFlat : SfButton
    {
        public ActionButtonFlat()
        {
            BackgroundColor = Constants.AppColorPrimary;
            TextColor = Color.White;
            BorderWidth = 0;
        }

        public ActionButtonFlat(string text) : this()
        {
            Text = text;
        }
    }
}

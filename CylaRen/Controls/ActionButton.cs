using CylaRen.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// The main call-to-action button: white text on the brand colour, rounded ends.
    /// </summary>
    public class ActionButton : SfButton
    {
        public ActionButton()
        {
            BackgroundColor = Constants.AppColorPrimary;
            TextColor = Color.White;
            BorderWidth = 0;
            CornerRadius = 20;
            HeightRequest = 40;
        }

        public ActionButton(string text) : this()
        {
            Text = text;
        }
    }
}

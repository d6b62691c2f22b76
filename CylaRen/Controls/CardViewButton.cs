using CylaRen.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Button on a details card; Tag carries what the tap acts on.
    /// </summary>
    public class CardViewButton : SfButton
    {
        public object Tag { get; set; }

        public CardViewButton(string text)
        {
            Text = text;
            BackgroundColor = Constants.AppColorPrimary;
            TextColor = Color.White;
            BorderWidth = 0;
            CornerRadius = 20;
        }
    }
}

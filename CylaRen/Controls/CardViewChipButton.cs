using CylaRen.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Small rounded button on a card; the tags carry what the tap acts on.
    /// </summary>
    public class CardViewChipButton : SfButton
    {
        public object Tag { get; set; }
        public object Tag2 { get; set; }

        public CardViewChipButton(string text)
        {
            Text = text;
            BackgroundColor = Constants.AppColorPrimary;
            TextColor = Color.White;
            BorderWidth = 0;
            CornerRadius = 10;
        }
    }
}

/*
 * Text-only SfButton styled in its constructors: transparent background, brand-red text from
 * Constants, no border.
 */
using CylaRen.Helpers;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Text-only button: brand-coloured text on no background.
    /// </summary>
    public class ActionButtonClear : SfButton
    {
        public ActionButtonClear()
        {
            BackgroundColor = Color.Transparent;
            TextColor = Constants.AppColorPrimary;
            BorderWidth = 0;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the styling is set before Text.
        /// </summary>
        public ActionButtonClear(string text) : this()
        {
            Text = text;
        }
    }
}

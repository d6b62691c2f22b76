/*
 * Defines a white card container with rounded corners, a light grey border, no shadow, screen-wide
 * width and three untyped tag slots for attaching data.
 */
using CylaRen.Controls;
using CylaRen.Helpers;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace CylaRen.Views
{
    public class CardViewFrame : CustomShadowFrame
    {
        /// <summary>
        /// The tag slots are untyped, so code reading them must cast back to whatever type was
        /// stored.
        /// </summary>
        public object Tag { get; set; }
        public object Tag2 { get; set; }
        public object Tag3 { get; set; }

        public CardViewFrame()
        {
            Margin = 10;
            CornerRadius = 10;
            Padding = HoldMe.At.Thickness_1;
            BorderColor = Color.Gainsboro;
            BackgroundColor = Color.White;
            WidthRequest = HoldMe.At.ScreenWidth;
            HasShadow = false;
        }
    }
}

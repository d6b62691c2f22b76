/*
 * Shows an embedded image inside a 40×40 SfBorder with a 3-unit white border; a corner radius of
 * 20, half the size, makes it circular.
 */
using CylaRen.Controls;
using Xamarin.Forms;

namespace CylaRen.Views
{
    public class CircularViewImage : Syncfusion.XForms.Border.SfBorder
    {
        public object Tag { get; set; }

        public CircularViewImage(string imageName)
        {
            Margin = new Thickness(0);
            CornerRadius = new Thickness(20);
            WidthRequest = 40; 
            HeightRequest = 40;
            BorderWidth = 3;
            BorderColor = Color.White;
            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.Center;

            // imageName is appended to the CylaRen.Images. resource prefix, so it must be a file
            // name from that embedded folder.
            ImageEx img = new ImageEx() 
            { 
                Source = Xamarin.Forms.ImageSource.FromResource("CylaRen.Images." + imageName)
            };
            Content = img;
        }
    }
}

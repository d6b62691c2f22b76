/*
 * Frame with a bindable double BorderWidth, default 1.0, which the class itself only holds.
 */
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Frame whose border width can be set.
    /// </summary>
    public class CustomShadowFrame : Frame
    {
        /// <summary>
        /// The default must be a double literal; an int would not match typeof(double).
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(CustomShadowFrame), 1.0);

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}

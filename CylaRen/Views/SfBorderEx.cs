/*
 * Extends SfBorder with an untyped Tag slot for attaching arbitrary data.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace CylaRen.Views
{
    public class SfBorderEx : SfBorder
    {
        public object Tag { get; set; }
    }
}

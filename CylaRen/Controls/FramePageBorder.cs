using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// The frame that holds a page's content.
    /// </summary>
    public class FramePageBorder : Frame
    {
        public FramePageBorder()
        {
            HasShadow = false;
        }
    }
}

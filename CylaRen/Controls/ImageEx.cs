using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Image that can carry data through its tags.
    /// </summary>
    public class ImageEx : Image
    {
        public object Tag { get; set; }
        public object Tag2 { get; set; }
        public string TagString { get; set; }

        public ImageEx()
        {
        }

        /// <summary>
        /// A file name converts to an ImageSource, so new ImageEx("name.png") also lands here.
        /// </summary>
        public ImageEx(ImageSource source)
        {
            Source = source;
        }
    }
}

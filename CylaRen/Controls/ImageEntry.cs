using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Entry with an icon (an image file name without extension) drawn at its start.
    /// </summary>
    public class ImageEntry : Entry
    {
        public string Image { get; set; }
    }
}

using System;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Image with the settings of a caching image loader. The settings are only kept; the image
    /// itself is shown as a plain Image.
    /// </summary>
    public class CachedImageEx : Image
    {
        public object Tag { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public bool BitmapOptimizations { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public TimeSpan CacheDuration { get; set; }

        /// <summary>
        /// The image a loader shows when Source fails; kept only.
        /// </summary>
        public ImageSource ErrorPlaceholder { get; set; }
    }
}

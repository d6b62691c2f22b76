// Stand-in for FormsVideoLibrary's video sources (the Xamarin.Forms video-player sample, not in
// this repository): a source is only a link and its names; nothing is downloaded.
namespace FormsVideoLibrary
{
    public abstract class VideoSource
    {
    }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }

        public string VideoID { get; set; }

        public string VideoName { get; set; }
    }
}

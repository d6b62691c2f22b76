// Stand-in for Xamarin.Essentials (its netstandard build throws on device APIs): the share sheet.
// Nothing is sent anywhere; the last request is kept so the screen can show it.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Subject { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }
    }

    public static class Share
    {
        /// <summary>The last request the app made, or null.</summary>
        public static ShareTextRequest LastRequest { get; set; }

        public static Task RequestAsync(ShareTextRequest request)
        {
            LastRequest = request;
            return Task.CompletedTask;
        }
    }
}

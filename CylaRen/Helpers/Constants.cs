using Xamarin.Forms;

namespace CylaRen.Helpers
{
    /// <summary>
    /// Values shared by the pages.
    /// </summary>
    public static class Constants
    {
        // The brand red, as MainPage's selected tab colour.
        public static readonly Color AppColorPrimary = Color.FromHex("#EB0045");
    }
}

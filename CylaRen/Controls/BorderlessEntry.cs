using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Entry drawn without its underline or border.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}

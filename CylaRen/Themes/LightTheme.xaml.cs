using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen.Themes
{
    /// <summary>
    /// The app's colours and font names, merged into App.xaml's resources.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}

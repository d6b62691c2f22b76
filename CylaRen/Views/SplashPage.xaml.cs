/*
 * Page that sets itself busy before loading its XAML-defined layout.
 */
using Xamarin.Forms;

namespace CylaRen.Views
{
    public partial class SplashPage : ContentPageBase
    {
        public SplashPage()
        {
            IsBusy = true;
            InitializeComponent();
        }
    }
}

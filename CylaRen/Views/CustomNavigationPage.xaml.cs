/*
 * A Xamarin.Forms navigation page that sets its bar text color by constructor and platform, and
 * can skip the base size handling while a flag is set.
 */
using CylaRen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage()
        {
            InitializeComponent();
            BarTextColor = Color.Black;
        }

        public CustomNavigationPage(Page root) : base(root)
        {
            InitializeComponent();
            // With a root page, iOS gets white bar text and other platforms black.
            if (AppDevice.IsiOS)
            {
                BarTextColor = Color.White;
                return;
            }
            BarTextColor = Color.Black;
        }


        public bool IgnoreLayoutChange { get; set; }

        protected override void OnSizeAllocated(double width, double height)
        {
            // While IgnoreLayoutChange is true, the base handling of the new size is skipped.
            if (!IgnoreLayoutChange)
            {
                base.OnSizeAllocated(width, height);
            }
        }
    }
}

/*
 * Tabbed root page that opens on its third tab, stores itself in HoldMe.At.AppMainPage, and shows
 * the navigation bar only while the fifth tab is current.
 */
using CylaRen.Helpers;
using CylaRen.Views;
using CylaRen.Views.Account;
using Xamarin.Forms;

namespace CylaRen
{
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();
            // Children[2] needs at least three tabs defined in XAML, or this indexer throws.
            SelectedItem = Children[2];
            HoldMe.At.AppMainPage = this;
        } 
        internal MultiPage<Page> MySelectedItem { get; set; }

        void AddPages()
        {

        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            SetNavigationBar();
            Title = CurrentPage.Title;
        }

        void SetNavigationBar()
        {
            if (Children != null)
            {
                // IndexOf returns -1 for a page not in Children, so only the fifth tab shows the
                // bar.
                if (Children.IndexOf(CurrentPage) == 4)
                    NavigationPage.SetHasNavigationBar(this, true);
                else
                    NavigationPage.SetHasNavigationBar(this, false);
            }
        }
    }
}

/*
 * A page that shows a given label text over a background image and, when built with text, adds a
 * sign-out button. Signing out clears the stored login flag and access token, inserts a login page
 * beneath the navigation stack's root, then pops to root so that login page becomes the new root.
 */
using CylaRen.Localize;
using CylaRen.Helpers;
using System.Threading.Tasks;
using System.Linq;
using System;
using CylaRen.Views.Account;
using Xamarin.Forms;
using CylaRen.Controls;

namespace CylaRen.Views
{
    public partial class DummyPage : ContentPageBase
    {
        public DummyPage() : base()
        {
            InitializeComponent();
            SetBackgroundImage();
        }
        public DummyPage(string labelText) : base()
        {
            InitializeComponent();
            labelTodo.Text = labelText;
            SetBackgroundImage();
            // Must follow InitializeComponent, because the button is added to stackContent, which
            // that call creates.
            InitMe();
        }

        private void InitMe()
        {
            var btn = new ActionButton(AppResources.SignOut);
            btn.Margin = new Thickness(0, 5, 0, 20);
            btn.Clicked += OnLogOutButtonClicked;
            stackContent.Children.Add(btn);
        }

        private async void OnLogOutButtonClicked(object sender, EventArgs e)
        {
            await DoLogOutLocal();
        }

        private async Task DoLogOutLocal()
        {
            IsBusy = true;
            LocalPref.SetIsLoggedIn(false);
            LocalPref.SetAccessToken(string.Empty);

            // With an empty stack, the credentials are still cleared but no navigation happens.
            if (Navigation.NavigationStack.FirstOrDefault() != null)
            {
                // Inserted before the current root, so PopToRootAsync lands on it and discards
                // every other page.
                Navigation.InsertPageBefore(new LoginPage(11), Navigation.NavigationStack.First());
                await Navigation.PopToRootAsync();
            }

            IsBusy = false;
        }

        private void SetBackgroundImage()
        {
            Xamarin.Forms.Image bgImage = new Xamarin.Forms.Image()
            {
                Source = "PPLoginBackground.png",
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            this.BackgroundImageSource = bgImage.Source;
        }

    }
}

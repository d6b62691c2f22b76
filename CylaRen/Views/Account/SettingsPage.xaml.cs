using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CylaRen.Helpers;

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPageBase
    {
        public SettingsPage()
        {
            InitializeComponent();

            // HoldMe acts on in-app messages only once every tab, this one included, is built.
            HoldMe.At.IsInitSettingsPage = true;

            InitMe();
        }

        private void InitMe()
        {
            if (AppDevice.IsiOS)
            {
                mainFrame.Margin = 0;
            }
            else if (AppDevice.IsAndroid)
            {
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            ShowUserInfo();
            SubscribeEditAccount();
        }

        private void ShowUserInfo()
        {
            labelName.Text = Util.NAToEmpty(LocalPref.FullName);
            labelEmail.Text = Util.NAToEmpty(LocalPref.UserEmail);
        }

        private void SubscribeEditAccount()
        {
            MessagingCenter.Unsubscribe<EditAccountPage, string>(this, "_EditAccount_");

            MessagingCenter.Subscribe<EditAccountPage, string>
                (this, "_EditAccount_", (sender, arg) =>
                {
                    ShowUserInfo();
                });
        }

        protected override void OnAppearing()
        {
            SetNavigationBarColorWhite();

            base.OnAppearing();
        }

        private async void OnAccountEditTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EditAccountPage());
        }

        private async void OnAboutYouTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutMePage(true));
        }

        private async void OnRegisteredMyProductsTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterProductPage(false));
        }

        private async void OnTermsOfServiceTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LegalPage(false));
        }

        private async void OnSelectLanguageTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SelectLanguagePage());
        }

        private void OnSignOutButtonClicked(object sender, EventArgs e)
        {
            // Ends the session as the other sign-outs do, and also forgets the user id and e-mail:
            // App shows SignUpPage at start only when all four are gone.
            LocalPref.SetIsLoggedIn(false);
            LocalPref.SetAccessToken(string.Empty);
            LocalPref.SetUserID(string.Empty);
            LocalPref.UserEmail = string.Empty;

            // Drops the cached profile (SetUserInfoResponse(null)) and the user's video and
            // trainer lists.
            HoldMe.At.ClearCache();

            // The same root App gives a signed-out start.
            Application.Current.MainPage = new CustomNavigationPage(new SignUpPage());
        }
    }
}

/*
 * Registers a new account from the sign-up form and then sends the user on to AboutMePage. The
 * Next button checks connectivity, shows a loading overlay and runs DoSignUp, which validates the
 * fields, builds a UserInfo and calls RestApi.RegisterUserAsync. On success the reply is cached in
 * HoldMe, the session and profile are written to LocalPref, and a tracking event is sent. The page
 * also stores itself in HoldMe so LoginPage can return to it, and the sign-in button pops back to
 * an existing LoginPage instead of pushing another.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.Services;
using CylaRen.Localize;

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPageBase, INavigationActionBarConfig
    {
        /// <summary>
        /// Supplies the user types; the picker shows their Name values, and the selected index
        /// picks the ID to send.
        /// </summary>
        private readonly UserTypeViewModel _userTypeViewModel = new UserTypeViewModel();

        public SignUpPage()
        {
            InitializeComponent();

            // LoginPage's Register goes back to this page by this reference when it lies beneath.
            HoldMe.At.SignUpPage = this;

            // Runs after InitializeComponent because InitMe uses the picker and layout controls
            // that the XAML creates.
            InitMe();
        }

        void InitMe()
        {
            // Localized names are shown; the English ID at the same index is what is sent.
            userTypePicker.ComboBoxSource = _userTypeViewModel.UserTypeCollection.Select(x => x.Name).ToList();

            SetBackgroundImage();
        }

        void SetBackgroundImage()
        {
            // Both platforms use the same image file. Android applies it through the base page's
            // helper, and iOS sets it on imageBackground directly.
            var imageFileName = "pp_loginbackground.png";
            if (AppDevice.IsAndroid)
            {
                SetBackgroundImage(imageFileName);
            }
            else if (AppDevice.IsiOS)
            {
                imageBackground.Source = imageFileName;
                // The negative margins let the iOS content run 10 units past each side and 40 past
                // the bottom.
                stackContentMain.Margin = new Thickness(-10, 0, -10, -40);
                mainStackContent.Margin = new Thickness(20, 0, 20, 0);
            }
        }

        protected override void OnAppearing()
        {
            SetNavigationBarColorBlack();
            base.OnAppearing();
        }

        async void OnLanguageToobarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SelectLanguagePage());
        }

        async void OnSignInButtonClicked(object sender, EventArgs e)
        {
            // Opened from LoginPage's sign-up link: go back to it rather than stacking another one.
            if (HoldMe.At.LoginPage != null && Navigation.NavigationStack.Contains(HoldMe.At.LoginPage))
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new LoginPage(11));
            }
        }

        async void OnNextButtonClicked(object sender, EventArgs e)
        {
            // The loading overlay is shown only when a connection exists, and it is hidden once
            // DoSignUp completes.
            if (await IsConnectInternet())
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);

                await DoSignUp();

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and only the first failure is reported before returning
        /// false. For example, a blank name with a bad email shows only the required-fields alert.
        /// </summary>
        async Task<bool> AreValidRequiredFields()
        {
            if (string.IsNullOrWhiteSpace(nameEntry.Text))
            {
                await DisplayAlert(AppResources.Register, AppResources.ErrorSignupRequiredFields, AppResources.MessageGotIt);
                return false;
            }

            if (string.IsNullOrWhiteSpace(emailEntry.Text))
            {
                await DisplayAlert(AppResources.Register, AppResources.ErrorRequireEmail, AppResources.MessageGotIt);
                return false;
            }

            // The email is trimmed before the syntax check, matching the trimmed value that
            // DoSignUp sends.
            if (!Util.IsValidEmailAddressSyntax(emailEntry.Text.Trim()))
            {
                await DisplayAlert(AppResources.Register, AppResources.ErrorInvalidEmailFormat, AppResources.MessageGotIt);
                return false;
            }

            if (string.IsNullOrWhiteSpace(passwordEntry.Text))
            {
                await DisplayAlert(AppResources.Register, AppResources.ErrorRequirePassword, AppResources.MessageGotIt);
                return false;
            }

            if (string.IsNullOrWhiteSpace(confirmPasswordEntry.Text))
            {
                await DisplayAlert(AppResources.Register, AppResources.ErrorRequiredConfirmPassword, AppResources.MessageGotIt);
                return false;
            }

            // The password rule is checked only after both password fields are non-blank, and the
            // match check comes after it.
            if (!Util.IsValidPassword(passwordEntry.Text))
            {
                await DisplayAlert(AppResources.Register, AppResources.PasswordHint, AppResources.MessageGotIt);
                return false;
            }

            if (!Util.IsSameStringCaseSensitive(passwordEntry.Text, confirmPasswordEntry.Text))
            {
                await DisplayAlert(AppResources.Register, AppResources.ErrorConfirmPasswordNotMatch, AppResources.MessageGotIt);
                return false;
            }

            // Rejects -1, which means nothing is selected, and any index beyond the collection, so
            // the lookup in DoSignUp stays in range.
            if (userTypePicker.SelectedIndex < 0 || userTypePicker.SelectedIndex >= _userTypeViewModel.UserTypeCollection.Count)
            {
                await DisplayAlert(AppResources.Register, AppResources.ErrorRequireUserType, AppResources.MessageGotIt);
                return false;
            }

            return true;
        }

        async Task DoSignUp()
        {
            if (!await AreValidRequiredFields())
            {
                return;
            }

            UserInfo user = new UserInfo
            {
                NameFull = nameEntry.Text.Trim(),
                UserID = emailEntry.Text.Trim().ToLower(),
                Email = emailEntry.Text.Trim().ToLower(),
                Password = FileCryptor.GetInstance.EncryptDES(passwordEntry.Text.Trim()),
                UserType = _userTypeViewModel.UserTypeCollection[userTypePicker.SelectedIndex].ID,
                AppLanguage = LocalPref.LanguageCode,
                AppFrom = AppDevice.IsMobileApp ? "Mobile" : "Web"
            };

            TrackingInfo info = HoldMe.At.TrackingInfo;
            // Location and device fields are copied only when a shared tracking record exists;
            // otherwise they are left unset.
            if (info != null)
            {
                user.Country = info.Country;
                user.Region = info.Region;
                user.City = info.City;
                user.DevicePlatform = info.DevicePlatform;
                user.DeviceIdiom = info.DeviceIdiom;
                user.AppVersion = info.AppVersion;
                user.OSVersion = info.OSVersion;
            }

            var userInfo = await RestApi.Instance.RegisterUserAsync(user, true);

            // A reply counts as success when it exists and either carries no ServerResponse or
            // reports IsSucceeded.
            if (userInfo != null && (userInfo.ServerResponse == null || userInfo.ServerResponse.IsSucceeded))
            {
                HoldMe.At.SetUserInfoResponse(userInfo);

                // The wizard's next steps read the user id and e-mail, and nothing after this page
                // stores the session.
                LocalPref.SetUserID(user.UserID);
                LocalPref.UserEmail = user.Email;
                LocalPref.FullName = user.NameFull;
                LocalPref.SetUserType(user.UserType);
                LocalPref.SetAccessToken(userInfo.AccessToken);
                LocalPref.SetIsLoggedIn(true);

                // Updates the shared tracking record so that later tracking events carry this
                // user's email and type.
                if (info != null)
                {
                    HoldMe.At.TrackingInfo.UserEmail = user.Email;
                    HoldMe.At.TrackingInfo.UserType = user.UserType;
                }

                await AnalyticsAppTrackingAsync("OnSignUp", "Account", "AccountSignUp", "SignUp", "AboutYou", "AboutYou", "ClickedSignUp", "ClickedSignUp");

                await Navigation.PushAsync(new AboutMePage());
            }
            else if (userInfo != null)
            {
                // A reply with a failed ServerResponse shows the server's own message.
                await DisplayAlert(AppResources.Register, userInfo.ServerResponse.Message, AppResources.MessageGotIt);
            }
            else
            {
                // Same message EditAccountPage shows when RegisterUserAsync gives no reply.
                await DisplayAlert(AppResources.Register, AppResources.AccountEditFailed, AppResources.MessageGotIt);
            }
        }
    }
}

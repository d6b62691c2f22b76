/*
 * Collects a temporary password and a new password typed twice, checks them on the page, and sends
 * them to a REST call that confirms the temporary password and sets the new one. The button
 * handler shows a loading mask around DoResetPW. DoResetPW first awaits ValidatePasswordAsync.
 * Only if that passes does it build a UserInfo from stored preferences and the entries,
 * DES-encrypt both passwords, copy device and location data from the shared HoldMe tracking
 * object, log an analytics event and call the API. On success LoginPage becomes the only page on
 * the navigation stack; on failure an alert explains why.
 */
using System;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace CylaRen.Views.Account
{
    public partial class ResetPasswordPage : ContentPageBase
    {
        /// <summary>
        /// backButtonStyle is stored as given; the default is the same number later passed to
        /// LoginPage after a successful reset.
        /// </summary>
        public ResetPasswordPage(int backButtonStyle = 11)
        {
            InitializeComponent();

            BackButtonStyle = backButtonStyle;
            // Must follow InitializeComponent because the iOS branch uses named XAML elements that
            // only exist after it.
            SetBackgroundImage();
        }

        private void SetBackgroundImage()
        {
            string imgSource = "pp_loginbackground.png";
            // Android uses the base page's overload, iOS sets the named Image and adjusts margins,
            // and any other platform gets no background.
            if (AppDevice.IsAndroid)
            {
                SetBackgroundImage(imgSource);

            }
            else if (AppDevice.IsiOS)
            {
                this.imageBackground.Source = imgSource;

                // The outer stack is widened by 10 on each side and extended 40 downward, while
                // the inner stack's 20 and 40 margins bring the content back inside the screen.
                this.stackContentMain.Margin = new Thickness(-10, 0, -10, -40);
                this.mainStackContent.Margin = new Thickness(20,0,20, 40);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void OnResetPasswordButtonClicked(object sender, EventArgs e)
        {
            // The mask stays up while DoResetPW awaits its alerts and the network call.
            UserDialogs.Instance.ShowLoading("",  MaskType.Black);
            await DoResetPW();
            UserDialogs.Instance.HideLoading();
        }

        private async Task DoResetPW()
        {
            // When this returns false the validator has already shown its own alert, so nothing
            // else is shown or sent.
            if (await ValidatePasswordAsync())
            {

                // Both passwords are trimmed here, although validation checked the untrimmed text,
                // so " abc " is sent as "abc".
                UserInfo user = new UserInfo
                {
                    UserID = LocalPref.UserEmail,
                    Email = LocalPref.UserEmail,
                    Password = passwordEntry.Text.Trim(),
                    TempPassword = tempPasswordEntry.Text.Trim(),
                    AppLanguage = LocalPref.LanguageCode,
                    AppFrom = AppDevice.IsMobileApp ? "Mobile" : "Web"
                };

                // encrypt password and ret pw
                user.Password = FileCryptor.GetInstance.EncryptDES(user.Password);
                // Both values go through the same DES call, so the request object holds no plain
                // passwords.
                user.TempPassword = FileCryptor.GetInstance.EncryptDES(user.TempPassword);

                // internal use
                TrackingInfo ti = HoldMe.At.TrackingInfo;
                // With no tracking info the location and device fields stay unset and the request
                // is still sent.
                if (ti != null)
                {
                    user.Country = ti.Country;
                    user.Region = ti.Region;
                    user.City = ti.City;
                    user.DevicePlatform = ti.DevicePlatform;
                    user.DeviceIdiom = ti.DeviceIdiom;
                    user.AppVersion = ti.AppVersion;
                    user.OSVersion = ti.OSVersion;

                    // store userid into internal HoldMe for emails, error logging.
                    HoldMe.At.TrackingInfo.UserEmail = user.Email;
                    // UserType is not set above, so this copies whatever a new UserInfo holds by
                    // default.
                    HoldMe.At.TrackingInfo.UserType = user.UserType;

                }

                // Awaited before the reset call, so the click is logged even when the reset later
                // fails.
                await AnalyticsAppTrackingAsync("OnResetPasword_Reset",
                                                "Account", "ResetPasword",
                                                "ResetPasword", "ClickReset",
                                                "ResetPasword", "ClickReset",
                                                "ClickReset");

                UserInfoResponse response = await RestApi.Instance.ConfirmTempResetPW_UpdatePasswordAsync(user);

                // Three outcomes: a null response shows the generic failure, a failed
                // ServerResponse shows the temporary-password error, and a response whose
                // ServerResponse is null shows nothing.
                if (response != null)
                {
                    if (response.ServerResponse != null && response.ServerResponse.IsSucceeded)
                    {
                        await DisplayAlert(AppResources.ResetPassword, AppResources.ResetPasswordOK, AppResources.MessageGotIt);

                        // insert page before this page (RootPage) then popto root (ie removing the RootPage)
                        if (this.Navigation.NavigationStack.FirstOrDefault() != null)
                        {
                            // Inserting before the current root and then popping to root leaves
                            // LoginPage alone: [A, Reset] becomes [Login, A, Reset], then [Login].
                            this.Navigation.InsertPageBefore(new LoginPage(11), this.Navigation.NavigationStack.First());
                            await Navigation.PopToRootAsync();
                        }

                    }
                    else if (response.ServerResponse != null && !response.ServerResponse.IsSucceeded)
                    {
                        await DisplayAlert(AppResources.ResetPassword, AppResources.ErrorTempPW, AppResources.MessageGotIt);
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.ResetPassword, AppResources.ErrorResetPasswordFailed, AppResources.MessageGotIt);
                }
            }

        }

        async Task<bool> ValidatePasswordAsync()
        {
            // isValid stays true until the match check; every earlier failure returns directly.
            bool isValid = true;

            string password = passwordEntry.Text;
            string tempPassword = tempPasswordEntry.Text;
            string confirmPassword = confirmPasswordEntry.Text;

            // Checks run in order: emptiness of temporary, new and confirm without moving focus,
            // then Util.IsValidPassword on each in the same order with focus on the failing entry,
            // then a case-sensitive match.
            if (string.IsNullOrWhiteSpace(tempPassword))
            {
                await DisplayAlert(AppResources.ResetPassword, AppResources.ErrorRequiredTempPassword, AppResources.MessageGotIt);
                return false;

            }
            if (string.IsNullOrWhiteSpace(password))
            {
                await DisplayAlert(AppResources.ResetPassword, AppResources.ErrorRequirePassword, AppResources.MessageGotIt);
                return false;
            }

            if (string.IsNullOrWhiteSpace(confirmPassword))
            {
                await DisplayAlert(AppResources.ResetPassword, AppResources.ErrorRequiredConfirmPassword, AppResources.MessageGotIt);
                return false;
            }

            if (!Util.IsValidPassword(tempPassword))
            {
                await DisplayAlert(AppResources.ResetPassword, AppResources.ErrorInvalidTempPW, AppResources.MessageGotIt);

                tempPasswordEntry.Focus();

                return false;
            }

            if (!Util.IsValidPassword(password))
            {
                await DisplayAlert(AppResources.ResetPassword, AppResources.PasswordHint, AppResources.MessageGotIt);

                passwordEntry.Focus();

                return false;
            }

            if (!Util.IsValidPassword(confirmPassword))
            {
                // The confirm field's placeholder text is prefixed so the shared hint names which
                // entry failed.
                await DisplayAlert(AppResources.ResetPassword, AppResources.PasswordConfirmPlaceHolder + ": " + AppResources.PasswordHint, AppResources.MessageGotIt);

                confirmPasswordEntry.Focus();

                return false;
            }

            if (isValid)
            {
                isValid = Util.IsSameStringCaseSensitive(password, confirmPassword);
                if (!isValid)
                {
                    await DisplayAlert(AppResources.ResetPassword, AppResources.ErrorConfirmPasswordNotMatch, AppResources.MessageGotIt);

                    // On a mismatch focus goes to the new-password entry, not the confirm entry.
                    passwordEntry.Focus();

                    return false;
                }

            }

            return isValid;
        }

        /// <summary>
        /// Performs only the navigation step of a successful reset, skipping validation and the API
        /// call.
        /// </summary>
        private async Task DoResetPWTest()
        {
            // insert page before this page (RootPage) then popto root (ie removing the RootPage)
            if (this.Navigation.NavigationStack.FirstOrDefault() != null)
            {
                this.Navigation.InsertPageBefore(new LoginPage(11), this.Navigation.NavigationStack.First());
                await Navigation.PopToRootAsync();
            }
        }

    }
}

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
        public ResetPasswordPage(int backButtonStyle = 11)
        {
            InitializeComponent();

            BackButtonStyle = backButtonStyle;
            SetBackgroundImage();
        }

        private void SetBackgroundImage()
        {
            string imgSource = "pp_loginbackground.png";
            if (AppDevice.IsAndroid)
            {
                SetBackgroundImage(imgSource);

            }
            else if (AppDevice.IsiOS)
            {
                this.imageBackground.Source = imgSource;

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
            UserDialogs.Instance.ShowLoading("",  MaskType.Black);
            await DoResetPW();
            UserDialogs.Instance.HideLoading();
        }

        private async Task DoResetPW()
        {
            bool isValid = await ValidatePasswordAsync();
            if (isValid)
            {

                UserInfo ui = new UserInfo
                {
                    UserID = LocalPref.UserEmail,
                    Email = LocalPref.UserEmail,
                    Password = passwordEntry.Text.Trim(),
                    TempPassword = tempPasswordEntry.Text.Trim(),
                    AppLanguage = LocalPref.LanguageCode,
                    AppFrom = AppDevice.IsMobileApp ? "Mobile" : "Web"
                };

                // encrypt password and ret pw
                ui.Password = FileCryptor.GetInstance.EncryptDES(ui.Password);
                ui.TempPassword = FileCryptor.GetInstance.EncryptDES(ui.TempPassword);

                // internal use
                TrackingInfo ti = HoldMe.At.TrackingInfo;
                if (ti != null)
                {
                    ui.Country = ti.Country;
                    ui.Region = ti.Region;
                    ui.City = ti.City;
                    ui.DevicePlatform = ti.DevicePlatform;
                    ui.DeviceIdiom = ti.DeviceIdiom;
                    ui.AppVersion = ti.AppVersion;
                    ui.OSVersion = ti.OSVersion;

                    // store userid into internal HoldMe for emails, error logging.
                    HoldMe.At.TrackingInfo.UserEmail = ui.Email;
                    HoldMe.At.TrackingInfo.UserType = ui.UserType;

                }

                await AnalyticsAppTrackingAsync("OnResetPasword_Reset",
                                                "Account", "ResetPasword",
                                                "ResetPasword", "ClickReset",
                                                "ResetPasword", "ClickReset",
                                                "ClickReset");

                UserInfoResponse uir = await RestApi.Instance.ConfirmTempResetPW_UpdatePasswordAsync(ui);

                if (uir != null)
                {
                    if (uir.ServerResponse != null && uir.ServerResponse.IsSucceeded)
                    {
                        await DisplayAlert(AppResources.ResetPassword, AppResources.ResetPasswordOK, AppResources.MessageGotIt);

                        // insert page before this page (RootPage) then popto root (ie removing the RootPage)
                        var currentPage = this.Navigation.NavigationStack.FirstOrDefault();
                        if (currentPage != null)
                        {
                            this.Navigation.InsertPageBefore(new LoginPage(11), this.Navigation.NavigationStack.First());
                            await Navigation.PopToRootAsync();
                        }

                    }
                    else if (uir.ServerResponse != null && !uir.ServerResponse.IsSucceeded)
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
            bool isValid = true;

            string password = passwordEntry.Text;
            string tempPassword = tempPasswordEntry.Text;
            string confirmPassword = confirmPasswordEntry.Text;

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

                    passwordEntry.Focus();

                    return false;
                }

            }

            return isValid;
        }

        private async Task DoResetPWTest()
        {
            // insert page before this page (RootPage) then popto root (ie removing the RootPage)
            var currentPage = this.Navigation.NavigationStack.FirstOrDefault();
            if (currentPage != null)
            {
                this.Navigation.InsertPageBefore(new LoginPage(11), this.Navigation.NavigationStack.First());
                await Navigation.PopToRootAsync();
            }
        }

    }
}

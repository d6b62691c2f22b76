/*
 * Code-behind for the forgot-password screen, which asks the server for a temporary password. On
 * load it prefills the email entry from the saved email and sets a platform-specific background. A
 * button tap checks connectivity, shows a loading dialog and runs the request. On success the
 * email is saved locally and navigation moves to the reset-password page, which becomes the new
 * root.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;
using Xamarin.Forms;

namespace CylaRen.Views.Account {
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : CylaRen.ContentPageBase, CylaRen.Helpers.INavigationActionBarConfig {

        public ForgotPasswordPage(int backButtonStyle = 11) {
            // InitializeComponent must run before InitMe, which uses controls created from the
            // XAML.
            this.InitializeComponent();
            BackButtonStyle = backButtonStyle;
            InitMe();
        }

        void InitMe() {
            emailEntry.Text = Helpers.Util.NAToEmpty(Helpers.LocalPref.UserEmail);
            SetBackgroundImage();
        }

        /// <summary>
        /// Android uses the base-class overload; iOS sets the image directly and widens the content
        /// margins.
        /// </summary>
        void SetBackgroundImage() {
            var source = "pp_loginbackground.png";
            if (AppDevice.IsAndroid) {
                SetBackgroundImage(source);
                return;
            }
            if (AppDevice.IsiOS) {
                imageBackground.Source = source;
                stackContentMain.Margin = new Thickness(-10, 0, -10, -40);
                mainStackContent.Margin = new Thickness(20, 0, 20, 40);
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();
        }

        private async void OnRetrievePasswordButtonClicked(object sender, EventArgs e) {
            if (await IsConnectInternet()) {
                // The using block dismisses the loading dialog when the request ends, even if it
                // throws.
                using (UserDialogs.Instance.Loading("...")) {
                    await DoResetPW_RequestTempPW();
                }
            }
        }

        private async Task DoResetPW_RequestTempPW() {
            string email = emailEntry.Text;
            // An empty entry and a badly formed address get different alerts; the syntax check
            // runs on the trimmed text.
            if (string.IsNullOrWhiteSpace(email)) {
                await DisplayAlert(AppResources.ForgotPW, AppResources.ErrorRequireEmail, AppResources.MessageGotIt);
                return;
            } else if (!Util.IsValidEmailAddressSyntax(email.Trim())) {
                await DisplayAlert(AppResources.ForgotPW, AppResources.ErrorInvalidEmailFormat, AppResources.MessageGotIt);
                return;
            }
            if (Util.NotEmptyNotNA(email)) {
                email = email.ToLower().Trim();

                UserInfoResponse response = await RestApi.Instance.ResetPW_RequestTempPW(email);
                if (response != null) {
                    if (response.ServerResponse != null && response.ServerResponse.IsSucceeded) {
                        LocalPref.UserEmail = email;
                        LocalPref.SetUserID(email);

                        await DisplayAlert(AppResources.ForgotPW, string.Format(AppResources.ForgotPWMsg, email), "OK");
                        // Inserting before the first page and then popping to root leaves
                        // ResetPasswordPage alone on the stack.
                        Navigation.InsertPageBefore(new ResetPasswordPage(), Navigation.NavigationStack.First());
                        await Navigation.PopToRootAsync();
                    } else if (response.ServerResponse != null && !response.ServerResponse.IsSucceeded) {
                        await DisplayAlert(AppResources.ResetPassword, response.ServerResponse.Message, "OK");
                    }
                } else {
                    await DisplayAlert(AppResources.ForgotPW, AppResources.ErrorResetPasswordFailed, "OK");
                }

                // Tracked after any server reply, but not when validation fails.
                await AnalyticsAppTrackingAsync("OnForgotPassword_ResetRequest", "Account", "ForgotPassword", "ForgotPassword", "ClickResetPassword",
                    "ForgotPassword", "ClickResetPassword", "ClickResetPassword");

            } else {
                await DisplayAlert(AppResources.ForgotPW, AppResources.ErrorInvalidEmailFormat, "OK");
            }
        }

        /// <summary>
        /// Shows the same alert and navigation as a successful request without calling the server
        /// or saving the email.
        /// </summary>
        private async Task DoResetPW_Test() {
            string email = emailEntry.Text.Trim();
            if (!Util.IsValidEmailAddressSyntax(email)) {
                return;
            }
            await DisplayAlert(AppResources.ForgotPW, string.Format(AppResources.ForgotPWMsg, email), "OK");
            Navigation.InsertPageBefore(new ResetPasswordPage(), Navigation.NavigationStack.First());
            await Navigation.PopToRootAsync();
        }
    }
}

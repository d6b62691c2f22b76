/*
 * Runs the email verification step: as the page is built it asks the server to send a code to the
 * stored email, registers itself in HoldMe.At and sets up the entries. When the validate button is
 * tapped, it checks the connection, shows a loading mask, checks the code's length, then posts the
 * email and code. A 200 OK reply, or a confirmed skip, both push the same LegalPage.
 */
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidateEmailPage : ContentPageBase
    {
        public ValidateEmailPage(int backButtonStyle = 11)
		{
			InitializeComponent();
            BackButtonStyle = backButtonStyle;

            // Save the reference to here.
            HoldMe.At.ValidateEmailPage = this;
            // The request is started without being awaited, so construction carries on at once and
            // the returned response is never read here.
            RequestEmailValidationCodeAsync();

            Init();
		}

        private void Init()
        {
            // Adjust frame width
            if (AppDevice.IsiOS)
            {
                mainFrame.Margin = 0;
            }
            else if (AppDevice.IsAndroid)
            {
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            emailEntry.IsReadOnly = true;
            emailEntry.MaxLength = 100;
            // The shown address comes from the same LocalPref.UserEmail used for both server
            // calls, so the user sees exactly where the code went.
            emailEntry.Text = LocalPref.UserEmail;

            validationCodeEntry.MaxLength = 6;
            validationCodeEntry.Focus();

            // Color for the Navigation bar.
            SetNavigationBarColorBlack();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void OnValidateEmailButtonClicked(object sender, EventArgs e)
        {
            if (!await IsConnectInternet()) return;

            UserDialogs.Instance.ShowLoading("", Acr.UserDialogs.MaskType.Black);
            await DoValidateEmail();
            UserDialogs.Instance.HideLoading();
        }

        async void OnSkipEmailButtonClicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(AppResources.ValidateEmail,
                AppResources.ValidateEmailInstruction,
                AppResources.Skip, "Cancel"))
            {
                // Skipping leads to the same LegalPage(true, 10) as a successful check, so the
                // rest of the flow does not depend on the email being verified.
                await Navigation.PushAsync(new LegalPage(true, 10));
            }
        }

        async Task<bool> ValidateDigitCodeAsync()
        {
            bool ok = false;
            string code = validationCodeEntry.Text;

            // Any text of six or more characters passes, and MaxLength 6 caps input, so in
            // practice exactly six are needed; "12345" shows the failure alert and refocuses the
            // entry.
            if (!Util.EmptyOrNA(code) && code.Length >= 6)
            {
                ok = true;
            }
            else
            {
                await DisplayAlert(AppResources.ValidateEmail,
                    AppResources.ValidationCodeFailed, "OK");

                validationCodeEntry.Focus();
            }

            return ok;
        }

        async Task<HttpResponseMessage> RequestEmailValidationCodeAsync()
        {
            return await RestApi.Instance.GetEmailValidationCodeAsync(LocalPref.UserEmail);
        }

        async System.Threading.Tasks.Task DoValidateEmail()
        {
            if(await ValidateDigitCodeAsync())
            {
                await AnalyticsAppTrackingAsync("OnValidateEmail",
                     "Account", "ValidateEmail",
                     "ValidateEmail", "ClickValidate",
                     "ValidateEmail", "ClickValidate",
                     "ClickValidate");

                // The code travels in TempPassword, trimmed, and the email doubles as UserID.
                UserInfo info = new UserInfo
                {
                    Email = LocalPref.UserEmail,
                    UserID = LocalPref.UserEmail,
                    TempPassword = validationCodeEntry.Text.Trim()
                };

                HttpResponseMessage response = await RestApi.Instance.ValidateEmailAddressAsync(info);

                // A null response or any other status, such as 400, shows the failure alert and
                // keeps the user on this page.
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    UserDialogs.Instance.Toast(AppResources.MessageSucceeded);
                    await Navigation.PushAsync(new LegalPage(true, 10));
                }
                else
                {
                    await DisplayAlert(AppResources.ValidateEmail,
                        AppResources.MessageValidateEmailFailed,
                        "OK");
                }
            }
        }
    }
}

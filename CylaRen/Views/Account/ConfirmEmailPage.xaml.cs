/*
 * Shows the signed-in user's name and email and a trainer name in read-only fields, and on submit
 * asks the server to send an email about that trainer. The send also records the user's interest
 * along with stored device and location details when those exist. On success it shows a toast and
 * an alert, drops any stored bio page from the stack and opens the trainers list. The page removes
 * itself whether or not the send succeeded.
 */
using Acr.UserDialogs;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ConfirmEmailPage : ContentPageBase
    {
        /// <summary>
        /// Both stay empty under the parameterless constructor; they fill the trainer field and
        /// every request made on submit.
        /// </summary>
        private string _trainerID = string.Empty;
        private string _trainerName = string.Empty;

        public ConfirmEmailPage(int backButtonStyle = 10)
        {
            InitializeComponent();

            BackButtonStyle = backButtonStyle;

            Init();
        }

        /// <summary>
        /// BackButtonStyle and the trainer values are set before Init, which reads _trainerName
        /// into the form.
        /// </summary>
        public ConfirmEmailPage(string trainerID, string trainerName, int backButtonStyle = 10)
        {
            InitializeComponent();

            BackButtonStyle = backButtonStyle;

            _trainerID = trainerID;
            _trainerName = trainerName;

            Init();
        }

        void Init()
        {
            // iOS gets no margin and Android a 50-unit top margin; other platforms keep the XAML
            // margin.
            if (AppDevice.IsiOS)
            {
                mainFrame.Margin = new Thickness(0);
            }
            else if(AppDevice.IsAndroid)
            {
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            Title = AppResources.ConfirmEmail;

            // All three fields are display-only, filled from stored preferences and the
            // constructor's trainer name.
            nameEntry.IsReadOnly = true;
            nameEntry.MaxLength = 100;
            nameEntry.Text = LocalPref.FullName;
            emailEntry.IsReadOnly = true;
            emailEntry.MaxLength = 100;
            emailEntry.Text = LocalPref.UserEmail;
            trainerNameEntry.IsReadOnly = true;
            trainerNameEntry.MaxLength = 100;
            trainerNameEntry.Text = _trainerName;

            SetNavigationBarColorWhite();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void OnSubmitButtonClicked(object sender, System.EventArgs e)
        {
            if (await IsConnectInternet())
            {
                // The loading mask covers the send; on success it is hidden before the alert.
                UserDialogs.Instance.ShowLoading("", MaskType.Black);

                await SendEmailTrainerVirtualCoachingAsync();

                // Closes the mask when the send fails; on success it was already hidden before the
                // alert.
                UserDialogs.Instance.HideLoading();
            }
        }

        private async Task<bool> SendEmailTrainerVirtualCoachingAsync()
        {
            // This result alone decides the success path; the interest update below does not
            // affect it.
            bool result = await RestApi.Instance.SendEmailTrainerVirtualCoachingAsync(_trainerName);
            var trackingInfo = HoldMe.At.TrackingInfo;
            // With no stored tracking info the interest record is skipped entirely.
            if(trackingInfo != null)
            {
                UserVirtualCoachInfo info = new UserVirtualCoachInfo
                {
                    IsInterested = true,
                    UserID = LocalPref.UserEmail,
                    UserName = LocalPref.FullName,
                    TrainerID = _trainerID,
                    TrainerName = _trainerName,
                    DevicePlatform = trackingInfo.DevicePlatform,
                    DeviceIdiom = trackingInfo.DeviceIdiom,
                    AppVersion = trackingInfo.AppVersion,
                    OSVersion = trackingInfo.OSVersion,
                    AppFrom = trackingInfo.AppFrom,
                    AppLanguage = trackingInfo.AppLanguage,
                    Country = trackingInfo.Country,
                    Region = trackingInfo.Region,
                    City = trackingInfo.City,
                    IPAddress = trackingInfo.IPAddress
                };
                await RestApi.Instance.UpdateInterestedInVirtualCoachAsync(info);
            }

            // Analytics, the toast, the alert and navigation all run only when the server reports
            // the email was sent.
            if (result)
            {
                AnalyticsAppTrackingAsync("OnSendEmail_VirtualCoach", "SendEmailVirtualCoach", 
                                          "ConfirmEmailPage", "ConfirmEmailPage", 
                                          "ServerSendsEmail", "ServerSendsEmail",
                                          "SendEmailVirtualCoach", _trainerName);

                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Toast(AppResources.MessageSucceeded);
                await DisplayAlert(AppResources.ConfirmEmail, AppResources.ConfirmEmailDone, AppResources.MessageGotIt);

                // The stored bio page is taken off the stack and its reference cleared before the
                // trainers list is pushed.
                if (HoldMe.At.TrainerBioPage != null)
                {
                    Navigation.RemovePage(HoldMe.At.TrainerBioPage);
                    HoldMe.At.TrainerBioPage = null;
                }

                await Navigation.PushAsync(new TrainersPage());
            }

            // Runs on both outcomes, so a failed send closes the page without any message.
            Navigation.RemovePage(this);

            return result;
        }
    }
}

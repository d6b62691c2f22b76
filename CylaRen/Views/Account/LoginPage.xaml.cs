/*
 * Handles sign-in: the page prefills the email box from saved preferences, checks the typed email
 * and password, sends them to the login API and, on success, stores the session and moves to the
 * home screen. A tap on Sign In runs the connectivity check, shows the loading overlay and awaits
 * DoLogin, which does the validation, the request and the saving of the result. State is shared
 * through HoldMe.At: the sign-up link reads it to avoid stacking a second sign-up page, and a
 * successful login writes the user response into it and clears its sign-up page reference.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CylaRen.Controls;
using CylaRen.Helpers;
using Syncfusion.SfPdfViewer.XForms;
using CylaRen.Models;
using CylaRen.Services;
using CylaRen.Localize;

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPageBase, INavigationActionBarConfig
    {
        /// <summary>
        /// The back button style is stored before InitMe runs, and the closing HideLoading
        /// dismisses any loading overlay still open when this page is built.
        /// </summary>
        public LoginPage(int backButtonStyle = 11)
        {
            InitializeComponent();

            BackButtonStyle = backButtonStyle;

            InitMe();

            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        void InitMe()
        {
            // Prefills the email box with the last saved user ID, which a successful login saves
            // in lower case.
            emailEntry.Text = Util.NAToEmpty(LocalPref.GetUserID());

            SetBackgroundImage();
        }

        /// <summary>
        /// Android uses the base-class helper. On iOS the image control is set directly, and the
        /// negative margins stretch the content 10 units past each side and 40 below.
        /// </summary>
        void SetBackgroundImage()
        {
            var imageFileName = "pp_loginbackground.png";
            if (AppDevice.IsAndroid)
            {
                SetBackgroundImage(imageFileName);
            }
            else if (AppDevice.IsiOS)
            {
                imageBackground.Source = imageFileName;
                stackContentMain.Margin = new Thickness(-10, 0, -10, -40);
                mainStackContent.Margin = new Thickness(20, 0, 20, 0);
            }
        }

        protected override void OnAppearing()
        {
            // The navigation bar colour is set before base.OnAppearing runs.
            SetNavigationBarColorBlack();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
        }

        async void OnLanguageToobarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SelectLanguagePage());
        }

        async void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            // Records this page in the shared HoldMe holder before either way of reaching the
            // sign-up page.
            HoldMe.At.LoginPage = this;
            // Opened from SignUpPage's sign-in link: go back to it rather than stacking another one.
            if (HoldMe.At.SignUpPage != null && Navigation.NavigationStack.Contains(HoldMe.At.SignUpPage))
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new SignUpPage());
            }
        }

        async void OnForgotPasswordButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ForgotPasswordPage());
        }

        async void OnSignInButtonClicked(object sender, EventArgs e)
        {
            if (await IsConnectInternet())
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("", Acr.UserDialogs.MaskType.Black);

                await DoLogin();

                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        async Task DoLogin()
        {
            string userID = emailEntry.Text;
            string pw = passwordEntry.Text; 

            // Every check runs even after one fails, so each bad field gets its own alert in turn.
            // For example, an empty email and an empty password produce two alerts, one after the
            // other, and ok ends false.
            bool ok = true;
            if (Util.EmptyOrNA(userID))
            {
                ok = false;
                await DisplayAlert(AppResources.SignIn, AppResources.ErrorRequireEmail, AppResources.MessageGotIt);
            }
            else
            {
                // Trimming first means leading or trailing spaces do not fail the syntax check.
                userID = userID.Trim();
                if (!Util.IsValidEmailAddressSyntax(userID))
                {
                    ok = false;
                    await DisplayAlert(AppResources.SignIn, AppResources.ErrorInvalidEmailFormat, AppResources.MessageGotIt);
                }
            }

            if (string.IsNullOrWhiteSpace(pw))
            {
                ok = false;
                await DisplayAlert(AppResources.SignIn, AppResources.ErrorRequirePassword, AppResources.MessageGotIt);
            }
            else if (!Util.IsValidPassword(pw))
            {
                ok = false;
                await DisplayAlert(AppResources.SignIn, AppResources.ErrorPWNotMatch, AppResources.MessageGotIt);
            }

            if (ok)
            {
                bool isLoggedin = false;

                // The same trimmed, lower-cased address fills both UserID and Email. The password
                // is trimmed here and then replaced by its EncryptDES output before sending.
                UserInfo user = new UserInfo
                {
                    UserID = userID.Trim().ToLower(),
                    Email = userID.Trim().ToLower(),
                    Password = pw.Trim(),
                    AppLanguage = LocalPref.LanguageCode,
                    AppFrom = AppDevice.IsMobileApp ? "Mobile": "Web"
                };

                // Encrypt pw to send
                user.Password = Helpers.FileCryptor.GetInstance.EncryptDES(user.Password);

                // Tracking data is optional. Without it, the location and device fields keep their
                // UserInfo defaults, and CountryCode is later saved from that default.
                TrackingInfo info = HoldMe.At.TrackingInfo;
                if(info != null)
                {
                    user.Country = info.Country;
                    user.Region = info.Region;
                    user.City = info.City;
                    user.DevicePlatform = info.DevicePlatform;
                    user.DeviceIdiom = info.DeviceIdiom;
                    user.AppVersion = info.AppVersion;
                    user.OSVersion = info.OSVersion;
                }

                // Send login info
                var userInfo = await RestApi.Instance.LoginAsync(user);

                // Save login data with server response
                if (userInfo != null)
                {
                    // There are three outcomes. A succeeded response logs in, a failed response
                    // shows the server's message, and a null result shows a generic alert. A
                    // result whose ServerResponse is null shows no alert and leaves isLoggedin
                    // false.
                    if (userInfo.ServerResponse != null && userInfo.ServerResponse.IsSucceeded)
                    {
                        HoldMe.At.SetUserInfoResponse(userInfo);
                        isLoggedin = true;

                        LocalPref.SetUserID(user.UserID.ToLower());
                        LocalPref.UserEmail = user.Email.ToLower();
                        LocalPref.FullName = userInfo.NameFull;
                        LocalPref.SetProductName(Util.NAToEmpty(HoldMe.At.UserRegisteredProducts));
                        LocalPref.SetUserType(userInfo.UserType);
                        LocalPref.SetAccessToken(userInfo.AccessToken);
                        LocalPref.CountryCode = user.Country;

                        // MainPage is pushed first so the pages under it can then be removed. With
                        // a stack of [SignUp, Login, Main], Count - 1 = 2, so the first two are
                        // removed. ToList copies them so the live stack is not changed while it is
                        // being enumerated.
                        await Navigation.PushAsync(new MainPage());

                        // Every page under the home screen goes: the sign-up and sign-in pages the
                        // user came through, this one included.
                        foreach (Page prevPage in Navigation.NavigationStack.Take(Navigation.NavigationStack.Count - 1).ToList())
                        {
                            Navigation.RemovePage(prevPage);
                        }
                        HoldMe.At.SignUpPage = null;
                    }
                    else if (userInfo.ServerResponse != null && !userInfo.ServerResponse.IsSucceeded)
                    {
                        await DisplayAlert(AppResources.SignIn, userInfo.ServerResponse.Message, AppResources.MessageGotIt);
                    }

                    // This runs whenever any result came back, including a failed login.
                    if (info != null)
                    {
                        HoldMe.At.TrackingInfo.UserEmail = user.Email;
                        HoldMe.At.TrackingInfo.UserType = userInfo.UserType;
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.SignIn, AppResources.ErrorLoginFailed2, AppResources.MessageGotIt);
                }

                // Analytics
                await AnalyticsAppTrackingAsync("OnLogin", "Account", "AccountLogin", "Login", "Home", "Home", "ClickedLogin", "ClickedLogin");

                // Save isLoggedin
                LocalPref.SetIsLoggedIn(isLoggedin);

            }
        }
    }
}

/*
 * Implements a page where a signed-in user edits their name, email and user type, changes their
 * password, and views their registered products. On construction it fills the form from LocalPref,
 * subscribes to product-edit messages and builds product chips from the user record fetched
 * through HoldMe.At. Saving the account runs validation, builds a UserInfo enriched from the
 * shared TrackingInfo, calls RestApi.RegisterUserAsync, then updates LocalPref and broadcasts
 * "_EditAccount_". Changing the password logs in with the encrypted current password, sends the
 * encrypted new one, and on success clears the session and makes LoginPage the navigation root. A
 * "_EditProduct_" message from RegisterProductPage refreshes the chips.
 */
using CylaRen.Localize;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.Services;
using CylaRen.Controls;

using System;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;

using Acr.UserDialogs;
using Syncfusion.XForms.Buttons;

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAccountPage : ContentPageBase
    {
        /// <summary>
        /// Stores the caller's back-button style before InitMe runs, so both are set before the
        /// page first appears. Callers that pass nothing get 10.
        /// </summary>
        public EditAccountPage(int backButtonStyle = 10)
        {
            InitializeComponent();

            BackButtonStyle = backButtonStyle;

            InitMe();
        }

        /// <summary>
        /// Applies the platform margin, prefills name and email from LocalPref, then selects the
        /// saved user type. FillUserTypeComboBox must run before SelectedItem is assigned, because
        /// the picker can only select entries in its source. A stored type of "NA", or an empty
        /// one, shows the SelectUserType prompt instead. The chip build is started without awaiting
        /// it, so the page can appear before the product fetch finishes.
        /// </summary>
        private void InitMe()
        {
            if (AppDevice.IsiOS)
            {
                mainFrame.Margin = 0;
            }
            else if (AppDevice.IsAndroid)
            {
                // Android gets a 50-unit top inset; iOS uses no margin.
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            nameEntry.Text = Util.NAToEmpty(LocalPref.FullName);
            emailEntry.Text = Util.NAToEmpty(LocalPref.UserEmail);

            FillUserTypeComboBox();
            string currentUserType = LocalPref.GetUserType();

            if (Util.IsSameStringIgnoreCase(currentUserType, "NA"))
            {
                userTypePicker.SelectedItem = AppResources.SelectUserType;
            }
            else if (Util.EmptyOrNA(currentUserType))
            {
                userTypePicker.SelectedItem = AppResources.SelectUserType;
            }
            else
            {
                userTypePicker.SelectedItem = currentUserType;
            }

            SubscribeEditProduct();
            BuildRegisteredProductChips();
        }

        private void FillUserTypeComboBox()
        {
            // The switch in DoUpdateAccount relies on this order, mapping SelectedIndex 0 to 6
            // onto fixed English type names. Reordering or inserting entries here changes what is
            // sent to the server.
            userTypePicker.ComboBoxSource = new List<string>
            {
                AppResources.UserTypeHomeUser,
                AppResources.UserTypeClubMember,
                AppResources.UserTypeCoach,
                AppResources.UserTypeTrainer,
                AppResources.UserTypePractitioner,
                AppResources.UserTypeBusiness,
                AppResources.UserTypeNotSpecified
            };
        }

        protected override void OnAppearing()
        {
            // The navigation bar color is set before the base handler runs.
            SetNavigationBarColorWhite();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
        }

        private async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage(11));
        }

        private async void OnSaveAccountButtonClicked(object sender, EventArgs e)
        {
            // Connectivity is checked before the confirmation prompt, so an offline user sees no
            // prompt. The loading mask wraps only the update call, after the user confirms.
            if (await IsConnectInternet())
            {
                if (await this.DisplayAlert(AppResources.AccountEdit, $"{AppResources.AccountUpdate}?", "OK", "Cancel"))
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.None);

                    await DoUpdateAccount();

                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        private async void OnSavePasswordButtonClicked(object sender, EventArgs e)
        {
            // Analytics is recorded as soon as the user confirms, even if the password checks in
            // DoResetPassword then fail.
            if (await this.DisplayAlert(AppResources.AccountEdit, $"{AppResources.PasswordUpdate}?", "OK", "Cancel"))
            {
                await AnalyticsAppTrackingAsync("OnEditAccount_UpdatePW", "Account", "EditAccount", "EditAccount", "ClickUpdatePassword", "EditAccount", "ClickUpdatePassword", "ClickUpdatePassword");

                UserDialogs.Instance.ShowLoading("", MaskType.None);
                await DoResetPassword();
                UserDialogs.Instance.HideLoading();
            }
        }

        private async void OnProductNameEntry_Tapped(object sender, EventArgs e)
        {
            // Only taps raised by an ImageEntry open the product page; other senders are ignored.
            if (sender is ImageEntry)
            {
                await Navigation.PushAsync(new RegisterProductPage(false, 10));
            }
        }

        private async void OnEditProductButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterProductPage(false, 10));
        }

        private async void OnEditProductChip_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterProductPage(false, 10));
        }

        private void SubscribeEditProduct()
        {
            // Removing any earlier subscription first keeps a single handler registered. One
            // "_EditProduct_" message then refreshes the chips once, not once per subscription.
            MessagingCenter.Unsubscribe<RegisterProductPage, string>(this, "_EditProduct_");

            MessagingCenter.Subscribe<RegisterProductPage, string>
                (this, "_EditProduct_", (sender, arg) =>
                {
                    ShowRegisteredProductChips();
                });
        }

        /// <summary>
        /// Returns true only when both the full name and the user ID contain non-whitespace text.
        /// </summary>
        private bool AreUserDetailsValid(UserInfo user)
        {
            return !string.IsNullOrWhiteSpace(user.NameFull) && !string.IsNullOrWhiteSpace(user.UserID);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows its alert and returns false.
        /// All three fields must be non-blank, each must pass Util.IsValidPassword, and the new and
        /// confirmation entries must match exactly, case included. A blank current or new password
        /// shows the same message. A format failure moves focus to the offending entry, and a
        /// mismatch focuses the new password entry. For example, "Secret9!" and "secret9!" fail the
        /// final comparison even if both pass the format check.
        /// </summary>
        private async Task<bool> ValidatePasswordAsync()
        {
            bool isValid = true;

            var currentPassword = currentPasswordEntry.Text;
            var password = passwordEntry.Text;
            var confirmedPassword = confirmPasswordEntry.Text;

            if (string.IsNullOrWhiteSpace(currentPassword))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorRequirePassword, AppResources.MessageGotIt);
                return false;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorRequirePassword, AppResources.MessageGotIt);
                return false;
            }

            if (string.IsNullOrWhiteSpace(confirmedPassword))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorRequiredConfirmPassword, AppResources.MessageGotIt);
                return false;
            }

            if (!Util.IsValidPassword(currentPassword))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorInvalidPW, AppResources.MessageGotIt);
                currentPasswordEntry.Focus();
                return false;
            }

            if (!Util.IsValidPassword(password))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.PasswordHint, AppResources.MessageGotIt);
                passwordEntry.Focus();
                return false;
            }

            if (!Util.IsValidPassword(confirmedPassword))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.PasswordHint, AppResources.MessageGotIt);
                confirmPasswordEntry.Focus();
                return false;
            }

            if (isValid)
            {
                isValid = Util.IsSameStringCaseSensitive(password, confirmedPassword);
                if (!isValid)
                {
                    await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorConfirmPasswordNotMatch, AppResources.MessageGotIt);
                    passwordEntry.Focus();
                    return false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Validates only the email and the user type; the name is not checked here. The email must
        /// be non-blank and its trimmed text must pass the syntax check. The picker must have a
        /// selection, since a SelectedIndex of -1 means none is chosen.
        /// </summary>
        private async Task<bool> AreValidRequiredFields()
        {
            if (string.IsNullOrWhiteSpace(emailEntry.Text))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorRequireEmail, AppResources.MessageGotIt);
                return false;
            }

            if (!Util.IsValidEmailAddressSyntax(emailEntry.Text.Trim()))
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorInvalidEmailFormat, AppResources.MessageGotIt);
                return false;
            }

            if (userTypePicker.SelectedIndex < 0)
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorRequireUserType, AppResources.MessageGotIt);
                return false;
            }

            return true;
        }

        private async Task DoUpdateAccount()
        {
            bool isValid = await AreValidRequiredFields();
            if (!isValid)
            {
                return;
            }

            // The name is trimmed, the email is trimmed and lowercased, and the user ID comes from
            // stored preferences. AppFrom is "Mobile" or "Web" depending on AppDevice.IsMobileApp.
            UserInfo user = new UserInfo
            {
                NameFull = nameEntry.Text.Trim(),
                Email = emailEntry.Text.Trim().ToLower(),
                UserID = LocalPref.GetUserID().ToLower(),
                AppLanguage = LocalPref.LanguageCode,
                AppFrom = AppDevice.IsMobileApp ? "Mobile" : "Web"
            };

            string userType;
            // Maps the picker position, not its localized text, to the server's type name. Index 2
            // sends "Coach" whatever language the list is shown in, and index 6 or any other value
            // falls to "Not Specified".
            switch (userTypePicker.SelectedIndex)
            {
                case 0: userType = "Home User"; break;
                case 1: userType = "Club Member"; break;
                case 2: userType = "Coach"; break;
                case 3: userType = "Trainer"; break;
                case 4: userType = "Practitioner"; break;
                case 5: userType = "Business"; break;
                default: userType = "Not Specified"; break;
            }

            user.UserType = userType;
            if (Util.EmptyOrNA(user.UserType))
            {
                user.UserType = "Not Specified";
            }

            // Location and device details are copied from the shared TrackingInfo only when it
            // exists. The new email and user type are written back into it so later tracking
            // reports the updated values.
            TrackingInfo ti = HoldMe.At.TrackingInfo;
            if (ti != null)
            {
                user.Country = ti.Country;
                user.Region = ti.Region;
                user.City = ti.City;
                user.DevicePlatform = ti.DevicePlatform;
                user.DeviceIdiom = ti.DeviceIdiom;
                user.AppVersion = ti.AppVersion;
                user.OSVersion = ti.OSVersion;

                HoldMe.At.TrackingInfo.UserEmail = user.Email;
                HoldMe.At.TrackingInfo.UserType = user.UserType;
            }

            if (isValid)
            {
                // A non-null response counts as success. The stored user ID is replaced by the
                // lowercased email, and the user type and access token come from the response
                // rather than from the form.
                UserInfoResponse resp = await RestApi.Instance.RegisterUserAsync(user, false);
                if (resp != null)
                {
                    LocalPref.SetIsLoggedIn(true);
                    LocalPref.SetUserID(user.Email.ToLower());
                    LocalPref.UserEmail = user.Email.ToLower();
                    LocalPref.FullName = user.NameFull;
                    LocalPref.SetUserType(resp.UserType);
                    LocalPref.SetAccessToken(resp.AccessToken);

                    await AnalyticsAppTrackingAsync("OnEditAccount_Update", "Account", "EditAccount", "EditAccount", "ClickUpdateAccount", "EditAccount", "ClickUpdateAccount", "ClickUpdateAccount");

                    // Subscribers to "_EditAccount_" are notified with an empty payload after
                    // local preferences are updated, so any that read LocalPref see the new
                    // values.
                    MessagingCenter.Send<EditAccountPage, string>(this, "_EditAccount_", string.Empty);

                    await this.DisplayAlert(AppResources.AccountEdit, AppResources.MessageSucceeded, "OK");
                }
                else
                {
                    await this.DisplayAlert(AppResources.AccountEdit, AppResources.AccountEditFailed, "OK");
                }
            }
            else
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorSignupRequiredFields, "OK");
            }
        }

        /// <summary>
        /// Password change makes two calls that share one UserInfo. The Password set in the
        /// initializer is replaced before any request is sent: first by the DES-encrypted current
        /// password for LoginAsync, then by the encrypted new password for UpdatePasswordAsync.
        /// That second call happens only if login returns a response.
        /// </summary>
        private async Task DoResetPassword()
        {
            if (!await ValidatePasswordAsync())
            {
                return;
            }

            UserInfo user = new UserInfo
            {
                UserID = LocalPref.GetUserID(),
                Password = passwordEntry.Text.Trim(),
                TempPassword = "NA",
                AppLanguage = LocalPref.LanguageCode,
                AppFrom = AppDevice.IsMobileApp ? "Mobile" : "Web"
            };

            TrackingInfo ti = HoldMe.At.TrackingInfo;
            if (ti != null)
            {
                user.Country = ti.Country;
                user.Region = ti.Region;
                user.City = ti.City;
                user.DevicePlatform = ti.DevicePlatform;
                user.DeviceIdiom = ti.DeviceIdiom;
                user.AppVersion = ti.AppVersion;
                user.OSVersion = ti.OSVersion;
            }

            user.Password = FileCryptor.GetInstance.EncryptDES(currentPasswordEntry.Text.Trim()); // before encrypt enter string

            // Step1 : To get access token with current password
            var resp = await RestApi.Instance.LoginAsync(user);
            if (resp != null)
            {
                user.Password = FileCryptor.GetInstance.EncryptDES(passwordEntry.Text.Trim());

                // Step2 : To update password with access token
                HttpResponseMessage respUpdPassword = await RestApi.Instance.UpdatePasswordAsync(user);

                // Only HTTP 200 counts as success. Any other status, or a null response, shows the
                // failure alert and leaves the current session in place.
                if (respUpdPassword != null && respUpdPassword.StatusCode == HttpStatusCode.OK)
                {
                    await this.DisplayAlert(AppResources.ResetPassword, AppResources.ResetPasswordOK, "OK");

                    // After success the local session is cleared, so the user must sign in again
                    // with the new password.
                    LocalPref.SetIsLoggedIn(false);
                    LocalPref.SetAccessToken(string.Empty);

                    // Inserting LoginPage before the current root and then popping to root leaves
                    // LoginPage as the only page on the stack.
                    if (Navigation.NavigationStack.FirstOrDefault() != null)
                    {
                        Navigation.InsertPageBefore(new LoginPage(11), Navigation.NavigationStack.First());
                        await Navigation.PopToRootAsync();
                    }
                }
                else
                {
                    await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorResetPasswordFailed, "OK");
                }
            }
            else
            {
                await this.DisplayAlert(AppResources.AccountEdit, AppResources.ErrorResetPasswordFailed, "OK");
            }
        }

        /// <summary>
        /// Adds the heading label and the "..." edit chip to editMyProductsStackContent, then fills
        /// _productChipsFlexLayout with one chip per product.
        /// </summary>
        private async Task BuildRegisteredProductChips()
        {
            _productChipsFlexLayout.Children.Clear();

            // The negative bottom margin pulls the following content up by 15 units, tightening
            // the gap below the heading and the edit chip.
            Thickness margin = new Thickness(10, 10, 0, -15);
            const double borderWidth = 1;
            const double cornerRadius = 20;

            Label label = new Label
            {
                Margin = margin,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                Text = AppResources.RegisteredMyProducts,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            var editChip = new SfChip
            {
                Text = "...",
                TextColor = Color.Black,

                Margin = margin,
                CornerRadius = new Thickness(cornerRadius),
                BorderWidth = borderWidth,
                BorderColor = Color.GhostWhite,
                BackgroundColor = Color.GhostWhite,
                HorizontalOptions = LayoutOptions.End,

                ShowIcon = true,
                ImageAlignment = Alignment.Start,
                ImageSource = ImageSource.FromFile("outline_create_black_36pt.png"),
            };
            // Tapping the chip opens RegisterProductPage, the same page reached through the edit
            // button and the product entry.
            editChip.Clicked += OnEditProductChip_Clicked;

            editMyProductsStackContent.Children.Add(label);
            editMyProductsStackContent.Children.Add(editChip);

            await ShowRegisteredProductChips();
        }

        /// <summary>
        /// Clears the existing chips, then fetches the user record through HoldMe.At. If a response
        /// comes back, it adds a chip for each entry of the shared
        /// UserRegisteredProductsCollection. A null response, or a null or empty list, leaves the
        /// layout empty.
        /// </summary>
        private async Task ShowRegisteredProductChips()
        {
            _productChipsFlexLayout.Children.Clear();

            var resp = await HoldMe.At.GetUserByUserIdAsync();
            if (resp != null)
            {
                List<string> products = HoldMe.At.UserRegisteredProductsCollection;
                if (products != null && products.Count > 0)
                {
                    foreach (var product in products)
                    {
                        // Entries equal to "Skip", in any letter case, get no chip.
                        if (!Util.IsSameStringIgnoreCase(product, "Skip"))
                        {
                            _productChipsFlexLayout.Children.Add(new Controls.ProductChip(product));
                        }
                    }
                }
            }
        }
    }
}

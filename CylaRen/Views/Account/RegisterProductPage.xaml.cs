/*
 * Lets a signed-in user attach product names and serial numbers to their account and remove them,
 * showing the current list as removable chips. The Register button runs connectivity, selection
 * and confirmation checks, then calls DoRegisterProduct, which posts to RestApi and, on success,
 * rebuilds the chips through RefreshCurrentProductChips. Tapping a chip runs DoRemoveProduct after
 * a confirmation. With isToNextPage set, the page is a sign-up step: a hidden Next button appears
 * after a successful registration and leads on to ValidateEmailPage, while a successful removal
 * pushes LegalPage.
 */
using Acr.UserDialogs;
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ref Syncfusion ComboBox control
// https://help.syncfusion.com/xamarin/combobox/getting-started

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterProductPage : ContentPageBase
    {
        /// <summary>
        /// Set once by the constructor; it decides whether the Next button exists and whether
        /// register and remove continue the sign-up flow.
        /// </summary>
        private bool _isToNextPage;

        /// <summary>
        /// Stays null unless _isToNextPage is true, so every use of it is guarded by that flag.
        /// </summary>
        private ActionButton _buttonNext;

        public RegisterProductPage(bool isToNextPage = false, int backButtonStyle = 10)
        {
            InitializeComponent();

            // Must be assigned before InitMe runs, because AddButtons reads it to decide whether
            // to build the Next button.
            _isToNextPage = isToNextPage;
            this.BackButtonStyle = backButtonStyle;

            // Stores this instance in the shared HoldMe holder so other code can reach the live
            // page.
            HoldMe.At.RegisterProductPage = this;
            InitMe();
        }

        private void InitMe()
        {
            if (AppDevice.IsiOS)
            {
                // Android gets a 50-unit top margin on the main frame and iOS gets none.
                mainFrame.Margin = 0;
            }
            else if (AppDevice.IsAndroid)
            {
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            // Starts the chip refresh without waiting for it, so the button setup below runs
            // before the user lookup finishes.
            RefreshCurrentProductChips();
            AddButtons();
        }

        protected override void OnAppearing()
        {
            SetNavigationBarColorWhite();

            base.OnAppearing();
        }

        /// <summary>
        /// Empty override that does not call base.OnDisappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
        }

        private async void OnRegisterButtonClicked(object sender, EventArgs e)
        {
            // The checks run in order: connectivity, then a non-empty selection, then user
            // confirmation; if the connectivity check fails, nothing further happens here.
            if (await IsConnectInternet())
            {
                if (IsSelectProduct())
                {
                    if (await DisplayAlert(AppResources.RegisterQuarano, AppResources.RegisterProduct + "?", "OK", "Cancel"))
                    {
                        // The loading dialog is disposed when the using block ends, as well as
                        // being hidden explicitly after the request.
                        using (UserDialogs.Instance.Loading("..."))
                        {
                            await DoRegisterProduct();
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.RegisterQuarano, AppResources.AskSelectProduct, "Got It!");
                }
            }
        }

        private async void OnProductChip_Clicked(object sender, EventArgs e)
        {
            var chip = sender as SfChip;
            if (chip != null)
            {
                // The chip's visible text is used as the product name to remove, so it must match
                // the name the server stored.
                var productName = chip.Text;

                if (productName.NotEmptyNotNA())
                {
                    if (await DisplayAlert(AppResources.RegisterQuarano, AppResources.RemoveProduct + "?", "OK", "Cancel"))
                    {
                        using (UserDialogs.Instance.Loading("..."))
                        {
                            await DoRemoveProduct(productName);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
            }
        }

        private async void OnNextButton_Clicked(object sender, EventArgs e)
        {
            if (_isToNextPage)
            {
                // Only an ActionButtonFlat sender registers the current selection before
                // navigating; any other sender goes straight to the next page.
                if (sender is ActionButtonFlat)
                {
                    await DoRegisterProduct();
                }

                await Navigation.PushAsync(new ValidateEmailPage(11));
            }
        }

        private bool IsSelectProduct()
        {
            bool isSelected = false;

            // A selected item that is not a string counts as no selection, because the as cast
            // yields null.
            if (!string.IsNullOrEmpty(productPicker.SelectedItem as string))
            {
                isSelected = true;
            }

            return isSelected;
        }

        private async Task DoRegisterProduct(bool isSkipRegister = false)
        {
            var userId = LocalPref.GetUserID();
            if (userId.NotEmptyNotNA())
            {
                var product = productPicker.SelectedItem as string;
                var sn = serialNumberEntry.Text;

                // Picker placeholder entries are not real products and are sent as "NA"; for
                // example, choosing the SelectProductModel prompt sends ProductName "NA".
                if (product.IsSameStringIgnoreCase(AppResources.SelectQuaranoModel) ||
                    product.IsSameStringIgnoreCase(AppResources.MessageIdontKnow) ||
                    product.IsSameStringIgnoreCase(AppResources.SelectProductModel))
                {
                    product = "NA";
                }

                if (product.EmptyOrNA())
                {
                    product = "NA";
                }

                // An empty or "NA" serial number is sent as an empty string rather than "NA".
                if (sn.EmptyOrNA())
                {
                    sn = "";
                }

                var user = new UserInfo
                {
                    UserID = userId,
                    ProductName = product,
                    ProductSN = sn,
                    IsCompleteSignUp = true
                };

                HttpResponseMessage resp = await RestApi.Instance.RegisterProductAsync(user);

                // A null response and any non-success status both lead to the failure alert.
                if (resp != null && resp.IsSuccessStatusCode)
                {
                    // Update Register Product ChipsPanel
                    RefreshCurrentProductChips();

                    // Clear SN Entry
                    serialNumberEntry.Text = string.Empty;

                    if (_isToNextPage)
                    {
                        // The Next button is revealed only after the first successful
                        // registration; the _isToNextPage check also keeps this away from the null
                        // field.
                        _buttonNext.IsVisible = true;
                    }

                    // isSkipRegister only chooses which analytics event is logged; the request
                    // sent is the same either way.
                    if (isSkipRegister)
                    {
                        await AnalyticsAppTrackingAsync("OnRegisterProducts_Skip", "Account", "RegisterProducts", "RegisterProducts", "ClickSkip", "Legal_TOS", "ClickSkip", "ClickSkip");
                    }
                    else
                    {
                        await AnalyticsAppTrackingAsync("OnRegisterProducts_Register", "Account", "RegisterProducts", "RegisterProducts", "ClickRegister", "RegisterProducts", "ClickRegister", "ClickRegister");
                    }

                    UserDialogs.Instance.Toast(AppResources.MessageSucceeded);
                }
                else
                {
                    await DisplayAlert(AppResources.RegisterQuarano, AppResources.RegisterProductFailed, "OK");
                }
            }
            else
            {
                await DisplayAlert(AppResources.RegisterQuarano, AppResources.AskPleaseSignIn, "OK");
            }
        }


        private async Task DoRemoveProduct(string productName)
        {
            var userId = LocalPref.GetUserID();
            // This branch also handles an empty or "NA" product name, not only a missing user ID,
            // and both show the sign-in prompt.
            if (userId.NotEmptyNotNA() && productName.NotEmptyNotNA())
            {
                var user = new UserInfo
                {
                    UserID = userId,
                    ProductName = productName.Trim()
                };

                HttpResponseMessage resp = await RestApi.Instance.RemoveProductAsync(user);

                if (resp != null && resp.IsSuccessStatusCode)
                {
                    // Clears the locally stored product name after any successful removal,
                    // whichever product was removed.
                    LocalPref.SetProductName(string.Empty);

                    // Update Register Product ChipsPanel
                    RefreshCurrentProductChips();

                    await AnalyticsAppTrackingAsync("OnRegisterProducts_Remove", "Account", "RegisterProducts", "RegisterProducts", "ClickRemove", "RegisterProducts", "ClickRemove", "ClickRemove");

                    UserDialogs.Instance.Toast(AppResources.MessageSucceeded);

                    if (_isToNextPage)
                    {
                        // In sign-up mode a successful removal moves on to LegalPage.
                        await Navigation.PushAsync(new LegalPage(true, backButtonStyle: 10));
                    }
                }
                else
                {
                    // Removal failure reuses the registration-failed message.
                    await DisplayAlert(AppResources.RegisterQuarano, AppResources.RegisterProductFailed, "OK");
                }
            }
            else
            {
                await DisplayAlert(AppResources.RegisterQuarano, AppResources.AskPleaseSignIn, "OK");
            }
        }

        /// <summary>
        /// Runs as async void, so callers continue before the chips are rebuilt; the layout is
        /// cleared and repopulated once the user lookup completes, so overlapping refreshes do
        /// not add the chips twice. If the user is null or has no products, the panel stays empty.
        /// </summary>
        private async void RefreshCurrentProductChips()
        {
            bool isHavingProducts = false;

            var user = await HoldMe.At.GetUserByUserIdAsync();
            // The panel is cleared only after the user lookup has been awaited, so existing chips
            // stay on screen until the new data arrives.
            _productChipsFlexLayout.Children.Clear();
            if (user != null)
            {
                List<string> productList = HoldMe.At.UserRegisteredProductsCollection;
                if (productList != null && productList.Count > 0)
                {
                    // Sends the "_EditProduct_" message with an empty payload only when the user
                    // has at least one product.
                    MessagingCenter.Send<RegisterProductPage, string>(this, "_EditProduct_", string.Empty);
                    isHavingProducts = true;

                    foreach (var productString in productList)
                    {
                        // Entries equal to "Skip", ignoring case, get no chip.
                        if (!productString.IsSameStringIgnoreCase("Skip"))
                        {
                            var productChip = MakeProductChip(productString);
                            _productChipsFlexLayout.Children.Add(productChip);
                        }
                    }
                }
            }

            if (isHavingProducts)
            {
                // Reads the property only to run its getter; the value is thrown away.
                _ = HoldMe.At.UserRegisteredProducts;
            }
        }

        private SfChip MakeProductChip(string productName)
        {
            ProductChip productChip = new ProductChip(productName)
            {
                ShowIcon = true,
                ShowCloseButton = true,
                CloseButtonColor = Constants.AppColorPrimary,
                ImageAlignment = Alignment.Top
            };

            // The chip's Clicked event leads to the remove confirmation, so each chip works as a
            // delete control.
            productChip.Clicked += OnProductChip_Clicked;

            return productChip;
        }
        
        private void AddButtons()
        {
            if (_isToNextPage)
            {
                // The Next button is built only in sign-up mode, starts hidden, and is added after
                // the existing children of mainStackContent.
                _buttonNext = new ActionButton(AppResources.Next)
                {
                    Margin = new Thickness(0, 20, 0, 20)
                };
                _buttonNext.Clicked += OnNextButton_Clicked;
                _buttonNext.IsVisible = false;
                mainStackContent.Children.Add(_buttonNext);
            }
         }
    }
}

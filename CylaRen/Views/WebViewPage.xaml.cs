/*
 * Hosts a web view in one of two modes. The URL constructor sets the title, optionally builds a
 * back, reload and forward bar tied to the web view's history, and loads the address. The asset
 * constructor locks the device to landscape and points the web view at the asset's video URL. Both
 * constructors share Init for platform margins, and leaving the page locks the orientation back to
 * portrait.
 */
using System;
using System.Threading.Tasks;

using CylaRen.Controls;
using CylaRen.Models;
using CylaRen.Services;

using CylaRen.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace CylaRen.Views
{
    public partial class WebViewPage : ContentPageBase
    {
        #region Constructor
        /// <summary>
        /// The navigation bar starts hidden and is shown only when hasNavigation is true. An empty
        /// or NA url leaves the web view without a source and sends no analytics event.
        /// </summary>
        public WebViewPage(string title, string url, int backButtonStyle = 10, bool hasNavigation = true)
        {
            InitializeComponent();
            Title = title;
            BackButtonStyle = backButtonStyle;
            navigationControlBar.IsVisible = false;

            if (hasNavigation)
            {
                BuildNavigationButtons();
            }
            Init();

            if (Util.NotEmptyNotNA(url))
            {
                webView.Source = url;
                Telemetry.AnalyticsTrackEvent("Page-WebView - " + title);
            }
        }

        /// <summary>
        /// The title comes from the asset's video name inside PlayVideo. A null asset still locks
        /// landscape but loads nothing and leaves the title unset.
        /// </summary>
        public WebViewPage(AssetInfo assetInfo, int backButtonStyle = 10)
        {
            InitializeComponent();
            BackButtonStyle = backButtonStyle;
            navigationControlBar.IsVisible = false;
            Init();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
            PlayVideo(assetInfo);
        }

        private void Init()
        {
            if (AppDevice.IsiOS)
            {
                mainFrame.Margin = 0;
            }
            else if (AppDevice.IsAndroid)
            {
                // Android gets a 50-unit top margin while iOS gets none, the same split used on
                // the PDF page.
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetNavigationBarColorWhite();
        }
        /// <summary>
        /// Portrait is locked on every disappearance, including URL pages that never locked
        /// landscape.
        /// </summary>
        protected override void OnDisappearing()
        {
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
        }
        #endregion

        #region Event Handlers
        async void OnHomeToobarItem_Clicked(object sender, EventArgs e)
        {
            if (LocalPref.GetIsLoggedIn())
            {
                await Navigation.PushAsync(new MainPage());
            }
            else
            {
                await Navigation.PushAsync(new MainPage());
            }
        }

        /// <summary>
        /// Back walks the web view's own history first. The page is popped only when there is
        /// nothing left to go back to.
        /// </summary>
        async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (webView.CanGoBack)
            {
                webView.GoBack();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// With no forward history the click does nothing.
        /// </summary>
        void OnForwardButtonClicked(object sender, EventArgs e)
        {
            if (webView.CanGoForward)
            {
                webView.GoForward();
            }
        }
        void OnReloadButtonClicked(object sender, EventArgs e)
        {
            webView.Reload();
        }
        #endregion

        #region Methods
        /// <summary>
        /// All bar buttons share the same 60 by 30 size and negative padding; only the icon and
        /// horizontal placement differ.
        /// </summary>
        ActionButtonIconClear MakeButton(string imageName, LayoutOptions layoutOptions)
        {
            return new ActionButtonIconClear(imageName, PPImageAlignment.Center)
            {
                Padding = new Thickness(-10),
                HeightRequest = 30,
                WidthRequest = 60,
                HorizontalOptions = layoutOptions
            };
        }

        void BuildNavigationButtons()
        {
            navigationControlBar.IsVisible = true;

            ActionButtonIconClear backButton = MakeButton("arrow_back_24pt.png", LayoutOptions.StartAndExpand);
            backButton.Clicked += OnBackButtonClicked;

            ActionButtonIconClear forwardButton = MakeButton("arrow_forward_24pt.png", LayoutOptions.EndAndExpand);
            forwardButton.Clicked += OnForwardButtonClicked;

            ActionButtonIconClear reloadButton = MakeButton("baseline_refresh_black_24pt.png", LayoutOptions.Center);
            reloadButton.Clicked += OnReloadButtonClicked;

            navigationControlBar.Margin = new Thickness(0, -5, 0, 20);

            // Children are added in back, reload, forward order. With StartAndExpand and
            // EndAndExpand the outer buttons move to the edges, and reload sits between them.
            navigationControlBar.Children.Add(backButton);
            navigationControlBar.Children.Add(reloadButton);
            navigationControlBar.Children.Add(forwardButton);

        }

        /// <summary>
        /// Sets the title and source from the asset, then awaits the video analytics event; a null
        /// asset does nothing.
        /// </summary>
        async Task PlayVideo(AssetInfo assetInfo)
        {
            if(assetInfo != null)
            {
                Title = assetInfo.VideoName;

                webView.Source = assetInfo.VideoUrl;

                await Telemetry.AnalyticsTrackEventVideo("WebViewPage", assetInfo);
            }
        }
        #endregion
    }
}

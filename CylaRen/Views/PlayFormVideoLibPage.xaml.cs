/*
 * Plays one asset's video in the page's video player and records how far the user watched it, for
 * view-count tracking. The constructor builds the player source and fills the shared view record,
 * whose position and length are then refreshed by the player's status events. OnAppearing keeps
 * the screen awake and constrains rotation, and OnDisappearing reverses that. It then stops and
 * detaches the player, sends refresh messages and reports the view only when it lasted longer than
 * the configured threshold.
 */
using FormsVideoLibrary;
using CylaRen.Helpers;
using CylaRen.Models;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayFormVideoLibPage : ContentPageBase
    {
        private bool _isShowedLoading = false;
        /// <summary>
        /// Set once in the constructor and read in OnDisappearing to decide whether the Android
        /// home page refresh message is sent.
        /// </summary>
        private readonly bool _isRefreshHomePage;

        private UserVideoInfo _userVideoInfo;
        private AssetInfo _assetInfo;

        public PlayFormVideoLibPage(AssetInfo assetInfo, bool isRefreshHomePage = false, int backButtonStyle = 10)
        {
            InitializeComponent();

            // On iOS tablets the caller's back button style is replaced by 11, whatever was passed
            // in.
            if (AppDevice.IsiOS)
            {
                if (AppDevice.IsTablet)
                {
                    // ios look only backbutton
                    backButtonStyle = 11;
                }
            }

            _isRefreshHomePage = isRefreshHomePage;

            BackButtonStyle = backButtonStyle;

            NavigationPage.SetHasBackButton(this, true);

            _assetInfo = assetInfo;

            // Let's Start Play....
            PlayVideo(assetInfo);
        }

        protected override void OnAppearing()
        {
            SetNavigationBarColorWhite();

            HoldMe.At.EnableOneSignalPushNotificationLandingPage(false);

            // Prevent screen from auto locking.
            DeviceDisplay.KeepScreenOn = true;

            // Let's disable the screen orientation to prevent of screen orientation rotation when view video.
            if (AppDevice.IsPhone)
            {
                CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            }

            if (AppDevice.IsTablet)
            {
                // Detached again in OnDisappearing, so repeated appearances do not stack handlers.
                CrossDeviceOrientation.Current.OrientationChanged += OnCurrentOrientationChanged;

                // A tablet in plain portrait is locked to PortraitFlipped; the handler below
                // unlocks rotation once the device reports Landscape or PortraitFlipped.
                if (CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.Portrait)
                {
                    CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.PortraitFlipped);
                }
            }
        }

        private void OnCurrentOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (AppDevice.IsTablet)
            {
                if (CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.Landscape ||
                    CrossDeviceOrientation.Current.CurrentOrientation == DeviceOrientations.PortraitFlipped)
                {
                    CrossDeviceOrientation.Current.UnlockOrientation();
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SetNavigationBarColorWhite();

            DeviceDisplay.KeepScreenOn = false;

            if (AppDevice.IsTablet)
            {
                CrossDeviceOrientation.Current.OrientationChanged -= OnCurrentOrientationChanged;
            }

            // Stopping also removes the status handler, so the duration read by DoTracking stays
            // at the last value it set.
            StopVideo();

            // Notice to reload home page on android.
            if (_isRefreshHomePage && AppDevice.IsAndroid)
            {
                // Sent only when the page was opened with isRefreshHomePage and the app runs on
                // Android.
                MessagingCenter.Send(this, "_refreshhomepage_", true);
            }

            DoTracking();

            // Load SnapShot page again
            if (_assetInfo != null && Util.IsSameStringIgnoreCase(_assetInfo.CategoryID, "HomeUser"))
            {
                MessagingCenter.Send(this, "_refreshSnapshotData_", true);
            }
        }

        private void StopVideo()
        {
            if (_videoPlayer != null)
            {
                _videoPlayer.Stop();
                _videoPlayer.UpdateStatus -= OnVideoPlayer_UpdateStatus;
            }
        }

        private void DoTracking()
        {
            // Five seconds is the fallback threshold when no app info is held. For example, if
            // PageViewedDuration is 10, a view at 12.3 seconds is reported and one at 8 seconds is
            // not.
            int seconds = 5;
            Models.AppInfo appInfo = HoldMe.At.PPAppInfo;
            if (appInfo != null)
            {
                seconds = appInfo.PageViewedDuration;
            }

            // The comparison is strictly greater, and nothing is reported if playback never
            // reached the Playing status.
            if (_userVideoInfo != null && _userVideoInfo.ViewDuration > seconds)
            {
                UpdateViewCountAndViewDurationVideoAsync(_userVideoInfo, _assetInfo);
            }
        }

        private void PlayVideo(AssetInfo assetInfo)
        {
            if (assetInfo != null && Util.NotEmptyNotNA(assetInfo.VideoUrl))
            {
                string normalizedUrl = assetInfo.VideoUrl;

                // Only manifest URLs get a format suffix, chosen by platform; on other platforms
                // the URL is kept unchanged. The result is stored only in the tracking record.
                if (normalizedUrl.Contains("manifest"))
                {
                    if (AppDevice.IsiOS)
                    {
                        // iOS uses HLS
                        normalizedUrl += "(format=m3u8-aapl).m3u8";
                    }
                    else if (AppDevice.IsAndroid)
                    {
                        // Android uses Dash
                        normalizedUrl += "(format=mpd-time-csf).mpd";
                    }
                }

                UriVideoSource uriVideoSource = new UriVideoSource();
                uriVideoSource.Uri = assetInfo.DownloadUrl; // This is beginning Play....
                uriVideoSource.VideoID = assetInfo.VideoID;
                uriVideoSource.VideoName = assetInfo.VideoName;
                _videoPlayer.Source = uriVideoSource;

                // The view record is the shared instance held by HoldMe.At. It is filled only
                // while this page has none, which happens once since PlayVideo runs only from the
                // constructor.
                if (_userVideoInfo == null)
                {
                    _userVideoInfo = HoldMe.At.UserViewVideoInfo;
                    _userVideoInfo.UserEmail = LocalPref.GetUserID();
                    _userVideoInfo.UserType = HoldMe.At.GetUserInfoResponse()?.UserType;
                    _userVideoInfo.CategoryID = assetInfo.CategoryID;
                    _userVideoInfo.VideoID = assetInfo.VideoID;
                    _userVideoInfo.VideoName = assetInfo.VideoName;
                    _userVideoInfo.VideoUrl = normalizedUrl;
                }

                // On Video Process...
                _videoPlayer.UpdateStatus += OnVideoPlayer_UpdateStatus;
            }
        }

        private void OnVideoPlayer_UpdateStatus(object sender, EventArgs e)
        {
            try
            {
                if (sender is FormsVideoLibrary.VideoPlayer videoPlayer)
                {
                    // The flag is set on the first NotReady status. Later NotReady events skip
                    // this branch and fall through to the Playing check.
                    if (!_isShowedLoading && videoPlayer.Status == FormsVideoLibrary.VideoStatus.NotReady)
                    {
                        _isShowedLoading = true;
                    }
                    else if (videoPlayer.Status == FormsVideoLibrary.VideoStatus.Playing)
                    {
                        // ViewDuration holds the playback position in seconds at the latest
                        // Playing event, not accumulated watch time, while VideoLength is stored
                        // in minutes.
                        _userVideoInfo.ViewDuration = _videoPlayer.Position.TotalSeconds;
                        _userVideoInfo.VideoLength = _videoPlayer.Duration.TotalMinutes;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

/*
 * Plays one video asset on a landscape-locked page and records how far it was watched. The
 * constructor lays out the video view and starts PlayVideo. PlayVideo plays a manifest stream or
 * an .mp4 file, and opens a web page for YouTube links when the manifest stream fails. It then
 * fills a view record and subscribes to the view's property changes. That handler shows a loading
 * dialog and, while playing, copies position and duration into the record. OnDisappearing undoes
 * the screen settings, stops playback, sends refresh messages and passes the record on when enough
 * was watched.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CylaRen.Helpers;
using CylaRen.Models;
using Plugin.DeviceOrientation.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MediaManager;
using MediaManager.Library;


namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayVideoPage : ContentPageBase
	{
        /// <summary>
        /// Only ever set to true here, so the loading dialog is shown at most once per page
        /// instance.
        /// </summary>
        private bool _isShowedLoading = false;
        private readonly bool _isRefreshHomePage = false;
        /// <summary>
        /// Filled by PlayVideo, updated while playing and read by DoTracking; it stays null when
        /// the asset had no usable URL.
        /// </summary>
        private UserVideoInfo _userVideoInfo;
        private AssetInfo _assetInfo;
        
		public PlayVideoPage (AssetInfo assetInfo, bool isRefreshHomePage = false, int backButtonStyle = 10)
		{
            InitializeComponent ();

            // Android tablets always get style 11, whatever the caller passed.
            if (AppDevice.IsAndroid && AppDevice.IsTablet)
                backButtonStyle = 11;

            _isRefreshHomePage = isRefreshHomePage;
            BackButtonStyle = backButtonStyle;
            NavigationPage.SetHasBackButton(this, true);

            LayoutVideoView();

            _assetInfo = assetInfo;
            PlayVideo(assetInfo);
        }

        private void LayoutVideoView()
        {
            _videoView.AutoPlay = true;
            _videoView.ShowControls = true;

            if (AppDevice.IsiOS)
            {
                SetNavigationBarColorBlack();
                if (AppDevice.IsPhone)
                {
                    // Each known iPhone size gets its own negative margin; any other phone gets
                    // -45 on the top and sides and -25 at the bottom.
                    if(AppDevice.IsIPhone47)
                        _videoView.Margin = new Thickness(0, -35, 0, 0);
                    else if (AppDevice.IsIPhone55)
                        _videoView.Margin = new Thickness(0, -45, 0, 0);
                    else if(AppDevice.IsIPhone58)
                        _videoView.Margin = new Thickness(-44, -35, -44, -25);
                    else
                        _videoView.Margin = new Thickness(-45, -45, -45, -25);
                }
            }
        }

        protected override void OnAppearing()
        {
            SetNavigationBarColorWhite();
            HoldMe.At.EnableOneSignalPushNotificationLandingPage(false);

            // iOS and Android tablets end up with a black bar; all other devices keep the white
            // one set just above.
            if (AppDevice.IsiOS || (AppDevice.IsAndroid && AppDevice.IsTablet))
                SetNavigationBarColorBlack();

            DeviceDisplay.KeepScreenOn = true;
            // Tablets start locked to landscape, but the orientation handler unlocks rotation on
            // the first portrait or landscape change.
            Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);

            if (AppDevice.IsTablet)
                Plugin.DeviceOrientation.CrossDeviceOrientation.Current.OrientationChanged += OnCurrentOrientationChanged;
        }

        private void OnCurrentOrientationChanged(object sender, Plugin.DeviceOrientation.Abstractions.OrientationChangedEventArgs e)
        {
            if (AppDevice.IsTablet)
            {
                if (Plugin.DeviceOrientation.CrossDeviceOrientation.Current.CurrentOrientation == Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait
                    || Plugin.DeviceOrientation.CrossDeviceOrientation.Current.CurrentOrientation == Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Landscape)
                {
                    Plugin.DeviceOrientation.CrossDeviceOrientation.Current.UnlockOrientation();
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SetNavigationBarColorWhite();
            DeviceDisplay.KeepScreenOn = false;

            // Matches the tablet-only subscription in OnAppearing, so each appearing and
            // disappearing pair adds and removes the handler once.
            if (AppDevice.IsTablet)
                Plugin.DeviceOrientation.CrossDeviceOrientation.Current.OrientationChanged -= OnCurrentOrientationChanged;

            StopVideo();

            // The home page refresh is sent only on Android and only when the constructor was
            // asked for it.
            if (_isRefreshHomePage && AppDevice.IsAndroid)
                MessagingCenter.Send(this, "_refreshhomepage_", true);

            DoTracking();

            if (_assetInfo != null && Util.IsSameStringIgnoreCase(_assetInfo.CategoryID, "HomeUser"))
                MessagingCenter.Send(this, "_refreshSnapshotData_", true);
        }

        private async Task StopVideo()
        {
            await CrossMediaManager.Current.Stop();
            // Removes the handler added by PlayVideo, so later state changes no longer touch the
            // record or the dialog.
            CrossMediaManager.Current.ClearQueueOnPlay = true;
            _videoView.PropertyChanged -= OnVideoPlayer_PropertyChanged;
            // The handler no longer sees Playing, so a loading dialog still shown is hidden here.
            if (_isShowedLoading)
                UserDialogs.Instance.HideLoading();
        }

        private void DoTracking()
        {
            // Threshold in seconds, compared with the position in seconds. With the default of 5,
            // a record at 12.3 is passed on, while one at exactly 5 is not.
            var delayTime = 5;
            var appInfo = HoldMe.At.PPAppInfo;
            if (appInfo != null)
                delayTime = appInfo.PageViewedDuration;

            if (_userVideoInfo != null)
            {
                if (_userVideoInfo.ViewDuration > delayTime)
                    UpdateViewCountAndViewDurationVideoAsync(_userVideoInfo, _assetInfo);
            }
        }

        private async Task PlayVideo(AssetInfo assetInfo)
        {
            CrossMediaManager.Current.ClearQueueOnPlay = true;

            if (assetInfo != null && Util.NotEmptyNotNA(assetInfo.VideoUrl))
            {
                string normalizedUrl = assetInfo.VideoUrl;

                // For a manifest URL, a format suffix is appended, for example "…/manifest"
                // becomes "…/manifest(format=m3u8-aapl).m3u8" on iOS; other platforms keep the URL
                // unchanged.
                if (normalizedUrl.Contains("manifest"))
                {
                    if (AppDevice.IsiOS)
                        normalizedUrl += "(format=m3u8-aapl).m3u8";
                    else if (AppDevice.IsAndroid)
                        normalizedUrl += "(format=mpd-time-csf).mpd";

                    // Becomes false only when the extractor or Play throws; a null media item
                    // leaves it true and nothing plays.
                    bool isOk = true;
                    try
                    {
                        IMediaItem mediaItem = await CrossMediaManager.Current.Extractor.CreateMediaItem(normalizedUrl);
                        if (mediaItem != null)
                        {
                            if (AppDevice.IsiOS)
                               mediaItem.MediaType = MediaType.Hls;
                            else if (AppDevice.IsAndroid)
                               mediaItem.MediaType = MediaType.Dash;

                            await CrossMediaManager.Current.Play(mediaItem);
                        }
                    }
                    catch (Exception)
                    {
                        isOk = false;
                    }
                    finally
                    {
                        if (!isOk)
                        {
                            // This overwrites VideoUrl on the caller's AssetInfo with the YouTube
                            // URL.
                            assetInfo.VideoUrl = assetInfo.YouTubeUrl;
                            // The web page is opened only for YouTube links, otherwise nothing
                            // plays.
                            if (assetInfo.VideoUrl != null && (assetInfo.VideoUrl.Contains("youtu.be") || assetInfo.VideoUrl.Contains("youtube")))
                                await Navigation.PushAsync(new WebViewPage(assetInfo));
                        }
                    }
                }
                else if (Util.IsSameStringIgnoreCase(System.IO.Path.GetExtension(normalizedUrl), ".mp4"))
                {
                    // Matches only an .mp4 extension, in any case. URLs that neither contain
                    // "manifest" nor end in .mp4 play nothing, yet still get a view record and the
                    // handler below.
                    await CrossMediaManager.Current.Play(normalizedUrl);
                }

                // The record is filled once per page, and its URL includes any appended format
                // suffix.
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

                // Added after playback has started, so states reached before this line are not
                // seen.
                _videoView.PropertyChanged += OnVideoPlayer_PropertyChanged;
            }
        }

        private void OnVideoPlayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var view = sender as MediaManager.Forms.VideoView;
            if (view != null)
            {
                if (!_isShowedLoading)
                {
                    // Both Loading and Buffering raise the dialog, but only the first time either
                    // is seen.
                    if (view.State == MediaManager.Player.MediaPlayerState.Loading ||
                        view.State == MediaManager.Player.MediaPlayerState.Buffering)
                    {
                        _isShowedLoading = true;
                        UserDialogs.Instance.ShowLoading("...");
                    }
                }
                // Runs on every property change while Playing. With a position of 90 seconds in a
                // 3-minute video, ViewDuration becomes 90 and VideoLength becomes 3. ViewDuration
                // therefore holds the last position seen, not the total time watched.
                if (view.State == MediaManager.Player.MediaPlayerState.Playing)
                {
                    _userVideoInfo.ViewDuration = _videoView.Position.TotalSeconds;
                    _userVideoInfo.VideoLength = _videoView.Duration.TotalMinutes;
                    UserDialogs.Instance.HideLoading();
                }
            }
        }
    }
}

/*
 * Builds the app's home screen: a hero header, a Recommended strip and three filterable sections
 * (HomeUser, TVPs, CoachTrainer), each a horizontal card row with filter-tag chips and an optional
 * trainer picker. BuildHomePage fills the XAML stacks section by section, and database-update and
 * refresh messages clear and rebuild them. Per-section fields hold the raw and distinct asset
 * lists, rows, playlist icons and chip groups that later handlers read and replace. Taps read
 * their data back from control Tag values, open playlist or details pages and log analytics.
 * OneSignal notifications and in-app actions are routed to tabs, playlists or videos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using CylaRen.Controls;
using CylaRen.DB;
using CylaRen.Localize;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.Views.Account;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Multilingual;
using Syncfusion.XForms.ComboBox;
using ComboBoxEx = CylaRen.Controls.ComboBoxEx;
using Image = Xamarin.Forms.Image;
using SelectionChangedEventArgs = Syncfusion.XForms.ComboBox.SelectionChangedEventArgs;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPageBase
    {
        /// <summary>
        /// Raw asset lists per section, as last loaded from the store and with duplicates included.
        /// Tag filtering searches these lists. The trainer picker replaces them with the chosen
        /// trainer's assets, or with the whole category again when All is picked.
        /// </summary>
        private List<AssetInfo> _homeUserAssetInfoList;
        private List<AssetInfo> _coachTrainerAssetInfoList;
        private List<AssetInfo> _tvpAssetInfoList;
        /// <summary>
        /// Distinct lists keep the first asset for each VideoID from the matching raw list, in
        /// first-seen order. For example, raw VideoIDs A, B, A, C give A, B, C. They feed the rows,
        /// the MORE chip and the section playlist icon, and GoToPlaylist searches the HomeUser one.
        /// </summary>
        private List<AssetInfo> _homeUserDistinctAssetInfoList;
        private List<AssetInfo> _coachTrainerDistinctAssetInfoList;
        private List<AssetInfo> _tvpDistinctAssetInfoList;

        /// <summary>
        /// Row containers placed inside each section's horizontal ScrollView. Each is created on
        /// first build and then reused, so rebuilds, filters and the trainer picker clear its
        /// children instead of making a new stack.
        /// </summary>
        private StackLayout _stackContentRecommended;
        private StackLayout _stackContentHomeUser;
        private StackLayout _stackContentTVP;
        private StackLayout _stackContentCoachTrainer;

        /// <summary>
        /// Playlist icons in each section's title bar. Tag holds the section's PlaylistHeaderInfo
        /// and Tag2 holds the asset list the icon opens. Filters and the trainer picker rewrite
        /// both, so the icon follows whatever the row currently shows.
        /// </summary>
        private ImageEx _homeUserImagePlaylist;
        private ImageEx _tvpImagePlaylist;
        private ImageEx _coachTrainerImagePlaylist;

        /// <summary>
        /// Tag chip groups per section. OnSectionFilterTagChip_Clicked compares a rebuilt chip's
        /// Tag with these references to find its section, so the comparison only works while they
        /// point at the live group instances.
        /// </summary>
        private SfChipGroup _homeUserChipGroup;
        private SfChipGroup _tvpChipGroup;
        private SfChipGroup _coachTrainerChipGroup;

        /// <summary>
        /// This is the cap on chips shown per section row before the MORE chip. Sequenced slots
        /// also run from 1 to this value.
        /// </summary>
        private readonly int _maxInitialChips = 10;

        /// <summary>
        /// Background of the TVP and CoachTrainer section cards. The HomeUser card uses
        /// Constants.AppColorPrimary instead.
        /// </summary>
        private Color _categoryBackgroundColor = Color.FromHex("#F1F3F3");
        /// <summary>
        /// Default text and background of TVP and CoachTrainer tag chips. DeselectChip restores
        /// these two values to any chip that is not Gray, so they double as the "unselected" look.
        /// </summary>
        private readonly Color _categoryChipTextColor = Color.Black;
        private readonly Color _categoryFilterChipBackgroundColor = Color.GhostWhite;
        private readonly int _categoryFilterChipFontSize = 14;               

        private const string oneSignalAppID_Test_iOS = "YOUR_ONESIGNAL_TEST_IOS_APP_ID";
        private const string oneSignalAppID_Test_Android = "YOUR_ONESIGNAL_TEST_ANDROID_APP_ID";

        /// <summary>
        /// InitOneSignalPushNotificationService picks between these two IDs by platform.
        /// </summary>
        private const string oneSignalAppID_iOS = "YOUR_ONESIGNAL_IOS_APP_ID";
        private const string oneSignalAppID_Android = "YOUR_ONESIGNAL_ANDROID_APP_ID";


        /// <summary>
        /// These push-type tags select which analytics event a navigation logs and are compared
        /// case-sensitively.
        /// </summary>
        private const string _pushTypeInApp = "_inapppush";
        private const string _pushTypeNormal = "_normalpush";


        /// <summary>
        /// InitializeComponent has to run before Init, because Init sets margins and sources on
        /// XAML-named elements such as imageBackground, _gridMain, mainStackContent and the section
        /// stacks.
        /// </summary>
        public HomePage() : base()
        {
            InitializeComponent();
            Init();
        }        

        private void Init()
        {
            // The page hides its navigation bar and back button. Leaving it happens only through
            // the handlers below pushing other pages.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            SetNavigationBarColorWhite();
            SetBackgroundImageShared();            

            // These subscriptions are made once per page instance. The Unsubscribe branches are
            // the only way to remove them.
            SubscribeUpdateDB(true);
            SubscribeRefreshHomePage(true);        

            // OneSignal.Default is shared, and each HomePage instance attaches its own three
            // handlers to its events here.
            InitOneSignalPushNotificationService();

            // BuildHomePage is started without awaiting, so sections appear as their data loads.
            BuildHomePage();

            // The page is marked initialised before BuildHomePage has finished, since that call is
            // not awaited.
            HoldMe.At.IsInitHomePage = true;
        }

        /// <summary>
        /// Picks the background image and sets margins on the grid, content stack and background
        /// per platform and device class. The checks run in a fixed order and the first matching
        /// size branch wins. Android tablets match no branch below and keep only the image and
        /// mainStackContent settings.
        /// </summary>
        private void SetBackgroundImageShared()
        {
            //common background
            string backgroundImageName = "pp_home_gettingstarted.png";

            //tablet-background          
            if (AppDevice.IsTablet)
            {
                // The tablet background is faded to 30% so cards stay readable over the larger
                // image.
                imageBackground.Opacity = 0.3;
                backgroundImageName = "pp_home_750x900.png";
            }
            // The image is an embedded resource, so the name must match a resource under
            // CylaRen.Images.Views. Phones load pp_home_gettingstarted.png and tablets
            // pp_home_750x900.png.
            imageBackground.Source = ImageSource.FromResource("CylaRen.Images.Views." + backgroundImageName);



            //shared
            mainStackContent.Margin = new Thickness(20, 0, 20, 0);


            //iOS
            if(AppDevice.IsiOS)
            {
                if (AppDevice.IsPhone)
                {
                    // Negative margins let the grid and content reach past the page edges. The -40
                    // bottom margin makes the content stack extend 40 units below its slot.
                    _gridMain.Margin = new Thickness(0, 0, -10, 0);
                    stackContentMain.Margin = new Thickness(-10, 15, -20, -40);

                    //iOS-iPhone background
                    if (AppDevice.IsIPhone47)
                    {
                        // IsIPhone47 shifts the background up 2 units. IsIPhone55, IsIPhone58,
                        // IsIPhone61 and IsIPhoneMax shift it up 4, and any iPhone none of these
                        // match shifts it up 10.
                        imageBackground.Margin = new Thickness(0, -2, 0, 0);
                    }
                    else if (AppDevice.IsIPhone55)
                    {
                        imageBackground.Margin = new Thickness(0, -4, 0, 0);
                    }
                    else if (AppDevice.IsIPhone58)
                    {
                        imageBackground.Margin = new Thickness(0, -4, 0, 0);
                    }
                    else if (AppDevice.IsIPhone61 || AppDevice.IsIPhoneMax)
                    {
                        imageBackground.Margin = new Thickness(0, -4, 0, 0);
                    }
                    else
                    {
                        imageBackground.Margin = new Thickness(0, -10, 0, 0);
                    }
                }
                else if (AppDevice.IsTablet)
                {
                    // These are the iPad defaults. The two height and width checks below may
                    // replace the content and background margins.
                    _gridMain.Margin = new Thickness(0, 0, -10, 0);
                    stackContentMain.Margin = new Thickness(-10, 0, 0, -40);
                    imageBackground.Margin = new Thickness(-10, -80, 0, 0);
                    // Tablet heights from 1100 to 1300 get a tighter top offset, and wide tablets
                    // taller than 1300 get a lower one. Other tablets keep the defaults set just
                    // above.
                    if (HoldMe.At.ScreenHeight >= 1100 && HoldMe.At.ScreenHeight <= 1300)
                    {
                        // For example, a tablet with ScreenHeight 1200 takes this branch and its
                        // content moves up 20 units. One with height 1366 and width 1024 takes the
                        // next branch and its content moves down 20 instead.
                        stackContentMain.Margin = new Thickness(-10, -20, 0, -40);
                        imageBackground.Margin = new Thickness(0, -100, 0, 0);
                    }
                    else if (HoldMe.At.ScreenWidth >= 1000 && HoldMe.At.ScreenHeight > 1300)
                    {
                        stackContentMain.Margin = new Thickness(-10, 20, 0, -40);
                        imageBackground.Margin = new Thickness(0, -80, 0, 0);
                    }
                }
            }
            else if(AppDevice.IsAndroid)
            {
                //Android-background

                if (AppDevice.IsPhone)
                {
                    _gridMain.Margin = new Thickness(-10, 0, -10, 0);
                    stackContentMain.Margin = new Thickness(0, 0, 0, -40);

                    // Each Android phone check sets its own upward background shift:
                    // IsAndroidPhone62 gets 20, IsAndroidPhone64 gets 40 and IsAndroidPhone67 gets
                    // 90. Unmatched phones use 40.
                    if (AppDevice.IsAndroidPhone62)
                    {
                        imageBackground.Margin = new Thickness(0, -20, 0, 0);
                    }
                    else if (AppDevice.IsAndroidPhone64)
                    {
                        imageBackground.Margin = new Thickness(0, -40, 0, 0);
                    }
                    else if (AppDevice.IsAndroidPhone67)
                    {
                        imageBackground.Margin = new Thickness(0, -90, 0, 0);
                    }
                    else
                    {
                        imageBackground.Margin = new Thickness(0, -40, 0, 0);
                    }
                }
            }
        }

        private void InitOneSignalPushNotificationService()
        {
            string oneSignalAppID = oneSignalAppID_iOS;
            if (AppDevice.IsAndroid)
            {
                oneSignalAppID = oneSignalAppID_Android;
            }
            // Each platform initialises OneSignal with its own app ID. Anything that is not
            // Android uses the iOS ID.
            OneSignal.Default.Initialize(oneSignalAppID);

            // If you would like to show push notifications, call PromptForPushNotificationsWithUserResponse (shows a alert to the user).
            // Users on iOS 10+, and Android can disable push notifications.
            OneSignal.Default.PromptForPushNotificationsWithUserResponse();

            // Sets notification opened delegate
            OneSignal.Default.NotificationOpened += OnOneSignal_NotificationOpened;

            // Sets delegate for whenever a notification arrives when the app is in the foreground
            OneSignal.Default.NotificationWillShow += OnOneSignal_NotificationReceived;

            // Sets delegate for whenever an in-app message is triggered with an action
            OneSignal.Default.InAppMessageTriggeredAction += OnOneSignal_InAppMessageTriggeredAction;

            //get from back end database
            HoldMe.At.GetUserByUserIdAsync();
        }

        /// <summary>
        /// Push landing-page handling is enabled only while this page is visible and is switched
        /// off in OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            HoldMe.At.EnableOneSignalPushNotificationLandingPage(true);
        }

        protected override void OnDisappearing()
        {
            HoldMe.At.EnableOneSignalPushNotificationLandingPage(false);
        }


        //Header-Logos-1 Tap to Access Menu Bar
        private async void OnHomeToobarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainPage());
            // The main page is pushed and then the stack is popped to its root, returning to the
            // root page.
            await Navigation.PopToRootAsync();
        }


        #region OnClick Handlers - delegates

        //Header-Button StartButton Tapped
        private async void OnHeaderStartButton_Clicked(object sender, EventArgs e)
        {
            // The sender is passed through so the helper can read the hero list from the button's
            // Tag.
            await OnHeaderStartButtonClicked_ShowHeroSpacePlaylist(sender);
        }

        //Header-Image Tapped
        private async void OnHeaderImageGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnHeaderImageTapped_ShowHeroSpacePlaylist(sender);
        }

        //Header-Logos-1 Tap to Open WebPage
        private async void OnHeaderFacebookLogo_Tapped(object sender, EventArgs e)
        {
            // Only Image senders are handled. BuildHeaderSection wires this handler to the
            // header's Facebook logo, so other senders do nothing.
            if(sender is Image)
            {
                // The US or UK social page is chosen from a stored preference.
                var weblink = LocalPref.GetIsSocialNetworkUS() ? "https://www.facebook.com/examplebrandus" : "https://www.facebook.com/examplebranduk"; 

                await Navigation.PushAsync(new WebViewPage("Facebook", weblink, 10, hasNavigation: true));
                // The event is logged after the push finishes. The network name fills the
                // remaining fields because a social tap has no category or tag to report.
                await AnalyticsAppTrackingAsync("OnHome_HeroSpace_Facebook", "HomeSocialIcon", "Facebook", "Facebook", "Facebook", "Facebook", "Facebook", "Facebook");
            }
        }

        private async void OnHeaderTwitterLogo_Tapped(object sender, EventArgs e)
        {            
            if(sender is Image)
            {
                // This follows the Facebook handler: the stored region preference picks the link,
                // then the web page is pushed and the tap logged.
                var weblink = LocalPref.GetIsSocialNetworkUS() ? "https://twitter.com/examplebrandus" : "https://twitter.com/examplebrand?lang=en";

                await Navigation.PushAsync(new WebViewPage("Twitter", weblink, 10, hasNavigation: true));
                await AnalyticsAppTrackingAsync("OnHome_HeroSpace_Twitter", "HomeSocialIcon", "Twitter", "Twitter", "Twitter", "Twitter", "Twitter", "Twitter");
            }
        }

        private async void OnHeaderInstagramLogo_Tapped(object sender, EventArgs e)
        {
            if(sender is Image)
            {
                var weblink = LocalPref.GetIsSocialNetworkUS() ? "https://www.instagram.com/examplebrandus/?hl=en" : "https://www.instagram.com/examplebranduk/";

                await Navigation.PushAsync(new WebViewPage("Instagram", weblink, 10, hasNavigation: true));
                await AnalyticsAppTrackingAsync("OnHome_HeroSpace_Instagram", "HomeSocialIcon", "Instagram", "Instagram", "Instagram", "Instagram", "Instagram", "Instagram");
            }
        }

        private async void OnHeaderYoutubeLogo_Tapped(object sender, EventArgs e)
        {
            if(sender is Image)
            {
                // YouTube has a single link for every region, so LocalPref is not read here.
                await Navigation.PushAsync(new WebViewPage("YouTube", "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID?view_as=subscriber", 10, hasNavigation: true));
                await AnalyticsAppTrackingAsync("OnHome_HeroSpace_YouTube", "HomeSocialIcon", "Youtube", "YouTube", "YouTube", "YouTube", "YouTube", "YouTube");
            }
        }


        //Sections-UserType-Filter-Tags (Recovery | Pre_Workout | Post_Workout) ...
        private void OnSectionFilterTagChip_Clicked(object sender, EventArgs e)
        {
            // This handles tag chips rebuilt by DoBuildSectionFilterTags, which set Tag to the
            // owning chip group and Tag2 to the trainer ID. Tag is matched by reference against
            // the three group fields. A chip whose group is no longer one of them matches none and
            // does nothing.
            var filterChip = sender as FilterChip;
            if(filterChip != null)
            {
                if (filterChip.Tag != null)
                {
                    if(filterChip.Tag == _homeUserChipGroup)
                    {
                        FilterHomeUserChips(filterChip, filterChip.Tag2 as string);
                    }
                    else if (filterChip.Tag == _tvpChipGroup)
                    {
                        FilterTVPChips(filterChip, filterChip.Tag2 as string);
                    }
                    else if (filterChip.Tag == _coachTrainerChipGroup)
                    {
                        FilterCoachTrainerChips(filterChip, filterChip.Tag2 as string);
                    }
                }
            }
        }

        //Sections-HomeUser-Filter-Tags (Recovery | Pre_Workout | Post_Workout)
        private void OnHomeUserFilterTagChip_Clicked(object sender, EventArgs e)
        {
            // Chips from the first section build use this handler and carry no trainer, so the
            // default "All" applies and only the tag filters.
            var filterChip = sender as FilterChip;
            if (filterChip != null)
            {
                FilterHomeUserChips(filterChip);
            }
        }

        //Sections-TVP-Filter-Tags (Recovery | Pre_Workout | Post_Workout)
        private void OnTVPFilterTagChip_Clicked(object sender, EventArgs e)
        {
            var filterChip = sender as FilterChip;
            if (filterChip != null)
            {
                FilterTVPChips(filterChip);
            }
        }

        //Sections-CoachTrainer-Filter-Tags (Recovery | Pre_Workout | Post_Workout)
        private void OnCoachTrainerFilterTagChip_Clicked(object sender, EventArgs e)
        {
            var filterChip = sender as FilterChip;
            if (filterChip != null)
            {
                FilterCoachTrainerChips(filterChip);
            }
        }

        //Tap section image to access sectionPlaylist
        private async void OnSectionImagePlaylistGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnSectionImagePlaylistTapped_ShowSectionPlaylist(sender);
        }

        //Tap chip to access chipDetailsOrPlaylist
        private async void OnChipGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnChipTapped_ShowDetailsOrPlaylist(sender);
        }

        private async void OnChipPlayButton_Clicked(object sender, EventArgs e)
        {
            await OnChipPlayButtonClicked_PlayVideo(sender);
        }

        //Sections-TrainerPicker
        private async void OnHomeUsersectionTrainersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box's Tag holds the trainers flagged for this section. e.Value is the
            // picked display text, which may be the localized All entry prepended in
            // BuildHomeUserSection.
            var trainersComboBox = sender as ComboBoxEx;
            if (trainersComboBox != null)
            {
                await DoBuildHomeUserSectionChips_FilteredByTrainer(e.Value as string, trainersComboBox.Tag as List<TrainerInfo>);
            }
        }

        //Sections-TrainerPicker
        private async void OnTVPSectionTrainersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var trainersComboBox = sender as ComboBoxEx;
            if (trainersComboBox != null)
            {
                await DoBuildTVPSectionChips_FilteredByTrainer(e.Value as string, trainersComboBox.Tag as List<TrainerInfo>);
            }
        }

        //Sections-TrainerPicker
        private async void OnCoachTrainerSectionTrainersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var trainersComboBox = sender as ComboBoxEx;
            if (trainersComboBox != null)
            {
                await DoBuildCoachTrainerSectionChips_FilteredByTrainer(e.Value as string, trainersComboBox.Tag as List<TrainerInfo>);
            }
        }


        private async Task OnHeaderStartButtonClicked_ShowHeroSpacePlaylist(object sender)
        {
            #region "playlist"
            // Tag must hold a List<AssetInfo>. Any other value, or none, makes the tap do nothing.
            var cardViewChipButton = sender as CardViewChipButton;
            if (cardViewChipButton != null)
            {
                if (cardViewChipButton.Tag != null)
                {
                    if (cardViewChipButton.Tag is List<AssetInfo> aiList)
                    {
                        // Unlike the header image tap, this path opens the list in its stored
                        // order, without sorting by RowID.
                        await NavigateToPlaylistOrDetailsPage(aiList, cardViewChipButton.Tag2 as PlaylistHeaderInfo);

                        // Analytics-Passing-Parameters
                        var categoryNameEnglish = GetCategoryNameEnglish(aiList[0].CategoryNameID);

                        var fromPageName = "Home";

                        var tapLocationOnHome = "HomeHeroSpaceStartButton";
                        // Analytics follows the same one-or-many rule as navigation: one asset
                        // logs Details, more than one logs Playlist.
                        if (aiList.Count == 1)
                        {
                            await AnalyticsAppTrackingAsync("OnHome_HeroSpace_StartButton", aiList[0].CategoryID, fromPageName, tapLocationOnHome, "Details", "Details", aiList[0].FilterTagID, categoryNameEnglish);
                        }
                        else if (aiList.Count > 1)
                        {
                            await AnalyticsAppTrackingAsync("OnHome_HeroSpace_StartButton", aiList[0].CategoryID, fromPageName, tapLocationOnHome, "Playlist", "Playlist", aiList[0].FilterTagID, categoryNameEnglish);
                        }
                        // Analytics-Passing-Parameters
                    }
                }
            }
            #endregion
        }

        private async Task OnHeaderImageTapped_ShowHeroSpacePlaylist(object sender)
        {
            #region "playlist"
            // The header frame carries the hero list in Tag and its PlaylistHeaderInfo in Tag3.
            // BuildHeaderSection copies that Tag3 to the start button's Tag2.
            var cardViewFrame = sender as CardViewFrame;
            if (cardViewFrame != null)
            {
                if (cardViewFrame.Tag != null)
                {
                    if (cardViewFrame.Tag is List<AssetInfo> aiList)
                    {
                        //sort list based on RowID
                        List<AssetInfo> sortedPlayList = aiList.OrderBy(sequence => sequence.RowID).ToList();
                        //sort list based on RowID

                        await NavigateToPlaylistOrDetailsPage(sortedPlayList, cardViewFrame.Tag3 as PlaylistHeaderInfo);

                        #region Analytics
                        // Analytics-Passing-Parameters
                        var assetInfo = sortedPlayList[0];
                        var categoryNameEnglish = GetCategoryNameEnglish(assetInfo.CategoryNameID);

                        var fromPageName = "Home";

                        var tapLocationOnHome = "HomeHeroSpace";
                        // The count comes from the unsorted list, which has the same size as its
                        // sorted copy.
                        if (aiList.Count == 1)
                        {
                            await AnalyticsAppTrackingAsync("OnHome_HeroSpace", assetInfo.CategoryID, fromPageName, tapLocationOnHome, "Details", "Details", assetInfo.FilterTagID, categoryNameEnglish);
                        }
                        else if (aiList.Count > 1)
                        {
                            await AnalyticsAppTrackingAsync("OnHome_HeroSpace", assetInfo.CategoryID, fromPageName, tapLocationOnHome, "Playlist", "Playlist", assetInfo.FilterTagID, categoryNameEnglish);
                        }
                        // Analytics-Passing-Parameters
                        #endregion
                    }
                }
            }
            #endregion
        }

        private async Task OnSectionImagePlaylistTapped_ShowSectionPlaylist(object sender)
        {
            // The section icon's Tag2 is whichever list the section last showed: distinct after a
            // build, filtered after a tag filter, or rebuilt after the trainer picker.
            var imageEx = sender as ImageEx;
            if (imageEx != null)
            {
                var aiList = imageEx.Tag2 as List<AssetInfo>;
                if (aiList != null)
                {
                    //sort list based on RowID
                    List<AssetInfo> sortedPlayList = aiList.OrderBy(sequence => sequence.RowID).ToList();
                    //sort list based on RowID

                    if (sortedPlayList.Count > 0)
                    {
                        // The loading dialog stays up while the push is awaited and is dismissed
                        // when the using block disposes it.
                        using (UserDialogs.Instance.Loading("", null, null, true))
                        {
                            await Navigation.PushAsync(new PlaylistPage(sortedPlayList, imageEx.Tag as PlaylistHeaderInfo, productID: "Plate", backButtonStyle: 10));
                        }

                        #region Analytics
                        // Analytics-Passing-Parameters
                        var assetInfo = sortedPlayList[0];
                        var categoryNameEnglish = GetCategoryNameEnglish(assetInfo.CategoryNameID);

                        // The event name embeds the category. For example, CategoryID HomeUser
                        // gives OnHome_HomeUser_PlaylistIcon.
                        await AnalyticsAppTrackingAsync("OnHome_" + assetInfo.CategoryID + "_PlaylistIcon", assetInfo.CategoryID, fromPageName: "Home",
                            "HomePlaylistIcon", "Playlist", "Playlist", assetInfo.FilterTagID, categoryNameEnglish);
                        // Analytics-Passing-Parameters
                        #endregion
                    }
                }
            }
        }

        private async Task OnChipTapped_ShowDetailsOrPlaylist(object sender)
        {
            // This handler reads the card's Tag as its asset, Tag2 as the playlist it stands for,
            // and Tag3 as that playlist's header. A card without a Tag2 list takes the details
            // branch further down.
            var cardViewFrame = sender as CardViewFrame;
            if (cardViewFrame != null)
            {
                if (cardViewFrame != null)
                {
                    #region "playlist"
                    var aiList = cardViewFrame.Tag2 as List<AssetInfo>;
                    if (aiList != null)
                    {
                        //check if it is NOT 3-dots-MORE-Chip
                        bool isTappedOn3DotsMoreChip = false;
                        //sort list based on Sequence
                        List<AssetInfo> sortedPlayList = aiList.OrderBy(sequence => sequence.PlaylistSequence).ToList();
                        //sort list based on Sequence


                        //check if it is NOT 3-dots-MORE-Chip
                        if (cardViewFrame.Tag is AssetInfo assetInfo)
                        {
                            //case-insensitive string comparison
                            if (Util.IsSameStringIgnoreCase(assetInfo.Title, AppResources.TitleMore + "..."))
                            {
                                // Detection relies on BuildMOREPlaylistChip giving its synthetic
                                // asset exactly AppResources.TitleMore + "...". If either text
                                // changes, MORE taps are treated as normal playlist chips: they
                                // are sorted by PlaylistSequence and logged as ChipMore.
                                isTappedOn3DotsMoreChip = true;

                                //sort list based on RowID
                                sortedPlayList = aiList.OrderBy(sequence => sequence.RowID).ToList();
                                //sort list based on RowID
                            }
                        }

                        // A loading indicator is shown only for large playlists of 30 or more
                        // assets, where building the page takes noticeably long.
                        if (sortedPlayList.Count >= 30)
                        {
                            using (UserDialogs.Instance.Loading("", null, null, true))
                            {
                                await NavigateToPlaylistOrDetailsPage(sortedPlayList, cardViewFrame.Tag3 as PlaylistHeaderInfo);
                            }
                        }
                        else
                        {
                            await NavigateToPlaylistOrDetailsPage(sortedPlayList, cardViewFrame.Tag3 as PlaylistHeaderInfo);
                        }


                        //Analytics-Code
                        if (!isTappedOn3DotsMoreChip)
                        {
                            // A playlist chip that is not the MORE chip logs under the ChipMore
                            // name. The MORE chip logs under Chip3DotsMore in the branch below.
                            var tapLocationOnHome = "HomeChipMore";
                            // sortedPlayList is non-empty here because each built chip's playlist
                            // holds at least one asset.
                            var firstAssetInfo = sortedPlayList[0];
                            await AnalyticsAppTrackingAsync("OnHome_" + firstAssetInfo.CategoryID + "_ChipMore", firstAssetInfo.CategoryID, fromPageName: "Home",
                                tapLocationOnHome, "Playlist", "Playlist", firstAssetInfo.FilterTagID, GetCategoryNameEnglish(firstAssetInfo.CategoryNameID));
                        }
                        else if (isTappedOn3DotsMoreChip)
                        {
                            var tapLocationOnHome = "HomeChip3DotsMore";
                            var firstAssetInfo = sortedPlayList[0];
                            await AnalyticsAppTrackingAsync("OnHome_" + firstAssetInfo.CategoryID + "_Chip3DotsMore", firstAssetInfo.CategoryID, fromPageName: "Home",
                                tapLocationOnHome, "Playlist", "Playlist", firstAssetInfo.FilterTagID, GetCategoryNameEnglish(firstAssetInfo.CategoryNameID));
                        }
                        //Analytics-Code
                    }
                    #endregion
                    #region "Details"
                    else
                    {
                        //check exact type
                        if (cardViewFrame.Tag is AssetInfo assetInfo)
                        {
                            // A card whose Tag2 is not a list opens its own asset in DetailsPage,
                            // with no surrounding playlist.
                            await Navigation.PushAsync(new DetailsPage(assetInfo));

                            //Analytics-Code
                            var tapLocationOnHome = "HomeChip";
                            // The final analytics field here is the video name, not the English
                            // category name that playlist taps send.
                            await AnalyticsAppTrackingAsync("OnHome_" + assetInfo.CategoryID + "_ChipImage", assetInfo.CategoryID, fromPageName: "Home",
                                tapLocationOnHome, "Details", "Details", assetInfo.FilterTagID, assetInfo.VideoName);
                            //Analytics-Code
                        }
                    }
                    #endregion
                }
            }
        }

        private async Task OnChipPlayButtonClicked_PlayVideo(object sender)
        {
            // Play buttons carry their asset in Tag. PlayVideoBase, from the base page, starts
            // playback, and the tap is then logged with the VideoID and name.
            var actionButtonIconCircular = sender as ActionButtonIconCircular;
            if (actionButtonIconCircular != null)
            {
                if (actionButtonIconCircular != null)
                {
                    if (actionButtonIconCircular.Tag is AssetInfo assetInfo)
                    {
                        await PlayVideoBase(assetInfo);

                        //Analytics-Code
                        var tapLocationOnHome = "HomeChipPlayVideoButton";
                        await AnalyticsAppTrackingAsync("OnHome_" + assetInfo.CategoryID + "_ChipPlayVideo", assetInfo.CategoryID,
                           fromPageName: "Home", tapLocationOnHome, "PlayVideo", "PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                        //Analytics-Code
                    }
                }
            }
        }
        #endregion OnClick Handlers - delegates

        #region Build Home page by sections

        private CustomShadowFrame MakeFrame()
        {
            // Square, borderless and shadowless, with a 5-unit top padding. Each section builder
            // then sets its own margin, height, background and content.
            return new CustomShadowFrame
            {
                CornerRadius = 0,
                Padding = new Thickness(0, 5, 0, 0),
                Margin = new Thickness(-3, 20, -5, 0),
                HeightRequest = 310,
                HasShadow = false,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Gray
            };
        }

        private Label MakeLabel(string title)
        {
            // Bold 20-point black title with a 10-unit left inset. Each caller here replaces the
            // margin. Recommended and HomeUser turn the text white, while TVP and CoachTrainer
            // keep black.
            return new Label
            {
                Text = title,
                FontSize = 20,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0)
            };
        }

        private ImageEx MakePlaylistImage(string imageName)
        {
            // AspectFit scales the icon to fit its title-bar column without cropping. The 10-unit
            // right margin keeps it off the card's right edge.
            return new ImageEx(imageName)
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 10, 0)
            };
        }

        private ComboBoxEx MakeTrainerComboBox()
        {
            Color textColor = Color.DodgerBlue;

            // The width equals the screen width minus the two 20-unit side margins that
            // SetBackgroundImageShared gives mainStackContent.
            var comboBox = new ComboBoxEx()
            {
                ShowBorder = false,
                TextColor = textColor,
                BackgroundColor = Color.GhostWhite,
                Watermark = AppResources.UserTypeTrainer + "...",
                WatermarkColor = Color.Crimson,
                DropDownCornerRadius = 10,
                DropDownTextColor = textColor,
                DropDownBackgroundColor = Color.GhostWhite,
                HeightRequest = 40,
                WidthRequest = HoldMe.At.ScreenWidth - 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            if (AppDevice.IsAndroid)
            {
                comboBox.Margin = new Thickness(0, 0, 0, -15);
            }
            else if (AppDevice.IsiOS)
            {
                // The platform-specific negative bottom margins pull the filter-tag row up under
                // the picker.
                comboBox.Margin = new Thickness(0, 0, 0, -14.4);
            }

            return comboBox;
        }

        /// <summary>
        /// Appends the three-dot ellipsis and then one MORE card to a section row. Tapping that
        /// card opens distinctList under the given header, or under a new header titled with title.
        /// Nothing is added when aiListToBuild or stackLayout is null.
        /// </summary>
        private void BuildMOREPlaylistChip(string title, StackLayout stackLayout, List<AssetInfo> aiListToBuild, List<AssetInfo> distinctList, PlaylistHeaderInfo playlistHeaderInfo = null, string ellipsisColor = "black")
        {
            if ((aiListToBuild != null) && (stackLayout != null))
            {
                // The synthetic MORE asset reuses the getting-started image in three forms. It has
                // no VideoID and exists only to draw the card.
                var aiPlaylistChip = new AssetInfo
                {
                    Title = AppResources.TitleMore + "...",
                    ImageName = "pp_home_gettingstarted",
                    ImageUrl = "pp_home_gettingstarted.png",
                    XImageUrl = "pp_home_gettingstarted_x.png"
                };

                // Filters pass their section header so the MORE playlist keeps the selected tag
                // context. The first builds pass null and get a fresh header carrying only the
                // section title.
                if (playlistHeaderInfo == null)
                {
                    playlistHeaderInfo = new PlaylistHeaderInfo
                    {
                        Title = title,
                    };
                }

                // Only "white" and "black" load dot images. Any other colour leaves the three dots
                // without a source.
                if (string.IsNullOrEmpty(ellipsisColor))
                {
                    ellipsisColor = "black";
                }
                stackLayout.Children.Add(BuildEllipsis(ellipsisColor));

                // The MORE chip is one synthetic asset whose playlist is the section's full
                // distinct list. The temporary list is cleared after building.
                var aiListPlaylistChip = new List<AssetInfo> { aiPlaylistChip };
                BuildChips(aiListPlaylistChip, stackLayout,
                    distinctList, playlistHeaderInfo);
                aiListPlaylistChip.Clear();
            }
        }

        /// <summary>
        /// Builds three 24dp dot images side by side, centred in a horizontal StackLayout. The
        /// colour name is compared case-insensitively, so "White" also loads the white dots.
        /// </summary>
        private StackLayout BuildEllipsis(string ellipsisColor)
        {
            var dotImage01 = new ImageEx();
            var dotImage02 = new ImageEx();
            var dotImage03 = new ImageEx();

            string imagePathResource = "CylaRen.Images.";

            // For example, ellipsisColor "grey" matches neither branch, so all three images stay
            // without a source and the row shows no dots.
            if (Util.IsSameStringIgnoreCase(ellipsisColor, "white"))
            {
                
                dotImage01.Source = ImageSource.FromResource(imagePathResource + "dotwhite_24dp.png");
                dotImage02.Source = ImageSource.FromResource(imagePathResource + "dotwhite_24dp.png");
                dotImage03.Source = ImageSource.FromResource(imagePathResource + "dotwhite_24dp.png");
            }
            else if (Util.IsSameStringIgnoreCase(ellipsisColor, "black"))
            {
                dotImage01.Source = ImageSource.FromResource(imagePathResource + "dotblack_24dp.png");
                dotImage02.Source = ImageSource.FromResource(imagePathResource + "dotblack_24dp.png");
                dotImage03.Source = ImageSource.FromResource(imagePathResource + "dotblack_24dp.png");
            }

            return new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children = { dotImage01, dotImage02, dotImage03 }
            };
        }

        /// <summary>
        /// The subscription is keyed on this page instance and the message name, so only this
        /// instance rebuilds and Unsubscribe with the same key removes it.
        /// </summary>
        private void SubscribeUpdateDB(bool subscribe)
        {
            if (subscribe)
            {
                // A database update message rebuilds the whole page. ClearAll runs first so
                // sections are not appended twice.
                MessagingCenter.Subscribe<UpdateDB, bool>(this, "_updateDBAssets_", (DB.UpdateDB sender, bool isUpdateDbAndUI) =>
                {
                    // A false payload is ignored and the page keeps its current cards.
                    if (isUpdateDbAndUI)
                    {
                        ClearAll();
                        BuildHomePage();
                    }
                });
            }
            else
            {
                MessagingCenter.Unsubscribe<UpdateDB, bool>(this, "_updateDBAssets_");
            }
        }

        private void SubscribeRefreshHomePage(bool subscribe)
        {
            if (subscribe)
            {
                // MessagingCenter matches on sender type as well as message name, so the same
                // "_refreshhomepage_" message needs one subscription and one Unsubscribe per
                // sender type.
                MessagingCenter.Subscribe<PlayVideoPage, bool>(this, "_refreshhomepage_", (PlayVideoPage sender, bool isRefreshHomePage) =>
                {
                    if (isRefreshHomePage)
                    {
                        // A refresh after video playback rebuilds the page on Android only. On iOS
                        // the message is received but ignored.
                        if (AppDevice.IsAndroid)
                        {
                            ClearAll();
                            BuildHomePage();
                        }
                    }
                });

                MessagingCenter.Subscribe<PlayFormVideoLibPage, bool>(this, "_refreshhomepage_", (PlayFormVideoLibPage sender, bool isRefreshHomePage) =>
                {
                    if (isRefreshHomePage)
                    {
                        if (AppDevice.IsAndroid)
                        {
                            ClearAll();
                            BuildHomePage();
                        }
                    }
                });
            }
            else
            {
                MessagingCenter.Unsubscribe<PlayVideoPage, bool>(this, "_refreshhomepage_");
                MessagingCenter.Unsubscribe<PlayFormVideoLibPage, bool>(this, "_refreshhomepage_");
            }
        }

        /// <summary>
        /// The row containers are cleared as well as the outer section stacks, because the section
        /// builders reuse the same row StackLayouts on rebuild.
        /// </summary>
        private void ClearAll()
        {
            //Clear-BodyScrollViewContent
            _stackContentRecommended?.Children.Clear();
            _stackContentHomeUser?.Children.Clear();
            _stackContentTVP?.Children.Clear();
            _stackContentCoachTrainer?.Children.Clear();

            //Clear-BodyStackContent
            stackLayoutCoachTrainer.Children.Clear();
            stackLayoutTVP.Children.Clear();
            stackLayoutHomeUser.Children.Clear();
            stackLayoutRecommended.Children.Clear();
            // The header stack is cleared too, so BuildHeaderSection can add its card and divider
            // again without duplicates.
            stackLayoutHeader.Children.Clear();
        }

        /// <summary>
        /// Lists with more than one asset open a playlist, a single asset opens the details page,
        /// and null or empty lists do nothing.
        /// </summary>
        private async Task NavigateToPlaylistOrDetailsPage(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            // The page is chosen by list size. For example, a 3-item list opens PlaylistPage and a
            // 1-item list opens DetailsPage with that asset and the same one-item list.
            if (aiList != null)
            {
                if (aiList.Count > 1)
                {
                    await Navigation.PushAsync(new PlaylistPage(aiList, playlistHeaderInfo, productID: "Plate", backButtonStyle: 10));
                }
                else if (aiList.Count == 1)
                {
                    // DetailsPage also receives the one-item list along with the asset.
                    await Navigation.PushAsync(new DetailsPage(aiList[0], aiList, backButtonStyle: 11));
                }
            }
        }

        //BuildHomePage
        private async Task<bool> BuildHomePage()
        {          
            // Each section is awaited in turn, so cards are added in this order: header,
            // Recommended, HomeUser, TVPs, CoachTrainer. A section whose category has no assets
            // adds nothing and still returns true.
            await BuildHeaderSection();

            await BuildRecommendedSection();

            await BuildHomeUserSection();

            await BuildTargetedVibrationProductsSection();

            await BuildCoachTrainerSection();

            return true;
        }        

        //Sections-HeroSpace
        private async Task<bool> BuildHeaderSection()
        {
            // The English category and filter-tag tables are reloaded before any section is built,
            // because analytics names are resolved from them.
            _baseEnglishCategoryNameIDInfoList?.Clear();
            _baseEnglishCategoryNameIDInfoList = await HoldMe.At.GetAllCategoryNameIDInfoAsync();

            _baseEnglishFilterTagInfoList?.Clear();
            _baseEnglishFilterTagInfoList = await HoldMe.At.GetAllFilterTagsAsync();


            // HeroSpace assets feed the header card. With none, no card or divider is added,
            // although the English tables above are still refreshed.
            var aiList = await HoldMe.At.GetAssetsByCategoryAsync("HeroSpace");
            if ((aiList != null) && (aiList.Count > 0))
            {
                PlaylistHeaderInfo playlistHeaderInfo = new PlaylistHeaderInfo();
                // Category "001" supplies the hero playlist's title and description. Without it,
                // an empty header is used.
                var categoryNameIDInfo = await DB.AppDB.Instance.GetCategoryNameIDInfoAsync("001");
                if (categoryNameIDInfo != null)
                {
                    playlistHeaderInfo = new PlaylistHeaderInfo
                    {
                        Title = categoryNameIDInfo.CategoryName,
                        PlaylistDescription = categoryNameIDInfo.PlaylistDescription
                    };
                }

                // CardViewHeader builds the frame, logos and start button from the list. This
                // method only wires their events and places them in the header stack.
                var cardHeader = new CardViewHeader(aiList, playlistHeaderInfo);

                //Header-Logo-click-to-open
                TapGestureRecognizer tapGestureRecognizerFacebook = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // Each logo gets its own single-tap recognizer. The handlers only act on Image
                // senders, so the logos must be Image controls.
                tapGestureRecognizerFacebook.Tapped += OnHeaderFacebookLogo_Tapped;
                cardHeader.FacebookLogo.GestureRecognizers.Add(tapGestureRecognizerFacebook);

                TapGestureRecognizer tapGestureRecognizerTwitter = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerTwitter.Tapped += OnHeaderTwitterLogo_Tapped;
                cardHeader.TwitterLogo.GestureRecognizers.Add(tapGestureRecognizerTwitter);

                TapGestureRecognizer tapGestureRecognizerInstagram = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerInstagram.Tapped += OnHeaderInstagramLogo_Tapped;
                cardHeader.InstagramLogo.GestureRecognizers.Add(tapGestureRecognizerInstagram);

                TapGestureRecognizer tapGestureRecognizerYoutube = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerYoutube.Tapped += OnHeaderYoutubeLogo_Tapped;
                cardHeader.YoutubeLogo.GestureRecognizers.Add(tapGestureRecognizerYoutube);
                //Header-Logo-click-to-open

                //Header-StartButton
                cardHeader.StartButton.Clicked += OnHeaderStartButton_Clicked;
                // The start button reuses the header frame's playlist header, so both entry points
                // open the hero playlist with the same title.
                cardHeader.StartButton.Tag2 = cardHeader.CardFrame.Tag3;

                //Header-Image-click-to-show
                TapGestureRecognizer tapGestureRecognizerHeader = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerHeader.Tapped += OnHeaderImageGestureReconizer_Tapped;
                // OnHeaderImageTapped_ShowHeroSpacePlaylist reads this frame's Tag as the asset
                // list and Tag3 as the header, so CardViewHeader must set both for the tap to open
                // anything.
                cardHeader.CardFrame.GestureRecognizers.Add(tapGestureRecognizerHeader);

                // This is an 8-unit strip with a purple gradient, placed between the header card
                // and the sections below.
                var divider = new SfButton
                {
                    HeightRequest = 8,
                    Margin = new Thickness(-5, 0, -5, 0),                   
                    BackgroundGradient = HoldMe.At.PurpleDividerGradientBrush,
                };

                // The -20 bottom margin pulls the divider up so that it overlaps the bottom of the
                // header card.
                cardHeader.CardFrame.Margin = new Thickness(0, 0, 0, -20);
                stackLayoutHeader.Children.Add(cardHeader.CardFrame);
                stackLayoutHeader.Children.Add(divider);
            }
            return true;
        }

        //Sections-Recommended
        private async Task<bool> BuildRecommendedSection()
        {
            List<AssetInfo> aiList = await HoldMe.At.GetAssetsByCategoryAsync("Recommended");
            if ((aiList != null) && (aiList.Count > 0))
            {
                // The sequenced layout is used only if at least one Recommended asset has Sequence
                // 1 to 99. Otherwise the fixed category-ID layout in BuildRecommendedSection_V122
                // is used instead.
                bool foundSequenceFrom1to99 = false;
                // The scan stops at the first asset with Sequence 1 to 99. For example, sequences
                // 0, 0, 5 set the flag at the third asset, while a list holding only 0 and 150
                // never sets it.
                foreach (var ai in aiList)
                {
                    if (ai.Sequence > 0 && ai.Sequence < 100)
                    {
                        foundSequenceFrom1to99 = true;
                        break;
                    }
                }

                if (!foundSequenceFrom1to99)
                {
                    // The fallback loads the Recommended list again itself, so aiList is not
                    // passed along.
                    await BuildRecommendedSection_V122();
                    return true;
                }


                if (_stackContentRecommended == null)
                {
                    _stackContentRecommended = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 5,
                        Spacing = 10
                    };
                }
                _stackContentRecommended.Children.Clear();

                //Sections-scroll-view
                ScrollView scrollViewRecommended = new ScrollView
                {
                    Margin = 0,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = _stackContentRecommended
                };

                //Section-Content-Chips
                if (foundSequenceFrom1to99)
                {
                    // The unsequenced case has already returned above, so this test is true
                    // whenever it is reached.
                    await BuildSequencedChips(aiList, _stackContentRecommended);
                }
                //Section-Content-Chips

                //Section-Title-Image
                var labelRecommended = MakeLabel(AppResources.AmRecommended);
                labelRecommended.Margin = new Thickness(20, 0, 0, 10);
                labelRecommended.TextColor = Color.White;
                labelRecommended.HorizontalOptions = LayoutOptions.Start;
  
                // Star rows split the card between title and chips in the ratio 1:3.3. On the
                // 200-unit frame that is roughly 47 and 153 units, before padding and spacing.
                var rowSections = new RowDefinitionCollection()
                {
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(3.3, GridUnitType.Star)},
                };
                var gridSectionTitle = new Grid
                {
                    RowSpacing = 4,
                    Margin = new Thickness(-5, 0, 0, 10),
                    RowDefinitions = rowSections
                };
                gridSectionTitle.Children.Add(labelRecommended, 0, 0);
                gridSectionTitle.Children.Add(scrollViewRecommended, 0, 1);

                // The shared frame factory sets 310 height and gray background, which each section
                // then overrides.
                var cardFrame = MakeFrame();                                         
                cardFrame.Margin = new Thickness(-2, -4, 0, 0);
                // At 200 units this card is shorter than the 280-unit section cards below it.
                cardFrame.HeightRequest = 200;
                cardFrame.BackgroundColor = Color.FromHex("#04044A");
                cardFrame.Content = gridSectionTitle;
                
                stackLayoutRecommended.Children.Add(cardFrame);
            }
            return true;
        }

        //Sections-Recommended
        private async Task<bool> BuildRecommendedSection_V122()
        {
            // This is the fixed-layout path, used when no Recommended asset has a sequence from 1
            // to 99. Categories are placed by their CategoryNameID instead of by sequence slot.
            List<AssetInfo> aiList = await HoldMe.At.GetAssetsByCategoryAsync("Recommended");
            if ((aiList != null) && (aiList.Count > 0))
            {
                //Local-AssetInfoList for building Chips-With-PlaylistName (3-dots)
                List<AssetInfo> aiListToBuild = new List<AssetInfo>();

                if (_stackContentRecommended == null)
                {
                    _stackContentRecommended = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 5,
                        Spacing = 10
                    };
                }
                _stackContentRecommended.Children.Clear();

                //Sections-scroll-view
                ScrollView scrollViewRecommended = new ScrollView
                {
                    Margin = 0,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = _stackContentRecommended
                };

                //Section-Content-Chips
                aiListToBuild.Clear(); //Reset for building Chips-With-PlaylistName (3-dots)
                // Category "100" is shown as individual chips first, then categories 103 to 106 as
                // playlist chips, then 101 and 102. The order of these blocks is the on-screen
                // order.
                var listCatNameID = aiList.FindAll(ai => ai.CategoryNameID == "100");
                // Category 100 assets become one card each, not a playlist. An empty match adds
                // nothing because BuildChips skips empty lists.
                BuildChips(listCatNameID, _stackContentRecommended);

                AssetInfo aiPlaylistChip = null;
                PlaylistHeaderInfo playlistHeaderInfo = null;
                // The loop variable is captured in the FindAll lambda, which is safe because
                // FindAll runs immediately inside the iteration.
                for (int categoryNameID = 103; categoryNameID <= 106; ++categoryNameID)
                {
                    aiListToBuild.Clear(); //Reset for building Chips-With-PlaylistName (3-dots)
                    // For example, with categoryNameID 104 each asset's CategoryNameID is compared
                    // with the string "104". Only exact string matches join that category's
                    // playlist.
                    listCatNameID = aiList.FindAll(ai => ai.CategoryNameID == categoryNameID.ToString());
                    if (listCatNameID != null)
                    {
                        if (listCatNameID.Count > 0)
                        {
                            playlistHeaderInfo = null;

                            // The category's name and description come from the database. The card
                            // image is borrowed from the first matching asset.
                            var categoryNameIDInfo = await DB.AppDB.Instance.GetCategoryNameIDInfoAsync(categoryNameID.ToString());
                            if (categoryNameIDInfo != null && categoryNameIDInfo.IsActive == true)
                            {
                                aiPlaylistChip = new AssetInfo
                                {
                                    Title = categoryNameIDInfo.CategoryName,
                                    Description = categoryNameIDInfo.PlaylistDescription,
                                    ImageName = listCatNameID[0].ImageName
                                };            

                                playlistHeaderInfo = new PlaylistHeaderInfo
                                {
                                    Title = categoryNameIDInfo.CategoryName,
                                    PlaylistDescription = categoryNameIDInfo.PlaylistDescription,
                                };            
                                // An inactive or missing category builds no chip.
                                aiListToBuild.Add(aiPlaylistChip);
                                // This makes one playlist card per category: the one-item list
                                // draws the card, and listCatNameID is what it opens.
                                BuildChips(aiListToBuild, _stackContentRecommended,
                                    listCatNameID, playlistHeaderInfo);
                            }

                            //reset to assure 
                            playlistHeaderInfo = null;
                        }
                    }
                }
                aiListToBuild.Clear(); //Reset for building Chips-With-PlaylistName (3-dots)

                listCatNameID = aiList.FindAll(ai => ai.CategoryNameID == "101");
                if (listCatNameID != null)
                {
                    if (listCatNameID.Count > 0)
                    {
                        playlistHeaderInfo = null;

                        // Category 101 follows the same active check as 103 to 106 but is placed
                        // after them in the row.
                        var categoryNameIDInfo = await DB.AppDB.Instance.GetCategoryNameIDInfoAsync("101");
                        if (categoryNameIDInfo != null && categoryNameIDInfo.IsActive == true)
                        {
                            aiPlaylistChip = new AssetInfo
                            {
                                Title = categoryNameIDInfo.CategoryName,
                                Description = categoryNameIDInfo.PlaylistDescription,
                                ImageName = listCatNameID[0].ImageName
                            };

                            playlistHeaderInfo = new PlaylistHeaderInfo
                            {
                                Title = categoryNameIDInfo.CategoryName,
                                PlaylistDescription = categoryNameIDInfo.PlaylistDescription,
                            };
                            aiListToBuild.Add(aiPlaylistChip);
                            BuildChips(aiListToBuild, _stackContentRecommended,
                                listCatNameID, playlistHeaderInfo);
                        }
                    }
                }
                aiListToBuild.Clear(); //Reset for building Chips-With-PlaylistName (3-dots)


                listCatNameID = aiList.FindAll(ai => ai.CategoryNameID == "102");
                if (listCatNameID != null)
                {
                    if (listCatNameID.Count > 0)
                    {
                        playlistHeaderInfo = null;

                        var categoryNameIDInfo = await DB.AppDB.Instance.GetCategoryNameIDInfoAsync("102");
                        // Unlike the other categories, 102 is not checked for IsActive, so its
                        // chip is built even when the category is inactive.
                        if (categoryNameIDInfo != null)
                        {
                            aiPlaylistChip = new AssetInfo
                            {
                                Title = categoryNameIDInfo.CategoryName,
                                Description = categoryNameIDInfo.PlaylistDescription,
                                ImageName = listCatNameID[0].ImageName
                            };

                            playlistHeaderInfo = new PlaylistHeaderInfo
                            {
                                Title = categoryNameIDInfo.CategoryName,
                                PlaylistDescription = categoryNameIDInfo.PlaylistDescription,
                            };
                            aiListToBuild.Add(aiPlaylistChip);
                            BuildChips(aiListToBuild, _stackContentRecommended,
                                listCatNameID, playlistHeaderInfo);
                        }
                    }
                }
                //Section-Content-Chips

                //Section-Title-Image
                var labelRecommended = MakeLabel(AppResources.AmRecommended);
                labelRecommended.Margin = new Thickness(20, 0, 0, 10);
                labelRecommended.TextColor = Color.White;
                labelRecommended.HorizontalOptions = LayoutOptions.Start;

                var rowSections = new RowDefinitionCollection()
                {
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(3.3, GridUnitType.Star)},
                };
                var gridSectionTitle = new Grid
                {
                    RowSpacing = 4,
                    Margin = new Thickness(-5, 0, 0, 10),
                    RowDefinitions = rowSections
                };
                gridSectionTitle.Children.Add(labelRecommended, 0, 0);
                gridSectionTitle.Children.Add(scrollViewRecommended, 0, 1);

                var cardFrame = MakeFrame();
                cardFrame.Margin = new Thickness(-2, -4, 0, 0);
                cardFrame.HeightRequest = 200;
                cardFrame.BackgroundColor = Color.FromHex("#04044A");
                cardFrame.Content = gridSectionTitle;

                stackLayoutRecommended.Children.Add(cardFrame);
            }
            return true;
        }

        //Sections-HomeUser-RECOVERY-PRE_WORKOUT-POST_WORKOUT
        private async Task<bool> BuildHomeUserSection()
        {
            // The raw HomeUser list is stored in the field so that later tag filters can search
            // it. An empty or missing list builds no section at all.
            _homeUserAssetInfoList = await HoldMe.At.GetAssetsByCategoryAsync("HomeUser");
            if ((_homeUserAssetInfoList != null) && (_homeUserAssetInfoList.Count > 0))
            {
                string sectionTitle = AppResources.MeClasses;

                if (_stackContentHomeUser == null)
                {
                    _stackContentHomeUser = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 5,
                        Spacing = 10
                    };
                }
                _stackContentHomeUser.Children.Clear();

                //Sections-scroll-view
                ScrollView scrollViewHomeUser = new ScrollView
                {
                    Margin = 0,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = _stackContentHomeUser
                };

                //Section-Content-Chips
                _homeUserDistinctAssetInfoList = _homeUserAssetInfoList.Select(c => c.VideoID).Distinct().Select(c => _homeUserAssetInfoList.FirstOrDefault(r => r.VideoID == c)).ToList();
                List<AssetInfo> distinctList = _homeUserDistinctAssetInfoList; //for readability

                // aiListToBuild stays empty on the sequenced path. BuildMOREPlaylistChip then only
                // needs it to be non-null.
                List<AssetInfo> aiListToBuild = new List<AssetInfo>();
                // Indexing [0] is safe because the list is non-empty and deduplication keeps at
                // least one item.
                if (distinctList[0].Sequence > 0 && distinctList[0].Sequence < 100)
                {
                    // Only the first distinct asset decides the layout. If its Sequence is 1 to 99
                    // the whole section is built by slot; otherwise the list is built as plain
                    // cards.
                    await BuildSequencedChips(distinctList, _stackContentHomeUser);
                }
                else
                {
                    aiListToBuild = distinctList;
                    // A list of exactly 10 also goes through GetRange, which returns all ten, so
                    // the result is the same as using the list itself.
                    if (distinctList.Count >= _maxInitialChips)
                    {
                        // Unsequenced lists show at most the first _maxInitialChips (10) videos.
                        // For example, 14 videos show 10 plus the MORE chip.
                        aiListToBuild = distinctList.GetRange(0, _maxInitialChips);
                    }
                    BuildChips(aiListToBuild, _stackContentHomeUser);
                }

                // The MORE chip appears only when there are strictly more than 10 distinct videos.
                // Exactly 10 shows all ten with no MORE chip.
                if (distinctList.Count > _maxInitialChips)
                {
                    // HomeUser's MORE chip uses white dots. TVP and CoachTrainer pass no colour
                    // and fall back to black.
                    BuildMOREPlaylistChip(sectionTitle, _stackContentHomeUser, aiListToBuild,
                        distinctList, null, "white");
                }

                #region TitleBar
                //Title-Image
                var labelHomeUser = MakeLabel(sectionTitle);
                labelHomeUser.TextColor = Color.White;
                labelHomeUser.Margin = new Thickness(20, 0, 0, 0);

                //TrainerPicker
                var trainersComboBox = MakeTrainerComboBox();
                //if itemsource is exist
                trainersComboBox.SelectionChanged += OnHomeUsersectionTrainersComboBox_SelectionChanged;
                // hasTrainers decides whether the picker is placed in row 1 below. The box is
                // still created and wired when it is not placed.
                bool hasTrainers = false;
                var trainerInfoList = await HoldMe.At.GetAllTrainerInfoAsync();
                if (trainerInfoList != null && trainerInfoList.Count > 0)
                {
                    // Each section lists only the trainers flagged for it, here those with
                    // IsInSectionHomeUser set.
                    List<TrainerInfo> trainersInSection = trainerInfoList.FindAll(ti => ti.IsInSectionHomeUser == true);
                    if (trainersInSection != null && trainersInSection.Count > 0)
                    {
                        // Names are copied in list order, so the picker follows the order
                        // GetAllTrainerInfoAsync returns.
                        List<string> trainers = new List<string>();
                        foreach (var trainerInfo in trainersInSection)
                        {
                            trainers.Add(trainerInfo.Name);
                        }

                        hasTrainers = true;
                        // "All" is prepended, so combo index 0 does not match trainersInSection
                        // index 0. The handlers resolve the trainer by name, not by index.
                        trainers.Insert(0, AppResources.TitleAll);
                        trainersComboBox.ComboBoxSource = trainers;

                        //set trainerList for use as Picker.SelectedIndexChanged's argument
                        trainersComboBox.Tag = trainersInSection;
                    }
                }

                //Title-playlist
                _homeUserImagePlaylist = MakePlaylistImage(imageName: "outline_dynamic_feed_white_24pt.png");
                // The header object is shared by reference. The filter methods later mutate its
                // CategoryID and FilterTag fields in place, and the section playlist tap then
                // reads them.
                PlaylistHeaderInfo playlistHeaderInfo = new PlaylistHeaderInfo { Title = _homeUserAssetInfoList[0].CategoryName };
                _homeUserImagePlaylist.Tag = playlistHeaderInfo;
                // The section playlist icon opens the distinct list, which filtering replaces with
                // the filtered list.
                _homeUserImagePlaylist.Tag2 = _homeUserDistinctAssetInfoList;
                TapGestureRecognizer tapGestureRecognizerHomeUser = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerHomeUser.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                _homeUserImagePlaylist.GestureRecognizers.Add(tapGestureRecognizerHomeUser);

                // The title takes 80 percent of the bar's width and the playlist icon 20 percent,
                // from the 8:2 star widths.
                var ccTitle = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {Width = new GridLength(8, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)}
                };
                var gridSectionTitle = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = ccTitle
                };
                gridSectionTitle.Children.Add(labelHomeUser, 0, 0);
                gridSectionTitle.Children.Add(_homeUserImagePlaylist, 1, 0);               
                #endregion TitleBar

                //ChipGroup
                _homeUserChipGroup = new SfChipGroup()
                {
                    Type = SfChipsType.Filter,
                    ChipTextColor = Color.White,
                    ChipBackgroundColor = Color.Crimson,
                    SelectedChipBackgroundColor = Color.FromHex("#04044A"),
                    Margin = new Thickness(10, 5, 0, 5),
                };

                //ChipGroup INITIAL "ChipGroup.Items.Add"
                var chipGroup = _homeUserChipGroup; //for readability

                //get all FilterTag from FilterTagInfo table
                var filterTagInfoList = await DB.AppDB.Instance.GetFilterTagsByCategoryIDAsync("HomeUser");
                // These initial chips come from the FilterTagInfo table for the whole category,
                // not for one trainer. They carry only an ID, so clicks go through
                // OnHomeUserFilterTagChip_Clicked with no trainer.
                if (filterTagInfoList != null)
                {
                    foreach (var filterTagInfo in filterTagInfoList)
                    {
                        // The chip ID is the FilterTagID that FilterHomeUserChips compares with
                        // each asset's FilterTagID.
                        var filterTagChip = new FilterChip(Util.NAToEmpty(filterTagInfo.Name))
                        {
                            ID = filterTagInfo.FilterTagID,
                            FontSize = _categoryFilterChipFontSize,
                            TextColor = Color.White,
                            BackgroundColor = Color.Crimson,
                            BorderWidth = 0,
                            BorderColor = Color.Transparent,
                            Margin = 0
                        };
                        filterTagChip.Clicked += OnHomeUserFilterTagChip_Clicked;
                        chipGroup.Items.Add(filterTagChip);
                    }
                }

                //Content-scroll-view
                var scrollViewFilterTags = new ScrollView
                {
                    Content = chipGroup,
                    Orientation = ScrollOrientation.Horizontal,
                    Margin = new Thickness(15, 10, 5, -15)
                };


                #region Section
                // These are four rows: title, trainer picker, filter tags and cards. Star heights
                // split the 280 frame height in the ratio 12:12:20:65. Row 1 stays reserved even
                // when there are no trainers.
                var rowSections = new RowDefinitionCollection()
                {
                    new RowDefinition{Height = new GridLength(12, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(12, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(20, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(65, GridUnitType.Star)},
                };
                var gridSections = new Grid
                {
                    RowSpacing = 4,
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions = rowSections
                };
                gridSections.Children.Add(gridSectionTitle, 0, 0);

                // The picker is added only when at least one trainer belongs to this section.
                // Otherwise row 1 is left empty.
                if (hasTrainers)
                {
                    gridSections.Children.Add(trainersComboBox, 0, 1);
                }

                gridSections.Children.Add(scrollViewFilterTags, 0, 2);
                gridSections.Children.Add(scrollViewHomeUser, 0, 3);

                // HomeUser's card uses the primary app colour. The other two sections use
                // _categoryBackgroundColor.
                var cardFrame = MakeFrame();
               
                cardFrame.Margin = new Thickness(-2, -1, 0, 0);
                // With 280 units and the 12:12:20:65 stars, the rows get about 31, 31, 51 and 167
                // units, before row spacing and margins.
                cardFrame.HeightRequest = 280;
                cardFrame.BackgroundColor = Constants.AppColorPrimary;
                cardFrame.Content = gridSections;
                stackLayoutHomeUser.Children.Add(cardFrame);
                #endregion Section
            }
            return true;
        }

        //Sections-TVP-Targeted-Vibration-Products
        private async Task<bool> BuildTargetedVibrationProductsSection()
        {
            // This has the same structure as BuildHomeUserSection, but with the TVPs category,
            // IsInSectionTVP trainers, black text on light chips, and a grey divider above the
            // card.
            _tvpAssetInfoList = await HoldMe.At.GetAssetsByCategoryAsync("TVPs");
            if ((_tvpAssetInfoList != null) && (_tvpAssetInfoList.Count > 0))
            {
                string sectionTitle = AppResources.AmTargetedVibrationProducts;

                if (_stackContentTVP == null)
                {
                    _stackContentTVP = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 5,
                        Spacing = 10
                    };
                }
                _stackContentTVP.Children.Clear();

                //Sections-scroll-view
                ScrollView scrollViewTVP = new ScrollView
                {
                    Margin = 0,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = _stackContentTVP
                };

                //Section-Content-Chips
                _tvpDistinctAssetInfoList = _tvpAssetInfoList.Select(c => c.VideoID).Distinct().Select(c => _tvpAssetInfoList.FirstOrDefault(r => r.VideoID == c)).ToList();
                List<AssetInfo> distinctList = _tvpDistinctAssetInfoList; //for readability

                List<AssetInfo> aiListToBuild = new List<AssetInfo>();
                if (distinctList[0].Sequence > 0 && distinctList[0].Sequence < 100)
                {
                    await BuildSequencedChips(distinctList, _stackContentTVP);
                }
                else
                {
                    aiListToBuild = distinctList;
                    if (distinctList.Count >= _maxInitialChips)
                    {
                        aiListToBuild = distinctList.GetRange(0, _maxInitialChips);
                    }
                    BuildChips(aiListToBuild, _stackContentTVP);
                }

                if (distinctList.Count > _maxInitialChips)
                {
                    // No header is passed, so the MORE playlist gets a new header titled with the
                    // localized section title, and its dots are black.
                    BuildMOREPlaylistChip(sectionTitle, _stackContentTVP, aiListToBuild, distinctList);
                }

                #region TitleBar
                //Title-Image
                var labelTVP = MakeLabel(sectionTitle);
                labelTVP.Margin = new Thickness(20, 0, 0, 0);

                //TrainerPicker
                var trainersComboBox = MakeTrainerComboBox();
                //if itemsource is exist
                trainersComboBox.SelectionChanged += OnTVPSectionTrainersComboBox_SelectionChanged;
                bool hasTrainers = false;
                var trainerInfoList = await HoldMe.At.GetAllTrainerInfoAsync();
                if (trainerInfoList != null && trainerInfoList.Count > 0)
                {
                    List<TrainerInfo> trainersInSection = trainerInfoList.FindAll(ti => ti.IsInSectionTVP == true);
                    if (trainersInSection != null && trainersInSection.Count > 0)
                    {
                        List<string> trainers = new List<string>();
                        foreach (var trainerInfo in trainersInSection)
                        {
                            trainers.Add(trainerInfo.Name);
                        }

                        hasTrainers = true;
                        trainers.Insert(0, AppResources.TitleAll);
                        trainersComboBox.ComboBoxSource = trainers;

                        //set trainerList for use as Picker.SelectedIndexChanged's argument
                        trainersComboBox.Tag = trainersInSection;
                    }
                }

                //Title-playlist
                _tvpImagePlaylist = MakePlaylistImage(imageName: "outline_dynamic_feed_black_24pt.png");
                // The header title comes from the first raw asset's CategoryName, not from the
                // localized section title used by the label.
                PlaylistHeaderInfo playlistHeaderInfo = new PlaylistHeaderInfo { Title = _tvpAssetInfoList[0].CategoryName };
                _tvpImagePlaylist.Tag = playlistHeaderInfo;
                _tvpImagePlaylist.Tag2 = _tvpDistinctAssetInfoList;
                TapGestureRecognizer tapGestureRecognizerTVP = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerTVP.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                _tvpImagePlaylist.GestureRecognizers.Add(tapGestureRecognizerTVP);

                var ccTitle = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {Width = new GridLength(8, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)}
                };
                var gridSectionTitle = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = ccTitle
                };
                gridSectionTitle.Children.Add(labelTVP, 0, 0);
                gridSectionTitle.Children.Add(_tvpImagePlaylist, 1, 0);
                #endregion TitleBar

                //ChipGroup
                _tvpChipGroup = new SfChipGroup()
                {
                    Type = SfChipsType.Filter,
                    ChipTextColor = _categoryChipTextColor,
                    ChipBackgroundColor = _categoryFilterChipBackgroundColor,
                    SelectedChipBackgroundColor = Constants.AppColorPrimary,
                    Margin = new Thickness(10, 5, 0, 5)
                };

                //ChipGroup INITIAL "ChipGroup.Items.Add"
                var chipGroup = _tvpChipGroup; //for readability

                //get all FilterTag from FilterTagInfo table
                var filterTagInfoList = await DB.AppDB.Instance.GetFilterTagsByCategoryIDAsync("TVPs");
                if (filterTagInfoList != null)
                {
                    foreach (var filterTagInfo in filterTagInfoList)
                    {
                        var filterTagChip = new FilterChip(Util.NAToEmpty(filterTagInfo.Name))
                        {
                            ID = filterTagInfo.FilterTagID,
                            FontSize = _categoryFilterChipFontSize,
                            TextColor = _categoryChipTextColor,
                            BackgroundColor = _categoryFilterChipBackgroundColor,
                            BorderWidth = 0,
                            BorderColor = Color.Transparent,
                            Margin = 0
                        };
                        // These initial chips route through OnTVPFilterTagChip_Clicked and so
                        // filter with no trainer.
                        filterTagChip.Clicked += OnTVPFilterTagChip_Clicked;
                        chipGroup.Items.Add(filterTagChip);
                    }
                }

                //Content-scroll-view
                var scrollViewFilterTags = new ScrollView
                {
                    Content = chipGroup,
                    Orientation = ScrollOrientation.Horizontal,
                    Margin = new Thickness(15, 10, 5, -15)
                };


                #region "section"
                var rowSections = new RowDefinitionCollection()
                {
                    new RowDefinition{Height = new GridLength(12, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(12, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(20, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(65, GridUnitType.Star)},
                };
                var gridSections = new Grid
                {
                    RowSpacing = 4,
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions = rowSections
                };
                gridSections.Children.Add(gridSectionTitle, 0, 0);

                if (hasTrainers)
                {
                    gridSections.Children.Add(trainersComboBox, 0, 1);
                }

                gridSections.Children.Add(scrollViewFilterTags, 0, 2);
                gridSections.Children.Add(scrollViewTVP, 0, 3);

                var cardFrame = MakeFrame();
                cardFrame.Margin = new Thickness(-2, -1, 0, 0);
                cardFrame.HeightRequest = 280;
                cardFrame.BackgroundColor = _categoryBackgroundColor;
                cardFrame.Content = gridSections;

                // The divider is a flat SfButton used only for its gradient background. No click
                // handler is attached.
                var divider = new SfButton
                {
                    HeightRequest = 8,
                    Margin = new Thickness(-5, -5, -5, 0),
                    BackgroundGradient = HoldMe.At.GreyDividerGradientBrush,
                };

                // The divider is added before the card so it sits above the section.
                stackLayoutTVP.Children.Add(divider);
                stackLayoutTVP.Children.Add(cardFrame);
                #endregion "section"
            }
            return true;
        }

        //Sections-CoachTrainer
        private async Task<bool> BuildCoachTrainerSection()
        {
            // This mirrors the TVP section, using the CoachTrainer category,
            // IsInSectionCoachTrainer trainers and "200" as the tag that keeps the whole list.
            _coachTrainerAssetInfoList = await HoldMe.At.GetAssetsByCategoryAsync("CoachTrainer");
            if ((_coachTrainerAssetInfoList != null) && (_coachTrainerAssetInfoList.Count > 0))
            {
                string sectionTitle = AppResources.AmCoachTrainer;

                if (_stackContentCoachTrainer == null)
                {
                    _stackContentCoachTrainer = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 5,
                        Spacing = 10
                    };
                }
                _stackContentCoachTrainer.Children.Clear();

                //Sections-scroll-view
                ScrollView scrollViewCoachTrainer = new ScrollView
                {
                    Margin = 0,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = _stackContentCoachTrainer
                };

                //Section-Content-Chips
                _coachTrainerDistinctAssetInfoList = _coachTrainerAssetInfoList.Select(c => c.VideoID).Distinct().Select(c => _coachTrainerAssetInfoList.FirstOrDefault(r => r.VideoID == c)).ToList();
                List<AssetInfo> distinctList = _coachTrainerDistinctAssetInfoList; //for readability

                List<AssetInfo> aiListToBuild = new List<AssetInfo>();
                if (distinctList[0].Sequence > 0 && distinctList[0].Sequence < 100)
                {
                    await BuildSequencedChips(distinctList, _stackContentCoachTrainer);
                }
                else
                {
                    aiListToBuild = distinctList;
                    if (distinctList.Count >= _maxInitialChips)
                    {
                        aiListToBuild = distinctList.GetRange(0, _maxInitialChips);
                    }
                    BuildChips(aiListToBuild, _stackContentCoachTrainer);
                }

                if (distinctList.Count > _maxInitialChips)
                {
                    // As in TVP, no header is passed, so the MORE playlist is titled with the
                    // localized CoachTrainer title.
                    BuildMOREPlaylistChip(sectionTitle, _stackContentCoachTrainer, aiListToBuild, distinctList);
                }

                #region TitleBar
                //Title-Image
                var labelCoachTrainer = MakeLabel(sectionTitle);
                labelCoachTrainer.Margin = new Thickness(20, 0, 0, 0);

                //TrainerPicker
                var trainersComboBox = MakeTrainerComboBox();
                //if itemsource is exist
                trainersComboBox.SelectionChanged += OnCoachTrainerSectionTrainersComboBox_SelectionChanged;
                bool hasTrainers = false;
                var trainerInfoList = await HoldMe.At.GetAllTrainerInfoAsync();
                if (trainerInfoList != null && trainerInfoList.Count > 0)
                {
                    // Only trainers with IsInSectionCoachTrainer set appear in this section's
                    // picker.
                    List<TrainerInfo> trainersInSection = trainerInfoList.FindAll(ti => ti.IsInSectionCoachTrainer == true);
                    if (trainersInSection != null && trainersInSection.Count > 0)
                    {
                        List<string> trainers = new List<string>();
                        foreach (var trainerInfo in trainersInSection)
                        {
                            trainers.Add(trainerInfo.Name);
                        }

                        hasTrainers = true;
                        trainers.Insert(0, AppResources.TitleAll);
                        trainersComboBox.ComboBoxSource = trainers;

                        //set trainerList for use as Picker.SelectedIndexChanged's argument
                        trainersComboBox.Tag = trainersInSection;
                    }
                }

                //Title-playlist
                _coachTrainerImagePlaylist = MakePlaylistImage(imageName: "outline_dynamic_feed_black_24pt.png");
                PlaylistHeaderInfo playlistHeaderInfo = new PlaylistHeaderInfo { Title = _coachTrainerAssetInfoList[0].CategoryName };
                _coachTrainerImagePlaylist.Tag = playlistHeaderInfo;
                _coachTrainerImagePlaylist.Tag2 = _coachTrainerDistinctAssetInfoList;
                TapGestureRecognizer tapGestureRecognizerCoachTrainer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerCoachTrainer.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                _coachTrainerImagePlaylist.GestureRecognizers.Add(tapGestureRecognizerCoachTrainer);

                var ccTitle = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {Width = new GridLength(8, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)}
                };
                var gridSectionTitle = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = ccTitle
                };
                gridSectionTitle.Children.Add(labelCoachTrainer, 0, 0);
                gridSectionTitle.Children.Add(_coachTrainerImagePlaylist, 1, 0);
                #endregion TitleBar

                //ChipGroup
                _coachTrainerChipGroup = new SfChipGroup()
                {
                    Type = SfChipsType.Filter,
                    ChipTextColor = _categoryChipTextColor,
                    ChipBackgroundColor = _categoryFilterChipBackgroundColor,
                    SelectedChipBackgroundColor = Constants.AppColorPrimary,
                    Margin = new Thickness(10, 5, 0, 5)
                };

                //ChipGroup INITIAL "ChipGroup.Items.Add"
                var chipGroup = _coachTrainerChipGroup; //for readability

                //get all FilterTag from FilterTagInfo table
                var filterTagInfoList = await DB.AppDB.Instance.GetFilterTagsByCategoryIDAsync("CoachTrainer");
                if (filterTagInfoList != null)
                {
                    foreach (var filterTagInfo in filterTagInfoList)
                    {
                        var filterTagChip = new FilterChip(Util.NAToEmpty(filterTagInfo.Name))
                        {
                            ID = filterTagInfo.FilterTagID,
                            FontSize = _categoryFilterChipFontSize,
                            TextColor = _categoryChipTextColor,
                            BackgroundColor = _categoryFilterChipBackgroundColor,
                            BorderWidth = 0,
                            BorderColor = Color.Transparent,
                            Margin = 0
                        };
                        filterTagChip.Clicked += OnCoachTrainerFilterTagChip_Clicked;
                        chipGroup.Items.Add(filterTagChip);
                    }
                }

                //Content-scroll-view
                var scrollViewFilterTags = new ScrollView
                {
                    Content = chipGroup,
                    Orientation = ScrollOrientation.Horizontal,
                    Margin = new Thickness(15, 10, 5, -15)
                };


                #region "section"
                var rowSections = new RowDefinitionCollection()
                {
                    new RowDefinition{Height = new GridLength(12, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(12, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(20, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(65, GridUnitType.Star)},
                };
                var gridSections = new Grid
                {
                    RowSpacing = 4,
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions = rowSections
                };
                gridSections.Children.Add(gridSectionTitle, 0, 0);

                if (hasTrainers)
                {
                    gridSections.Children.Add(trainersComboBox, 0, 1);
                }

                gridSections.Children.Add(scrollViewFilterTags, 0, 2);
                gridSections.Children.Add(scrollViewCoachTrainer, 0, 3);

                var cardFrame = MakeFrame();
                cardFrame.Margin = new Thickness(-2, -1, 0, 0);
                cardFrame.HeightRequest = 280;
                cardFrame.BackgroundColor = _categoryBackgroundColor;
                cardFrame.Content = gridSections;

                var divider = new SfButton
                {
                    HeightRequest = 8,
                    Margin = new Thickness(-5, -5, -5, 0),
                    BackgroundGradient = HoldMe.At.GreyDividerGradientBrush,
                };

                stackLayoutCoachTrainer.Children.Add(divider);
                stackLayoutCoachTrainer.Children.Add(cardFrame);
                // The extra bottom margin on Android keeps the last section clear of the screen
                // bottom under the negative margins set in SetBackgroundImageShared.
                if (AppDevice.IsAndroid)
                {
                    stackLayoutCoachTrainer.Margin = new Thickness(0, 0, 0, 100);
                }
                #endregion "section"
            }
            return true;
        }


        //Sequenced chips
        private async Task<int> BuildSequencedChips(List<AssetInfo> aiList, StackLayout stackLayout)
        {
            // chipCount counts only the cards this call places. Cards already in the row do not
            // count toward the limit of 10.
            int chipCount = 0;
            if ((aiList != null) && (stackLayout != null))
            {
                AssetInfo aiPlaylistChip = null;
                List<AssetInfo> listSequenceNumber = null;
                List<AssetInfo> aiListToBuild = new List<AssetInfo>();

                // Only sequence slots 1 through _maxInitialChips (10) are scanned. Each slot that
                // has at least one asset produces exactly one chip and adds one to chipCount. If
                // the slot's category is active, that chip is a named playlist chip holding every
                // asset in the slot; otherwise the slot's assets are built as plain chips.
                for (int sequenceNumber =1; sequenceNumber <= _maxInitialChips; ++sequenceNumber)
                {
                    aiListToBuild.Clear(); //Reset for building Chips-With-PlaylistName (3-dots)
                    // One slot can hold several assets. For example, three assets with Sequence 2
                    // become a single playlist chip whose playlist is those three assets.
                    listSequenceNumber = aiList.FindAll(ai => ai.Sequence == sequenceNumber);
                    if (listSequenceNumber != null)
                    {
                        if (listSequenceNumber.Count > 0)
                        {
                            PlaylistHeaderInfo playlistHeaderInfo = null;

                            // The category lookup uses the first asset of the slot, so all assets
                            // sharing a sequence number are treated as one category.
                            var categoryNameIDInfo = await DB.AppDB.Instance.GetCategoryNameIDInfoAsync(listSequenceNumber[0].CategoryNameID);
                            if (categoryNameIDInfo != null) {
                                if (categoryNameIDInfo.IsActive == true)
                                {
                                    // This is a synthetic asset used only to draw the playlist
                                    // chip. It takes its title from the category and its images
                                    // from the slot's first asset, and it has no VideoID.
                                    aiPlaylistChip = new AssetInfo
                                    {
                                        Title = categoryNameIDInfo.CategoryName,
                                        Description = categoryNameIDInfo.PlaylistDescription,
                                        ImageName = listSequenceNumber[0].ImageName,
                                        ImageUrl = listSequenceNumber[0].ImageUrl,
                                        XImageUrl = listSequenceNumber[0].XImageUrl
                                    };

                                    playlistHeaderInfo = new PlaylistHeaderInfo
                                    {
                                        Title = categoryNameIDInfo.CategoryName,
                                        PlaylistDescription = categoryNameIDInfo.PlaylistDescription,
                                    };

                                    ++chipCount;
                                    aiListToBuild.Add(aiPlaylistChip);
                                    BuildChips(aiListToBuild, stackLayout,
                                        listSequenceNumber, playlistHeaderInfo);
                                }
                                else
                                {
                                    // An inactive category or a missing category row still counts
                                    // as one chip, but its assets are shown individually with no
                                    // playlist header.
                                    ++chipCount;
                                    BuildChips(listSequenceNumber, stackLayout);
                                }
                            }
                            else
                            {
                                ++chipCount;
                                BuildChips(listSequenceNumber, stackLayout);
                            }
                        }
                    }
                }


                //Build additional chips
                if (chipCount <= _maxInitialChips) { 
                    // The fill-up pass runs only when fewer cards were placed than there are
                    // assets. For example, if slots 1 and 2 were filled (chipCount 2) from 8
                    // assets, up to 8 further assets with Sequence above 10 are added, stopping
                    // when chipCount reaches 10.
                    if (chipCount < aiList.Count)
                    {
                        int remaining = _maxInitialChips - chipCount;
                        if (remaining > 0)
                        {
                            aiListToBuild.Clear(); //Reset for building Chips-With-PlaylistName (3-dots)
                            foreach (var ai in aiList)
                            {
                                if (chipCount >= _maxInitialChips)
                                {
                                    break;
                                }

                                if (ai != null)
                                {
                                    // Only assets with Sequence above 10, or exactly 99, qualify
                                    // here. Sequence 0 or negative values are never shown by this
                                    // method.
                                    if (ai.Sequence > _maxInitialChips || ai.Sequence == 99)
                                    {
                                        // Qualifying assets are collected in list order and become
                                        // individual cards, appended after the slot cards.
                                        aiListToBuild.Add(ai);
                                        ++chipCount;
                                    }
                                }
                            }

                            if (aiListToBuild.Count > 0)
                            {
                                // All extra assets are built in one BuildChips call with no
                                // playlist, so each card opens its own asset.
                                BuildChips(aiListToBuild, stackLayout);
                            }
                        }
                    }
                }
            }
            // The returned count is the number of chips placed, not the number of assets. A
            // playlist chip for five assets counts as 1.
            return chipCount;
        }

        //Build chip-container for multiple AssetInfo
        private void BuildChips(List<AssetInfo> aiList, StackLayout stackContent,
            List<AssetInfo> assetInfoPlaylist = null, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            // A null or empty list adds nothing to the row.
            if (aiList != null)
            {
                if (aiList.Count > 0)
                {
                    CardViewChip cardViewChip = new CardViewChip();
                    // BuildCardViewChips turns each asset into a card. When assetInfoPlaylist is
                    // given, the single chip opens that playlist instead of its own asset.
                    BuildCardViewChips buildCardViewChips = new BuildCardViewChips(aiList, 100, assetInfoPlaylist, playlistHeaderInfo);
                    if (buildCardViewChips != null)
                    {
                        // CardViewCollection gives one card per asset in aiList. For a playlist
                        // card, aiList holds only the single synthetic asset.
                        var cardViewCollection = buildCardViewChips.CardViewCollection;
                        if (cardViewCollection != null)
                        {
                            var cardViewSpacing = new Thickness(10, 0, 0, 0);
                            foreach (var cardViewInfo in cardViewCollection)
                            {
                                if (cardViewInfo != null)
                                {
                                    if (cardViewInfo.PlayButton != null)
                                    {
                                        // Play buttons and card taps are wired here, once per
                                        // built card. The handlers read the asset back from the
                                        // card's Tag properties, so these cards must carry them.
                                        cardViewInfo.PlayButton.Clicked += OnChipPlayButton_Clicked;
                                    }

                                    var cardViewFrame = cardViewInfo.CardFrame;
                                    if (cardViewFrame != null)
                                    {
                                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
                                        {
                                            NumberOfTapsRequired = 1
                                        };
                                        tapGestureRecognizer.Tapped += OnChipGestureReconizer_Tapped;
                                        cardViewFrame.GestureRecognizers.Add(tapGestureRecognizer);

                                        // The same Thickness instance is shared by every card in
                                        // the row, giving a 10-unit left gap between cards.
                                        cardViewFrame.Margin = cardViewSpacing;
                                        // Cards are appended, so callers clear the row first
                                        // whenever they replace its contents.
                                        stackContent.Children.Add(cardViewFrame);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // A filter's result gets sequenced chips, or, when unsequenced, its first chips as the
        // section's first build does.
        private async Task BuildFilteredChips(List<AssetInfo> filteredList, StackLayout stackContent)
        {
            // For example, a filtered list whose first asset has Sequence 0 shows at most its
            // first 10 assets as plain cards, while one starting with Sequence 4 is laid out by
            // slot. An empty list goes to BuildSequencedChips, which adds nothing for it.
            if (filteredList.Count > 0 && (filteredList[0].Sequence < 1 || filteredList[0].Sequence > 99))
            {
                BuildChips(filteredList.Take(_maxInitialChips).ToList(), stackContent);
            }
            else
            {
                await BuildSequencedChips(filteredList, stackContent);
            }
        }

        //Filter-ONLY_HomeUser-chips by id
        private async Task<bool> FilterHomeUserChips(FilterChip filterChip, string trainerID = "All")
        {
            // Filtering starts from the distinct list and narrows it by tag and, when given, by
            // trainer. The result replaces the row, the icon's list and the header's filter
            // fields.
            if ((_homeUserAssetInfoList != null) && (filterChip != null))
            {
                var filteredList = _homeUserDistinctAssetInfoList;
                // Both the literal "All" default and the localized "All" title mean no trainer
                // restriction.
                if (Util.IsSameStringIgnoreCase(trainerID, "All") || Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                {
                    // Chip ID "100" is the section's catch-all tag here. It keeps the full
                    // distinct list instead of filtering by tag.
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "100"))
                    {
                        // Filtering runs on the raw list, not the distinct one, so a video tagged
                        // twice can appear twice.
                        filteredList = _homeUserAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID);
                    }
                }
                else
                {
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "100"))
                    {
                        // With a trainer, an asset must match both the tag and the TrainerID. For
                        // example, tag 105 with trainer T2 keeps only T2's assets tagged 105.
                        filteredList = _homeUserAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID && ai.TrainerID == trainerID);
                    }
                }

                if (filteredList != null && filteredList.Count > 0)
                {
                    // The section header is updated so the playlist icon opens with the chosen
                    // tag's context.
                    PlaylistHeaderInfo playlistHeaderInfo = _homeUserImagePlaylist.Tag as PlaylistHeaderInfo;
                    if (playlistHeaderInfo != null)
                    {
                        playlistHeaderInfo.CategoryID = "HomeUser";
                        playlistHeaderInfo.FilterTagID = filterChip.ID;
                        playlistHeaderInfo.FilterTagName = filterChip.Name;
                    }

                    List<AssetInfo> aiListToBuild = filteredList;
                    // The icon's Tag2 now points at the filtered list, so the section playlist
                    // icon opens only what the filter kept.
                    _homeUserImagePlaylist.Tag2 = filteredList;
                    _stackContentHomeUser.Children.Clear();
                    await BuildFilteredChips(aiListToBuild, _stackContentHomeUser);
                    // For example, 14 filtered assets show up to 10 cards plus MORE, and MORE
                    // opens all 14 under the tag-updated header.
                    if (filteredList.Count > _maxInitialChips)
                    {
                        BuildMOREPlaylistChip(filteredList[0].CategoryName, _stackContentHomeUser, aiListToBuild,
                            filteredList, playlistHeaderInfo, "white");
                    }

                    //Analytics-Code
                    var tapLocationOnHome = "HomeUserFilterTag";
                    var filterTagName = GetFilterTagNameEnglish(filterChip.ID);
                    // The analytics call is started without awaiting, so this method continues
                    // before the event is sent.
                    AnalyticsAppTrackingAsync("OnHome_HomeUser_FilterTag", "HomeUser", "Home", tapLocationOnHome, "HomeChip",
                        "FilterTag", filterChip.ID, filterTagName);
                    //Analytics-Code
                }
                else
                {
                    // The default card gets an empty title, the localized no-videos message, and
                    // "NA" as its third argument.
                    var cardViewChip = new CardViewChip();
                    // An empty filter result replaces the row with a single "no videos" card, so
                    // the row is never left blank.
                    var frame = cardViewChip.MakeDefaultCard(string.Empty, AppResources.MessageNoVideos, "NA", 100);

                    _stackContentHomeUser.Children.Clear();
                    _stackContentHomeUser.Children.Add(frame);
                }
            }
            return true;
        }

        //Filter-chips by id
        private async Task<bool> FilterCoachTrainerChips(FilterChip filterChip, string trainerID = "All")
        {
            // Unlike the HomeUser version, an empty result still updates the header and icon,
            // clears the row and adds no card, because BuildFilteredChips builds nothing for an
            // empty list. Analytics is then logged as usual.
            if ((_coachTrainerAssetInfoList != null))
            {
                var filteredList = _coachTrainerDistinctAssetInfoList;
                if (Util.IsSameStringIgnoreCase(trainerID, "All") || Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                {
                    // For CoachTrainer, "200" plays the role that "100" plays for HomeUser: the
                    // full distinct list is kept.
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "200"))
                    {
                        filteredList = _coachTrainerAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID);
                    }
                }
                else
                {
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "200"))
                    {
                        filteredList = _coachTrainerAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID && ai.TrainerID == trainerID);
                    }
                }

                if (filteredList != null)
                {
                    PlaylistHeaderInfo playlistHeaderInfo = _coachTrainerImagePlaylist.Tag as PlaylistHeaderInfo;
                    if (playlistHeaderInfo != null)
                    {
                        playlistHeaderInfo.CategoryID = "CoachTrainer";
                        playlistHeaderInfo.FilterTagID = filterChip.ID;
                        playlistHeaderInfo.FilterTagName = filterChip.Name;
                    }

                    List<AssetInfo> aiListToBuild = filteredList;
                    _coachTrainerImagePlaylist.Tag2 = filteredList;
                    _stackContentCoachTrainer.Children.Clear();
                    await BuildFilteredChips(aiListToBuild, _stackContentCoachTrainer);
                    if (filteredList.Count > _maxInitialChips)
                    {
                        BuildMOREPlaylistChip(filteredList[0].CategoryName, _stackContentCoachTrainer, aiListToBuild,
                            filteredList, playlistHeaderInfo);
                    }

                    //Analytics-Code
                    var tapLocationOnHome = "HomeCoachTrainerFilterTag";
                    var filterTagName = GetFilterTagNameEnglish(filterChip.ID);
                    AnalyticsAppTrackingAsync("OnHome_CoachTrainer_FilterTag", "CoachTrainer", "Home", tapLocationOnHome, "HomeChip",
                        "FilterTag", filterChip.ID, filterTagName);
                    //Analytics-Code
                }
            }
            return true;
        }

        //Filter-chips by id
        private async Task<bool> FilterTVPChips(FilterChip filterChip, string trainerID = "All")
        {
            // This matches the HomeUser version except for the "300" catch-all tag, the TVPs
            // header values, and black dots on the MORE chip.
            if ((_tvpAssetInfoList != null) && (filterChip != null))
            {
                var filteredList = _tvpDistinctAssetInfoList;
                if (Util.IsSameStringIgnoreCase(trainerID, "All") || Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                {
                    // For TVPs, "300" is the catch-all tag. An empty result leaves the current row
                    // unchanged.
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "300"))
                    {
                        filteredList = _tvpAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID);
                    }
                }
                else
                {
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "300"))
                    {
                        filteredList = _tvpAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID && ai.TrainerID == trainerID);
                    }
                }

                if (filteredList != null)
                {
                    if (filteredList.Count > 0)
                    {
                        PlaylistHeaderInfo playlistHeaderInfo = _tvpImagePlaylist.Tag as PlaylistHeaderInfo;
                        if (playlistHeaderInfo != null)
                        {
                            playlistHeaderInfo.CategoryID = "TVPs";
                            playlistHeaderInfo.FilterTagID = filterChip.ID;
                            playlistHeaderInfo.FilterTagName = filterChip.Name;
                        }

                        List<AssetInfo> aiListToBuild = filteredList;
                        _tvpImagePlaylist.Tag2 = filteredList;
                        _stackContentTVP.Children.Clear();
                        await BuildFilteredChips(aiListToBuild, _stackContentTVP);
                        if (filteredList.Count > _maxInitialChips)
                        {
                            BuildMOREPlaylistChip(filteredList[0].CategoryName, _stackContentTVP, aiListToBuild,
                                filteredList, playlistHeaderInfo);
                        }

                        //Analytics-Code
                        var tapLocationOnHome = "HomeTVPsFilterTag";
                        var filterTagName = GetFilterTagNameEnglish(filterChip.ID);
                        AnalyticsAppTrackingAsync("OnHome_TVPs_FilterTag", "TVPs", "Home", tapLocationOnHome, "HomeChip",
                            "FilterTag", filterChip.ID, filterTagName);
                        //Analytics-Code
                    }
                }
            }
            return true;
        }

        #region Action-Chips

        //Filter chips
        private void ToggleChipState(FilterChip chip)
        {
            // This flips a chip between the two looks that SelectChip and DeselectChip set. A null
            // chip is ignored.
            if (chip != null)
            {
                if (!chip.IsSelected)
                    SelectChip(chip);
                else
                    DeselectChip(chip);
            }
        }


        private void SelectChip(FilterChip chip)
        {
            if (chip != null)
            {
                chip.IsSelected = true;
                // Crimson marks HomeUser chips, which toggle to Gray when selected. Other chips
                // switch to the primary colour with white text. DeselectChip reverses this by
                // checking for Gray, so these two colour pairs must stay in step.
                if (chip.BackgroundColor == Color.Crimson)
                {
                    chip.BackgroundColor = Color.Gray;
                }
                else
                {
                    chip.TextColor = Color.White;
                    chip.BackgroundColor = Constants.AppColorPrimary;
                }
            }
        }

        private void DeselectChip(FilterChip chip)
        {
            if (chip != null)
            {
                chip.IsSelected = false;
                // A Gray chip is a selected HomeUser chip and goes back to Crimson. Any other chip
                // gets the default light colours, even if it was first built with different ones.
                if (chip.BackgroundColor == Color.Gray)
                {
                    chip.BackgroundColor = Color.Crimson;
                }
                else
                {
                    chip.TextColor = _categoryChipTextColor;
                    chip.BackgroundColor = _categoryFilterChipBackgroundColor;
                }
            }
        }

        private async void OnLogOutButtonClicked(object sender, EventArgs e)
        {
            await DoLogoutInUnderConstruction();
        }

        /// <summary>
        /// Appends a sign-out button to the end of mainStackContent and wires it to
        /// DoLogoutInUnderConstruction.
        /// </summary>
        private void AddLogoutButton()
        {
            var actionButtonLogout = new ActionButtonFlat(AppResources.SignOut)
            {
                FontSize = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            mainStackContent.Children.Add(actionButtonLogout);
            actionButtonLogout.Clicked += OnLogOutButtonClicked;
        }

        private async Task DoLogoutInUnderConstruction() {
            // Local login state and token are cleared before navigation, so the sign-up page
            // starts signed out.
            LocalPref.SetIsLoggedIn(false);
            LocalPref.SetAccessToken(string.Empty);

            // The cached user response is cleared at the same time as the stored token.
            HoldMe.At.SetUserInfoResponse(null);

            // The sign-up page is inserted beneath the current root, then everything above it is
            // popped, leaving the sign-up page as the only page.
            if (Navigation.NavigationStack.FirstOrDefault() != null)
            {
                //Loading for smooth-transition during BACK
                using (UserDialogs.Instance.Loading("...", null, null, true))
                {
                    Navigation.InsertPageBefore(new SignUpPage(), Navigation.NavigationStack.First());
                    await Navigation.PopToRootAsync();
                }
            }
        }
        #endregion Action-Chips

        #region OneSignal Push Notification

        /// <summary>
        /// Subscribed in InitOneSignalPushNotificationService. It passes the notification's
        /// additional data to DoHandleNotificationOpened, which uses the same GoTo methods as
        /// in-app actions.
        /// </summary>
        private void OnOneSignal_NotificationOpened(NotificationOpenedResult result)
        {            
            // The keys come from the notification's additional data: ToPage, ToPlaylistID or
            // ToVideoID. A notification without additional data is only logged.
            Dictionary<string, object> actionData = result.notification.additionalData;
            if (actionData != null) //must be set in NotifManager at back end
            {
                //when Post Push notification is clicked 
                // in the Message body box we can add "ToPage: HomePage/MePage/..."
                // in the Optional additional data box we can add "Key: ToPage, Value: HomePage/MePage/..."
                DoHandleNotificationOpened(actionData);
            }
            else
            {
                AnalyticsAppTrackingAsync("OnPushNormal_NoPage", "PushNotification", "NormalPush", "NormalPushNoPage", "NoPage", "NoPage", "NoPage", "NoPage");
            }
        }
        private Notification OnOneSignal_NotificationReceived(Notification notification)
        {            
            // The group message is logged as the final analytics field for received notifications.
            AnalyticsAppTrackingAsync("OnPushNormal_Received", "PushReceived", "NormalPush", "NormalPushReceived", "NoPage", "NoPage", "NoPage", notification.groupMessage);

            // The notification is returned unchanged, so OneSignal still displays it in the
            // foreground.
            return notification;
        }

        private void OnOneSignal_InAppMessageTriggeredAction(InAppMessageAction inAppMessageAction)
        {            
            //when In-App-Push notification action is clicked 
            // in the OneSignal In-App Push Trigger we can add "pagename: Test" and delay etc in msg
            // in the OneSignal In-App Push Effects we can add "On Action Taken action with action name = 444" 

            var actionName = inAppMessageAction.clickName;
            // An empty or NA click name logs a no-page event instead of navigating.
            if (Util.NotEmptyNotNA(actionName))
            {
                DoHandleInAppMessageClicked(actionName);
            }
            else
            {
                AnalyticsAppTrackingAsync("OnPushInApp_NoPage", "PushNotification", "InAppPush", "InAppPushNoPage", "NoPage", "NoPage", "NoPage", "NoPage");
            }
        }

        private void DoHandleInAppMessageClicked(string actionName)
        {
            bool found = false;
            if (Util.NotEmptyNotNA(actionName))
            {
                #region "to page"
                // In-app action names carry the target after a prefix. For example,
                // "ToPage_MePage" yields "MePage". A prefix with nothing after it counts as not
                // found.
                if (actionName.StartsWith("ToPage_"))
                {
                    string pageName = actionName.Substring("ToPage_".Length);
                    if (Util.NotEmptyNotNA(pageName))
                    {
                        found = true;
                        GoToPage(_pushTypeInApp, pageName);
                    }
                }
                #endregion
                #region "to playlist"
                else if (actionName.StartsWith("ToPlaylistID_"))
                {
                    // For example, "ToPlaylistID_105" looks for HomeUser assets with
                    // CategoryNameID 105. The prefix checks are case-sensitive, so
                    // "toplaylistid_105" falls through to the no-page event.
                    string playlistID = actionName.Substring("ToPlaylistID_".Length);
                    if (Util.NotEmptyNotNA(playlistID))
                    {
                        found = true;
                        GoToPlaylist(_pushTypeInApp, playlistID);
                    }
                }
                #endregion
                #region "to video"
                else if (actionName.StartsWith("ToVideoID_"))
                {
                    // For example, "ToVideoID_v1" passes "v1" to GoToVideo, which searches every
                    // stored asset for that VideoID.
                    string videoID = actionName.Substring("ToVideoID_".Length);
                    if (Util.NotEmptyNotNA(videoID))
                    {
                        found = true;
                        GoToVideo(_pushTypeInApp, videoID);
                    }
                }
                #endregion
            }

            if(!found)
            {
                AnalyticsAppTrackingAsync("OnPushInApp_NoPage", "PushNotification", "InAppPush", "InAppPushNoPage", "NoPage", "NoPage", "NoPage", "NoPage");
            }
        }

        //DoHandleInAppMessageClicked & DoHandleNotificationOpened & GoToPage & GoToPlaylist & GoToVideo
        private void DoHandleNotificationOpened(Dictionary<string, object> actionData)
        {
            // found only records that a recognised key was present. The GoTo methods are started
            // without awaiting, so it is set before any navigation has run.
            bool found = false;
            if (actionData != null && actionData.Count > 0)
            {
                #region "to page"
                // Each key is checked on its own, so a payload with both ToPage and ToPlaylistID
                // triggers both navigations.
                if (actionData.ContainsKey("ToPage"))
                {
                    if (actionData.TryGetValue("ToPage", out var pageName))
                    {
                        found = true;
                        // The value is read with ToString(). A null value stored under the key
                        // would throw here.
                        GoToPage(_pushTypeNormal, pageName.ToString());
                    }
                }
                #endregion
                #region "to playlist"
                if (actionData.ContainsKey("ToPlaylistID"))
                {
                    if (actionData.TryGetValue("ToPlaylistID", out var playlistID))
                    {
                        found = true;
                        GoToPlaylist(_pushTypeNormal, playlistID.ToString());
                    }
                }
                #endregion
                #region "to video"
                if (actionData.ContainsKey("ToVideoID"))
                {
                    if (actionData.TryGetValue("ToVideoID", out var videoID))
                    {
                        found = true;
                        GoToVideo(_pushTypeNormal, videoID.ToString());
                    }
                }
                #endregion
            }

            if(!found)
            {
                AnalyticsAppTrackingAsync("OnPushNormal_NoPage", "PushNotification", "NormalPush", "NormalPushNoPage", "NoPage", "NoPage", "NoPage", "NoPage");
            }
        }

        private async Task GoToPage(string pushNotificationType, string pageName)
        {
            // Tab targets change SelectedItem on the shared main page instead of pushing a page,
            // so they work from whichever page is showing.
            switch(pageName)
            {
                // The tab indexes follow the main page's children: Me, Trainers, Home, REV,
                // Settings. An unknown page name falls back to the Home tab.
                case "HomePage":
                    HoldMe.At.AppMainPage.SelectedItem = HoldMe.At.AppMainPage.Children[2];
                    break;
                case "MePage":
                    HoldMe.At.AppMainPage.SelectedItem = HoldMe.At.AppMainPage.Children[0];
                    break;
                case "TrainersPage":
                    HoldMe.At.AppMainPage.SelectedItem = HoldMe.At.AppMainPage.Children[1];
                    break;
                case "SettingsPage":
                    HoldMe.At.AppMainPage.SelectedItem = HoldMe.At.AppMainPage.Children[4];
                    break;
                case "DetailsPage":
                    await Navigation.PushAsync(new DetailsPage(null));
                    break;
                case "PlaylistPage":
                    // The page name itself is passed as the playlist ID, so GoToPlaylist looks for
                    // CategoryNameID "PlaylistPage".
                    GoToPlaylist(pushNotificationType, pageName);
                    break;
                // TrainerBioPage performs no navigation but is still logged as a page visit below.
                case "TrainerBioPage":
                    break;
                default:
                    HoldMe.At.AppMainPage.SelectedItem = HoldMe.At.AppMainPage.Children[2];
                    break;
            }

            // Analytics runs after the switch for every page name, including unknown ones that
            // fell back to the Home tab.
            if (Util.IsSameStringCaseSensitive(pushNotificationType, _pushTypeInApp))
            {
                AnalyticsAppTrackingAsync("OnPushInApp_ToPage", "PushNotification", "InAppPush", "InAppPushToPage", pageName, pageName, pageName, pageName);
            }
            else if (Util.IsSameStringCaseSensitive(pushNotificationType, _pushTypeNormal))
            {
                AnalyticsAppTrackingAsync("OnPushNormal_ToPage", "PushNotification", "NormalPush", "NormalPushToPage", pageName, pageName, pageName, pageName);
            }
        }

        private async Task<bool> GoToPlaylist(string pushNotificationType, string playlistID)
        {
            if (Util.NotEmptyNotNA(playlistID))
            {
                if (_homeUserDistinctAssetInfoList != null && _homeUserDistinctAssetInfoList.Count > 0)
                {
                    // Push playlists are resolved only against the HomeUser section's current
                    // distinct list, matched by CategoryNameID. If that section has not been
                    // built, nothing opens.
                    List<AssetInfo> aiList = _homeUserDistinctAssetInfoList.FindAll(ai => ai.CategoryNameID == playlistID);
                    if (aiList != null)
                    {
                        //sort list based on PlaylistSequence
                        aiList = aiList.OrderBy(sequence => sequence.PlaylistSequence).ToList();
                        //sort list based on PlaylistSequence
                        var categoryNameIDInfoList = await HoldMe.At.GetAllCategoryNameIDInfoAsync();
                        if (categoryNameIDInfoList != null)
                        {
                            var categoryNameIDInfo = categoryNameIDInfoList.Find(x => x.CategoryNameID == playlistID);
                            if (categoryNameIDInfo != null)
                            {
                                var playlistHeaderInfo = new PlaylistHeaderInfo
                                {
                                    CategoryID = "HomeUser", //just arbitray
                                    Title = categoryNameIDInfo.CategoryName,
                                    PlaylistDescription = categoryNameIDInfo.PlaylistDescription,
                                };
                                // This is a single asset opens its details page, and several open
                                // the playlist. An empty match list opens nothing.
                                await NavigateToPlaylistOrDetailsPage(aiList, playlistHeaderInfo);
                                if (Util.IsSameStringCaseSensitive(pushNotificationType, _pushTypeInApp))
                                {
                                    AnalyticsAppTrackingAsync("OnPushInApp_Playlist", "PushNotification", "InAppPush", "InAppPushPlaylist", "Playlist", "Playlist", playlistID, playlistHeaderInfo.Title);
                                }
                                else if (Util.IsSameStringCaseSensitive(pushNotificationType, _pushTypeNormal))
                                {
                                    AnalyticsAppTrackingAsync("OnPushNormal_Playlist", "PushNotification", "NormalPush", "NormalPushPlaylist", "Playlist", "Playlist", playlistID, playlistHeaderInfo.Title);
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        private async Task<bool> GoToVideo(string pushNotificationType, string videoID)
        {
            if (Util.NotEmptyNotNA(videoID))
            {
                // Videos are searched across every stored asset, not only those on the home page.
                // The ID is trimmed before comparing, so " v1 " matches VideoID v1.
                List<AssetInfo> aiList = await HoldMe.At.GetAllAssetsAsync();
                var assetInfo = aiList?.Find(ai => ai.VideoID == videoID.Trim());
                if (assetInfo != null)
                {
                    // A one-item list takes the details branch of NavigateToPlaylistOrDetailsPage,
                    // with no playlist header.
                    await NavigateToPlaylistOrDetailsPage(new List<AssetInfo> { assetInfo });
                    if (Util.IsSameStringCaseSensitive(pushNotificationType, _pushTypeInApp))
                    {
                        AnalyticsAppTrackingAsync("OnPushInApp_Video", "PushNotification", "InAppPush", "InAppPushVideo", "Video", "Video", videoID, assetInfo.Title);
                    }
                    else if (Util.IsSameStringCaseSensitive(pushNotificationType, _pushTypeNormal))
                    {
                        AnalyticsAppTrackingAsync("OnPushNormal_Video", "PushNotification", "NormalPush", "NormalPushVideo", "Video", "Video", videoID, assetInfo.Title);
                    }
                }
            }
            return true;
        }
        #endregion OneSignal Push Notification

        private async Task<bool> DoBuildHomeUserSectionChips_FilteredByTrainer(string trainerName, List<TrainerInfo> trainerList)
        {
            // The trainer ID starts as the localized "All" and is replaced by a real ID only when
            // a specific trainer name is chosen.
            string trainerID = AppResources.TitleAll;
            if (Util.NotEmptyNotNA(trainerID))
            {
                if (!Util.IsSameStringIgnoreCase(trainerName, AppResources.TitleAll))
                {
                    // The picked name and the section's trainer list go to GetTrainerIDByName. An
                    // empty or NA result skips everything below.
                    trainerID = GetTrainerIDByName(trainerName, trainerList);
                }


                if (Util.NotEmptyNotNA(trainerID))
                {
                    List<AssetInfo> aiList;
                    if (Util.IsSameStringIgnoreCase(trainerName, AppResources.TitleAll))
                    {
                        // Choosing All reloads the whole category, and a trainer reloads only that
                        // trainer's assets. Either way the raw field is replaced, so later tag
                        // filters search only this list.
                        aiList = _homeUserAssetInfoList = await HoldMe.At.GetAssetsByCategoryAsync("HomeUser");
                    }
                    else
                    {
                        aiList = _homeUserAssetInfoList = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "HomeUser");
                    }

                    //check
                    if (aiList != null && aiList.Count > 0)
                    {
                        // Tag chips are rebuilt for the trainer before the row, so their Tag2
                        // carries the trainer ID into later clicks.
                        await DoBuildSectionFilterTags(_homeUserChipGroup, Color.White, Color.Crimson, trainerID, "HomeUser");

                        if (_homeUserChipGroup.Items != null)
                        {
                            // If the trainer has only one filter tag, it is selected and applied
                            // directly. Otherwise the full row is rebuilt.
                            if (_homeUserChipGroup.Items.Count == 1)
                            {
                                //home user does not have "All" at index:0 now.
                                if (_homeUserChipGroup.Items[0] is FilterChip filterChip)
                                {
                                    // Marking the single chip selected and filtering by it shows
                                    // exactly that tag's cards for the trainer.
                                    filterChip.IsSelected = true;
                                    FilterHomeUserChips(filterChip, trainerID);
                                }
                            } 
                            else
                            {
                                // With zero tags or several, the row is rebuilt from the trainer's
                                // whole list and the chips stay unselected.
                                await DoBuildSection_HorizontalChips("HomeUser", aiList, _stackContentHomeUser, _homeUserDistinctAssetInfoList, _homeUserImagePlaylist, "white");
                            }
                        }

                        // The trainer ID fills both final analytics fields. For All it is the
                        // localized All text.
                        AnalyticsAppTrackingAsync("OnHome_HomeUser_FilterByTrainer", "HomeUser", "Home", "HomeUserFilterByTrainer", "HomeChip", "FilterByTrainer", trainerID, trainerID);
                    }
                }
            }
            return true;
        }

        private async Task<bool> DoBuildTVPSectionChips_FilteredByTrainer(string trainerName, List<TrainerInfo> trainerList)
        {
            // This follows the HomeUser picker flow, using TVPs data, TVP chip colours and black
            // MORE dots.
            string trainerID = AppResources.TitleAll;
            if (Util.NotEmptyNotNA(trainerID))
            {
                if (!Util.IsSameStringIgnoreCase(trainerName, AppResources.TitleAll))
                {
                    trainerID = GetTrainerIDByName(trainerName, trainerList);
                }


                if (Util.NotEmptyNotNA(trainerID))
                {
                    List<AssetInfo> aiList;
                    if (Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                    {
                        aiList = _tvpAssetInfoList = await HoldMe.At.GetAssetsByCategoryAsync("TVPs");
                    }
                    else
                    {
                        aiList = _tvpAssetInfoList = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "TVPs");
                    }

                    //check
                    if (aiList != null && aiList.Count > 0)
                    {
                        await DoBuildSectionFilterTags(_tvpChipGroup, _categoryChipTextColor, _categoryFilterChipBackgroundColor, trainerID, "TVPs");

                        if (_tvpChipGroup.Items != null)
                        {
                            if (_tvpChipGroup.Items.Count == 1)
                            {
                                //tvp does not have "All" at index:0 now.
                                if (_tvpChipGroup.Items[0] is FilterChip filterChip)
                                {
                                    filterChip.IsSelected = true;
                                    FilterTVPChips(filterChip, trainerID);
                                }
                            }
                            else
                            {
                                await DoBuildSection_HorizontalChips("TVPs", aiList, _stackContentTVP, _tvpDistinctAssetInfoList, _tvpImagePlaylist, "black");
                            }
                        }

                        AnalyticsAppTrackingAsync("OnHome_TVP_FilterByTrainer", "TVPs", "Home", "TVPFilterByTrainer", "HomeChip", "FilterByTrainer", trainerID, trainerID);
                    }
                }
            }
            return true;
        }

        private async Task<bool> DoBuildCoachTrainerSectionChips_FilteredByTrainer(string trainerName, List<TrainerInfo> trainerList)
        {
            string trainerID = AppResources.TitleAll;
            if (Util.NotEmptyNotNA(trainerID))
            {
                if (!Util.IsSameStringIgnoreCase(trainerName, AppResources.TitleAll))
                {
                    trainerID = GetTrainerIDByName(trainerName, trainerList);
                }


                if (Util.NotEmptyNotNA(trainerID))
                {
                    List<AssetInfo> aiList;
                    if (Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                    {
                        aiList = _coachTrainerAssetInfoList = await HoldMe.At.GetAssetsByCategoryAsync("CoachTrainer");
                    }
                    else
                    {
                        aiList = _coachTrainerAssetInfoList = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "CoachTrainer");
                    }

                    //check
                    if (aiList != null && aiList.Count > 0)
                    {
                        await DoBuildSectionFilterTags(_coachTrainerChipGroup, _categoryChipTextColor, _categoryFilterChipBackgroundColor, trainerID, "CoachTrainer");

                        if (_coachTrainerChipGroup.Items != null)
                        {
                            if (_coachTrainerChipGroup.Items.Count == 1)
                            {
                                //coach trainer does not have "All" at index:0 now.
                                if (_coachTrainerChipGroup.Items[0] is FilterChip filterChip)
                                {
                                    filterChip.IsSelected = true;
                                    FilterCoachTrainerChips(filterChip, trainerID);
                                }
                            }
                            else
                            {
                                await DoBuildSection_HorizontalChips("CoachTrainer", aiList, _stackContentCoachTrainer, _coachTrainerDistinctAssetInfoList, _coachTrainerImagePlaylist, "black");
                            }
                        }

                        AnalyticsAppTrackingAsync("OnHome_CoachTrainer_FilterByTrainer", "CoachTrainer", "Home", "CoachTrainerFilterByTrainer", "HomeChip", "FilterByTrainer", trainerID, trainerID);
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Rebuilds one section row from a fresh asset list. It recomputes the distinct list,
        /// points the icon's Tag2 at it, lays the cards out by slot or as plain cards, and adds
        /// MORE past 10. It then stores the distinct list in the section's field, chosen by
        /// sectionName.
        /// </summary>
        private async Task<bool> DoBuildSection_HorizontalChips(string sectionName, List<AssetInfo> aiList, StackLayout stackContent, List<AssetInfo> sectionDistinctAssetInfoList, 
            ImageEx imagePlaylist, string dotColor)
        {
 
            // A null or empty list leaves the row and fields as they were.
            if (aiList != null && aiList.Count > 0)
            {
                //1. clear the horizontal chips
                stackContent.Children.Clear();


                //setting for showing playlist when pressed on section icon
                sectionDistinctAssetInfoList = aiList.Select(c => c.VideoID).Distinct().Select(c => aiList.FirstOrDefault(r => r.VideoID == c)).ToList();
                List<AssetInfo> distinctList = sectionDistinctAssetInfoList; //for readability

                //2. build horizontal chips
                List<AssetInfo> aiListToBuild = new List<AssetInfo>();
                // The playlist icon is pointed at the new distinct list before chips are
                // built, so the icon and the row always show the same set.
                imagePlaylist.Tag2 = distinctList;
                // As in the first build, only the first distinct asset's Sequence picks between
                // slot layout and plain cards.
                if (distinctList[0].Sequence > 0 && distinctList[0].Sequence < 100)
                {
                    await BuildSequencedChips(distinctList, stackContent);
                }
                else
                {
                    // An unsequenced list shows its first chips, as the section's first build does.
                    aiListToBuild = distinctList.Count >= _maxInitialChips ? distinctList.GetRange(0, _maxInitialChips) : distinctList;
                    BuildChips(aiListToBuild, stackContent);
                }


                if (distinctList.Count > _maxInitialChips)
                {
                    // The MORE playlist keeps the section's own title, as in the section's first build.
                    string sectionTitle = Util.IsSameStringIgnoreCase(sectionName, "TVPs") ? AppResources.AmTargetedVibrationProducts
                        : Util.IsSameStringIgnoreCase(sectionName, "CoachTrainer") ? AppResources.AmCoachTrainer : AppResources.MeClasses;
                    // For example, sectionName "TVPs" titles the MORE playlist with the TVP
                    // section title, and any name other than TVPs or CoachTrainer uses the
                    // HomeUser title.
                    BuildMOREPlaylistChip(sectionTitle, stackContent, aiListToBuild,
                        distinctList, null, dotColor);
                }


                //setting for showing playlist when pressed on section image icon
                if (Util.IsSameStringIgnoreCase(sectionName, "HomeUser"))
                {
                    // Only HomeUser resets its playlist header title here. The other sections keep
                    // the header from the initial build.
                    _homeUserDistinctAssetInfoList = distinctList;
                    PlaylistHeaderInfo playlistHeaderInfo = new PlaylistHeaderInfo { Title = aiList[0].CategoryName };
                    imagePlaylist.Tag = playlistHeaderInfo;
                }
                else if (Util.IsSameStringIgnoreCase(sectionName, "TVPs"))
                {
                    _tvpDistinctAssetInfoList = distinctList;
                }
                else if (Util.IsSameStringIgnoreCase(sectionName, "CoachTrainer"))
                {
                    _coachTrainerDistinctAssetInfoList = distinctList;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces a section's tag chips with those for a trainer and returns the fetched list,
        /// which may be null. The group is emptied even when nothing is fetched, leaving an empty
        /// tag row.
        /// </summary>
        private async Task<List<IDInfo>> DoBuildSectionFilterTags(SfChipGroup sfChipGroup,
            Color chipTextColor, Color chipBackgroundColor, string trainerID, string categoryID = "NA")
        {
            // The lookup returns IDInfo items, so chip IDs here come from IDInfo.ID, not from
            // FilterTagInfo.FilterTagID as in the first build.
            var filterTagInfoList = await DoGetFilterTagNamesByTrainer(trainerID, categoryID);
            //1. clear the FilterTags 
            sfChipGroup.Items.Clear();
            if (filterTagInfoList != null && filterTagInfoList.Count > 0)
            {
                //2. add the FilterTags
                foreach (var filterTagInfo in filterTagInfoList)
                {
                    // Rebuilt tag chips carry their group in Tag and the trainer ID in Tag2, so
                    // one shared handler can route the click to the right section with the trainer
                    // filter still applied.
                    var filterTagChip = new FilterChip(Util.NAToEmpty(filterTagInfo.Name))
                    {
                        ID = filterTagInfo.ID,
                        Tag2 = trainerID,
                        Tag = sfChipGroup,
                        FontSize = _categoryFilterChipFontSize,
                        TextColor = chipTextColor,
                        BackgroundColor = chipBackgroundColor,
                        BorderWidth = 0,
                        BorderColor = Color.Transparent,
                        Margin = 0
                    };
                    filterTagChip.Clicked += OnSectionFilterTagChip_Clicked;
                    sfChipGroup.Items.Add(filterTagChip);
                }
            }
            return filterTagInfoList;
        }

        #endregion Build Home page by sections
    }
}

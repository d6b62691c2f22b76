/*
 * Builds the My Activities screen: a header, then two horizontally scrolling rows of video chips,
 * one for videos in this week's snapshot and one for last week's. The constructor runs Init for
 * colors and margins, then starts BuildPage, which fills the this-week section before the
 * last-week one. Each section gathers video IDs from the shared HoldMe.At weekly snapshot and
 * matches them against all assets in the HomeUser category. It then shows up to ten chips, a MORE
 * chip and a playlist icon, or a single message chip when nothing matches. Taps on chips and icons
 * read the lists and headers stored in the views' Tag properties to push a PlaylistPage or
 * DetailsPage, then log an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Acr.UserDialogs;
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.Localize;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyActivitiesPage : ContentPageBase
    {
        /// <summary>
        /// Horizontal rows that hold each section's chips. Each is created once and emptied at the
        /// start of every build of its section, so a rebuild replaces its chips instead of
        /// appending to them.
        /// </summary>
        StackLayout _stackContentThisWeekClasses = null;
        StackLayout _stackContentLastWeekClasses = null;

        /// <summary>
        /// Exactly 10 matches gives 10 chips and no MORE chip. 11 or more gives the first 10, the
        /// dots and then MORE.
        /// </summary>
        readonly int _maxInitialChips = 10; // Max # of chips to be displayed initially, and the 11th one will be the MORE... chip for the whole list.
        /// <summary>
        /// Used only inside the filter-chip branches of the two section builders.
        /// </summary>
        readonly int _filterChipFontSize = 14;

        /// <summary>
        /// The most recently built playlist icon of each section. Taps on these icons are handled
        /// through their Tag and Tag2 values, not through these fields.
        /// </summary>
        ImageEx _thisWeekClassesImagePlaylist = null;
        ImageEx _lastWeekClassesImagePlaylist = null;

        public MyActivitiesPage()
		{
            // Init and BuildPage read or fill views such as _mainFrame, _labelHeader and the
            // section layouts, so they run after this call.
            InitializeComponent();

            Init();

            // BuildPage is started without await. The constructor returns at once and the sections
            // fill in while the assets are still loading.
            BuildPage();
		}

        /// <summary>
        /// Sets the page and frame colors and spacing used by both sections, then styles the header
        /// through SetHeaderText.
        /// </summary>
        void Init()
        {
            // For ContentPageBase
            BackButtonStyle = 10;
            // The page background shows around the frame, which has negative padding. This red
            // therefore acts as the header color, while the frame itself stays light grey.
            this.BackgroundColor = Color.FromHex("#EB0045"); // Header color

            // Change background color of frame
            _mainFrame.BackgroundColor = Color.FromHex("#F1F3F3");
            _mainFrame.Padding = -10; // Remove padding, so that background color will be shown to left, right and top.

            SetHeaderText();
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, not only the first, and before the base handler.
            SetNavigationBarColorWhite(); // For both iOS and Android

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Handles a tap on any chip frame. When Tag2 holds an asset list, the list is opened
        /// through NavigateToPlaylistOrDetailsPage using the header in Tag3, and one event is
        /// logged. Without a list, the chip's own Tag asset opens DetailsPage, but only if its
        /// VideoUrl is usable. Every navigation path is followed by exactly one analytics event.
        /// </summary>
        async void OnChipGestureReconizer_Tapped(object sender, EventArgs e)
        {
            CardViewFrame cardViewFrame = sender as CardViewFrame;
            if (cardViewFrame != null)
            {
                List<AssetInfo> aiPlaylist = cardViewFrame.Tag2 as List<AssetInfo>;
                if (aiPlaylist != null)
                {
                    // The MORE chip is recognised only by its Title, compared case-insensitively
                    // with the literal that BuildMOREPlaylistChip sets.
                    bool isTappedOn3DotsMoreChip = false;
                    var aiInsideTag = cardViewFrame.Tag as AssetInfo;
                    if (aiInsideTag != null)
                    {
                        isTappedOn3DotsMoreChip = Util.IsSameStringIgnoreCase(aiInsideTag.Title, "MORE...");
                    }

                    // From 30 assets up, a loading dialog with empty text covers the push.
                    // Disposing it at the end of the using block hides it once the push has
                    // finished.
                    if(aiPlaylist.Count >= 30) // Do not read this method without using block.  
                    {
                        using (UserDialogs.Instance.Loading(""))
                        {
                            await NavigateToPlaylistOrDetailsPage(aiPlaylist, cardViewFrame.Tag3 as PlaylistHeaderInfo);
                        }
                    }
                    else
                    {
                        await NavigateToPlaylistOrDetailsPage(aiPlaylist, cardViewFrame.Tag3 as PlaylistHeaderInfo);
                    }

                    // Event names depend on the chip kind. A chip with a list and a title other
                    // than MORE logs, for example, OnMyActivities_HomeUser_ChipMore, while the
                    // MORE chip logs OnMyActivities_HomeUser_Chip3DotsMore. Both events take their
                    // category and filter tag from the list's first asset.
                    if (!isTappedOn3DotsMoreChip)
                    {
                        AssetInfo firstAsset = aiPlaylist[0];
                        await AnalyticsAppTrackingAsync("OnMyActivities_" + firstAsset.CategoryID + "_ChipMore", firstAsset.CategoryID, "MyActivities", "MyActivitiesChipMore",
                            "Playlist", "Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                    }
                    else if (isTappedOn3DotsMoreChip)
                    {
                        AssetInfo firstAsset = aiPlaylist[0];
                        await AnalyticsAppTrackingAsync("OnMyActivities_" + firstAsset.CategoryID + "_Chip3DotsMore", firstAsset.CategoryID, "MyActivities", "MyActivitiesChip3DotsMore", 
                            "Playlist", "Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                    }
                }
                else
                {
                    // For a chip without a list, the Tag asset's VideoUrl must pass
                    // Util.NotEmptyNotNA. Otherwise the tap does nothing and nothing is logged.
                    var assetInfo = cardViewFrame.Tag as AssetInfo;
                    if (assetInfo != null)
                    {
                        if (Util.NotEmptyNotNA(assetInfo.VideoUrl))
                        {
                            // DetailsPage gets a null list here. NavigateToPlaylistOrDetailsPage,
                            // by contrast, passes the one-item list with its single asset.
                            await Navigation.PushAsync(new DetailsPage(assetInfo, null, 11));
                            await AnalyticsAppTrackingAsync("OnMyActivities_" + assetInfo.CategoryID + "_ChipImage", assetInfo.CategoryID, "MyActivities", "MyActivitiesChip",
                                "Details", "Details", assetInfo.FilterTagID, assetInfo.VideoName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays the video of the asset in the play button's Tag. Once PlayVideoBase returns, it
        /// logs an event keyed by that asset's VideoID and VideoName.
        /// </summary>
        async void OnChipPlayButton_Clicked(object sender, EventArgs e)
        {
            ActionButtonIconCircular actionButton = sender as ActionButtonIconCircular;
            if (actionButton != null)
            {
                var assetInfo = actionButton.Tag as AssetInfo;
                if (assetInfo != null)
                {
                    FormsVideoLibrary.UriVideoSource uriVideoSource = new FormsVideoLibrary.UriVideoSource();
                    uriVideoSource.Uri = assetInfo.VideoUrl;

                    await PlayVideoBase(assetInfo, false);

                    await AnalyticsAppTrackingAsync("OnMyActivities_" + assetInfo.CategoryID + "_ChipPlayVideo", assetInfo.CategoryID, "MyActivities", "MyActivitiesChipPlayVideoButton", 
                        "PlayVideo", "PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                }
            }
        }

        /// <summary>
        /// Handles a tap on a section's playlist icon. Tag2 holds the section's full matched list,
        /// not just the first ten, and Tag holds its header. Both go straight to PlaylistPage even
        /// when the list has one asset, whereas chip taps would open DetailsPage for a single
        /// asset.
        /// </summary>
        async void OnSectionImagePlaylistGestureReconizer_Tapped(object sender, EventArgs e)
        {
            ImageEx sectionPlaylistImage = sender as ImageEx;
            if (sectionPlaylistImage != null)
            {
                List<AssetInfo> filteredList = sectionPlaylistImage.Tag2 as List<AssetInfo>;
                if (filteredList != null)
                {
                    // Same loading-dialog threshold of 30 assets as the chip tap handler.
                    if (filteredList.Count >= 30) // Do not read this method without using block.  
                    {
                        using (UserDialogs.Instance.Loading(""))
                        {
                            await Navigation.PushAsync(new PlaylistPage(filteredList, sectionPlaylistImage.Tag as PlaylistHeaderInfo, "Plate", 10));
                        }
                    }
                    else
                    {
                        await Navigation.PushAsync(new PlaylistPage(filteredList, sectionPlaylistImage.Tag as PlaylistHeaderInfo, "Plate", 10));
                    }

                    // Tag2 is always a non-empty aiListResult, so index 0 exists.
                    AssetInfo firstAsset = filteredList[0];
                    // The event name ends in _PlaylistIcon, for example
                    // OnMyActivities_HomeUser_PlaylistIcon when the first asset's CategoryID is
                    // HomeUser.
                    await AnalyticsAppTrackingAsync("OnMyActivities_" + firstAsset.CategoryID + "_PlaylistIcon", firstAsset.CategoryID, "MyActivities", "MyActivitiesPlaylistIcon",
                        "Playlist", "Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                }
            }
        }

        void OnThisWeekClassesChipFilteredTag_Clicked(object sender, EventArgs e)
        {
        }

        void OnLastWeekClassesChipFilteredTag_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Styles the header label and sets the top margin of _mainFrame for each platform.
        /// </summary>
        void SetHeaderText()
        {
            // With iPhone at 1, the else branch runs. On iOS and Android the header gets 25-unit
            // side margins, and only Android moves the frame down by 10.
            int iPhone = 1; // If 0, it's iPad
            _labelHeader.Text = AppResources.MyActivities;
            _labelHeader.TextColor = Color.White;
            _labelHeader.FontSize = 20;
            _labelHeader.FontAttributes = FontAttributes.Bold;
            _labelHeader.HorizontalOptions = LayoutOptions.Center;
            // The iPhone branch overwrites this on iOS and Android, so it stays only on other
            // platforms.
            _labelHeader.Margin = new Thickness(0, 20, 0, 0); // For iPad
            if (iPhone == 0) // If iPad
            {
                if (AppDevice.IsiOS)
                {
                    _mainFrame.Margin = 0; // iOS
                }
                else if (AppDevice.IsAndroid)
                {
                    _mainFrame.Margin = new Thickness(0, 10, 0, 0); // Android
                }
            }
            else // If iPhone, not iPad
            {
                if (AppDevice.IsiOS)
                {
                    _labelHeader.Margin = new Thickness(25, 5, 25, 10);
                    _mainFrame.Margin = 0;
                }
                else if (AppDevice.IsAndroid)
                {
                    _labelHeader.Margin = new Thickness(25, 5, 25, 10);
                    _mainFrame.Margin = new Thickness(0, 10, 0, 0);
                }
            }
        }


        /// <summary>
        /// Base frame for a section. Both section builders then replace its Margin, HeightRequest
        /// (with 240) and BackgroundColor, so only the corner radius, padding, shadow and border
        /// set here remain in effect.
        /// </summary>
        CustomShadowFrame MakeFrame()
        {
            return new CustomShadowFrame
            {
                CornerRadius = 0, // 0 will get rid of the light line(boarder) around an iPhone
                Padding = new Thickness(0, 5, 0, 0), // for HomePageCv
                Margin = new Thickness(-3, 20, -5, 0),
                HeightRequest = 310,
                HasShadow = false,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.White,
            };
        }

        /// <summary>
        /// Both section builders reset Margin to 20 on the left, replacing the 10 set here.
        /// </summary>
        Label MakeLabel(string title)
        {
            return new Label
            {
                Text = title,
                FontSize = 20,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0), // Left padding is needed.
            };
        }

        /// <summary>
        /// Both section builders replace this margin with a top margin of -10 to lift the icon
        /// toward the title.
        /// </summary>
        ImageEx MakeImage(string imageName)
        {
            return new ImageEx(imageName)
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
        }

        // MORE... chip to reveal the full list, the playlist
        void BuildMOREPlaylistChip(string title, StackLayout stackLayout, List<AssetInfo> aiListToBuild, List<AssetInfo> distinctList, PlaylistHeaderInfo playlistHeaderInfo = null, string ellipsisColor = "black") 
        {
            // Appends three dots and then one MORE chip after the chips already in the row.
            // aiListToBuild is cleared and reused as the MORE chip's one-item list. This is safe
            // for the section builders because they call it only with more than _maxInitialChips
            // matches, so they always pass the GetRange copy and never aiListResult itself.
            // distinctList, the whole matched list, becomes the chip's playlist: 14 matches give
            // chips 1 to 10, the dots, and a MORE chip that opens all 14.
            if (aiListToBuild != null && stackLayout != null)
            {
                var title3DotsMORE = new AssetInfo
                {
                    Title = "MORE...",
                    ImageName = "pp_home_gettingstarted",
                    ImageUrl = "pp_home_gettingstarted.png",
                    XImageUrl = "pp_home_gettingstarted_x.png",
                };
                // A missing header is replaced by one titled with the section title, so the
                // playlist page always receives a header.
                if (playlistHeaderInfo == null)
                {
                    playlistHeaderInfo = new PlaylistHeaderInfo { Title = title };
                }

                // A null or empty color falls back to black dots.
                if (string.IsNullOrEmpty(ellipsisColor))
                {
                    ellipsisColor = "black";
                }
                stackLayout.Children.Add(BuildEllipsis(ellipsisColor));


                aiListToBuild.Clear();
                aiListToBuild.Add(title3DotsMORE);
                BuildChips(aiListToBuild, stackLayout, distinctList, playlistHeaderInfo);
            }
        }

        /// <summary>
        /// Builds three dot images side by side. Only "white" and "black", in any case, set an
        /// image source; any other value returns three images without a source.
        /// </summary>
        StackLayout BuildEllipsis(string ellipsisColor)
        {
            var image1stDot = new ImageEx();
            var image2ndDot = new ImageEx();
            var image3rdDot = new ImageEx();

            // The dots are embedded resources, so each name must match a resource path under this
            // prefix.
            string resourcePrefix = "CylaRen.Images.";
            if (Util.IsSameStringIgnoreCase(ellipsisColor, "white"))
            {
                image1stDot.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
                image2ndDot.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
                image3rdDot.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
            }
            else if (Util.IsSameStringIgnoreCase(ellipsisColor, "black"))
            {
                image1stDot.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
                image2ndDot.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
                image3rdDot.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
            }

            return new StackLayout { Orientation = StackOrientation.Horizontal, 
                VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, 
                Children = { image1stDot, image2ndDot, image3rdDot } };
        }

        /// <summary>
        /// Turns assets into chip frames through BuildCardViewChips and appends them to
        /// stackContent in collection order. Each play button gets OnChipPlayButton_Clicked, and
        /// each frame gets a single-tap recognizer for OnChipGestureReconizer_Tapped and a 10-unit
        /// left margin. A null or empty aiList adds nothing. An entry without a frame adds no view,
        /// but its play button still gets the handler.
        /// </summary>
        void BuildChips(List<AssetInfo> aiList, StackLayout stackContent, List<AssetInfo> assetInfoPlaylist = null, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null && aiList.Count > 0)
            {
                // The playlist and header are passed on unchanged. The section builders leave them
                // out for the first chips and supply them only for the MORE chip.
                var bvc = new BuildCardViewChips(aiList, 100, assetInfoPlaylist, playlistHeaderInfo);
                if (bvc != null)
                {
                    var cardViewChipCollection = bvc.CardViewCollection;
                    if (cardViewChipCollection != null)
                    {
                        var marginChip = new Thickness(10, 0, 0, 0);
                        foreach (var cardViewChip in cardViewChipCollection)
                        {
                            if (cardViewChip != null)
                            {
                                if (cardViewChip.PlayButton != null)
                                {
                                    cardViewChip.PlayButton.Clicked += OnChipPlayButton_Clicked;
                                }

                                var cardViewFrame = cardViewChip.CardFrame;
                                if (cardViewFrame != null)
                                {
                                    var tgrChip = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                                    tgrChip.Tapped += OnChipGestureReconizer_Tapped;
                                    cardViewFrame.GestureRecognizers.Add(tgrChip);
                                    cardViewFrame.Margin = marginChip;
                                    stackContent.Children.Add(cardViewFrame);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the target page from the list size. More than one asset opens PlaylistPage with
        /// the header. Exactly one asset with a usable VideoUrl opens DetailsPage with that asset
        /// and its one-item list. A null or empty list, or a single asset without a usable URL,
        /// does nothing.
        /// </summary>
        async Task NavigateToPlaylistOrDetailsPage(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null)
            {
                if (aiList.Count > 1) // If MORE... chip is tapped, then the aiList has all assets in the list. This is called FULL PLAYLIST
                {
                    await Navigation.PushAsync(new PlaylistPage(aiList, playlistHeaderInfo, "Plate", 10));
                }
                else if (aiList.Count == 1 && Util.NotEmptyNotNA(aiList[0].VideoUrl))
                {
                    // In case that there is only one, obviously the MORE... can't be present, thus it must be a chip with an image from the HomeUser
                    await Navigation.PushAsync(new DetailsPage(aiList[0], aiList, 11));
                }
            }
        }


        // BuildPage() --> BuildThisWeekSection and BuildLastWeekSection
        async Task BuildPage()
        {
            // The sections are built one after the other, and each awaits GetAllAssetsAsync on its
            // own, so the last-week block appears only after the this-week block is complete.
            await BuildThisWeekSection();

            await BuildLastWeekSection();
        }

        /// <summary>
        /// Builds the this-week block and appends it to _stackLayoutThisWeekActivities without
        /// clearing that layout first. Every path returns true, so the outcome is visible only in
        /// the layout.
        /// </summary>
        async Task<bool> BuildThisWeekSection()
        {
            // The same title is used for the label, the MORE chip's header and the playlist icon's
            // header.
            string sectionTitle = AppResources.ThisWeek;

            var labelThisWeekClasses = MakeLabel(sectionTitle);
            labelThisWeekClasses.TextColor = Color.Black;
            labelThisWeekClasses.Margin = new Thickness(20, 0, 0, 0); // Left padding is needed.


            if (_stackContentThisWeekClasses == null)
            {
                _stackContentThisWeekClasses = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5, Spacing = 10, };
            }

            _stackContentThisWeekClasses.Children.Clear();

            var scrollViewThisWeekClasses = new ScrollView
            {
                Margin = 0,
                Orientation = ScrollOrientation.Horizontal,
                Content = _stackContentThisWeekClasses,
            };

            // The default chip is built when there is no class to show.
            bool buildDefaultChip = true;
            // Stays null when there is no snapshot or no this-week dictionary. It becomes an empty
            // list when the dictionary holds no IDs.
            List<string> videoIDsThisWeek = null;
            var weeklySnapshotInfo = HoldMe.At.MyWeeklySnapshotInfo;
            if (weeklySnapshotInfo != null)
            {
                var snapshotDict = weeklySnapshotInfo.SnapshotThisWeek;
                if (snapshotDict != null)
                {
                    // IDs from all snapshot entries are merged in first-seen order without
                    // duplicates: entries {A, B} and {B, C} give A, B, C. The duplicate check
                    // compares untrimmed strings, so "A" and " A" both stay and later resolve to
                    // the same asset.
                    videoIDsThisWeek = new List<string>();

                    foreach (var snapshot in snapshotDict)
                    {
                        foreach (var videoID in snapshot.Value.VideoIDs)
                        {
                            if (!videoIDsThisWeek.Contains(videoID))
                            {
                                videoIDsThisWeek.Add(videoID);
                            }
                        }

                    }
                }
            }

            if (videoIDsThisWeek != null && videoIDsThisWeek.Count > 0)
            {
                // The asset catalogue is loaded only when there are IDs to match.
                List<AssetInfo> aiList = await HoldMe.At.GetAllAssetsAsync();
                if (aiList != null && aiList.Count > 0)
                {
                    List<AssetInfo> aiListResult = new List<AssetInfo>();

                    foreach (string videoID in videoIDsThisWeek)
                    {
                        // Takes the first asset whose VideoID equals the trimmed ID and whose
                        // CategoryID is HomeUser, ignoring case. IDs with no such asset are
                        // dropped, so the result keeps snapshot order but can be shorter than the
                        // ID list.
                        var aiFoundInAiList = aiList.Find(x => x.VideoID == videoID.Trim() && Util.IsSameStringIgnoreCase(x.CategoryID, "HomeUser"));
                        if (aiFoundInAiList != null && Util.IsSameStringIgnoreCase(aiFoundInAiList.CategoryID, "HomeUser"))
                        {
                            aiListResult.Add(aiFoundInAiList);
                        }
                    }

                    if (aiListResult != null && aiListResult.Count > 0)
                    {
                        buildDefaultChip = false;

                        List<AssetInfo> aiListToBuild = aiListResult;

                        // Max # of chips should be MaxInitialChips
                        if (aiListResult.Count >= _maxInitialChips)
                        {
                            // GetRange returns a new list. With 25 matches this copy holds chips 1
                            // to 10; with exactly 10 it holds all of them and no MORE chip
                            // follows.
                            aiListToBuild = aiListResult.GetRange(0, _maxInitialChips);
                        }

                        BuildChips(aiListToBuild, _stackContentThisWeekClasses);

                        if (aiListResult.Count > _maxInitialChips)
                        {
                            BuildMOREPlaylistChip(sectionTitle, _stackContentThisWeekClasses, aiListToBuild, aiListResult);
                        }


                        // Tag2 receives the full list and Tag a header titled with the section
                        // name; OnSectionImagePlaylistGestureReconizer_Tapped reads both.
                        var sectionPlaylistImage = _thisWeekClassesImagePlaylist = MakeImage("outline_dynamic_feed_black_24pt.png");
                        sectionPlaylistImage.Margin = new Thickness(0, -10, 0, 0); // (0 Top)

                        var playlistHeaderInfo = new PlaylistHeaderInfo();
                        playlistHeaderInfo.Title = sectionTitle;
                        sectionPlaylistImage.Tag = playlistHeaderInfo; // First playlist header
                        sectionPlaylistImage.Tag2 = aiListResult; // whole list

                        var tgrSectionPlaylistImage = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        tgrSectionPlaylistImage.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                        sectionPlaylistImage.GestureRecognizers.Add(tgrSectionPlaylistImage);


                        // Title and icon share one row in an 8:2 star ratio, so the icon gets a
                        // fifth of the width.
                        var gridThisWeek = new Grid
                        {
                            ColumnSpacing = 0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) }, // Title
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, // Image
                            },
                            Children =
                            {
                                { labelThisWeekClasses, 0,0 },
                                { sectionPlaylistImage, 1,0 }
                            }
                        };

                        // The first row, 12 stars, holds the title grid. The rows added below
                        // decide how the rest of the height is shared.
                        var gridInner = new Grid { Margin = new Thickness(0, 0, 0, 10), RowSpacing = 4, RowDefinitions = { new RowDefinition { Height = new GridLength(12, GridUnitType.Star) } } };
                        gridInner.Children.Add(gridThisWeek, 0, 0);


                        ScrollView scrollViewFilterChipsThisWeek = null;
                        bool bBuildFilterChips = false;
                        // The chip group and its scroll view are created on every build, but they
                        // are placed into gridInner only when filter chips were built.
                        var chipGroupThisWeekClasses = new SfChipGroup
                        {
                            Type = SfChipsType.Choice,
                            ChipTextColor = Color.White,
                            ChipBackgroundColor = Color.Crimson,
                            SelectedChipBackgroundColor = Color.FromHex("#04044A"),
                        };
                        var grid = new Grid();
                        grid.Children.Add(chipGroupThisWeekClasses);

                        List<FilterTagInfo> filterTagList = null;
                        // filterTagList is always null, so filter chips are never built and the single-row
                        // layout branch below is always taken.
                        if (filterTagList != null && filterTagList.Count > 1) // 0 is the header
                        {
                            bBuildFilterChips = true;

                            foreach (var filter in filterTagList)
                            {
                                var filterChip = new FilterChip(filter.Name)
                                {
                                    ID = filter.FilterTagID,
                                    FontSize = _filterChipFontSize,
                                    TextColor = Color.White,
                                    BackgroundColor = Color.Crimson,
                                    BorderWidth = 0,
                                    BorderColor = Color.Transparent,
                                    Margin = 0,
                                };
                                // The entry with Sequence 0 gets the English name All.
                                if (filter.Sequence == 0)
                                {
                                    filterChip.NameEnglish = "All";
                                }

                                filterChip.Clicked += OnThisWeekClassesChipFilteredTag_Clicked;
                                chipGroupThisWeekClasses.Items.Add(filterChip);
                            }
                        }

                        scrollViewFilterChipsThisWeek = new ScrollView
                        {
                            Content = grid,
                            Orientation = ScrollOrientation.Horizontal,
                            Margin = new Thickness(15, 5, 5, -5), // to leave some space for Filter Tag Chips
                        };


                        if (bBuildFilterChips)
                        {
                            // With filter chips the row heights are 12:20:68, which gives the chip
                            // row 68 percent of the height.
                            gridInner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) }); // to make a gap between Header and chips
                            gridInner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68, GridUnitType.Star) });

                            gridInner.Children.Add(scrollViewFilterChipsThisWeek, 0, 1);
                            gridInner.Children.Add(scrollViewThisWeekClasses, 0, 2);
                        }
                        else
                        {
                            // With one extra row the stars are 12 and 40. Of the frame's 240
                            // units, the header gets about 55 and the chip row about 185, before
                            // padding and spacing.
                            gridInner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
                            gridInner.Children.Add(scrollViewThisWeekClasses, 0, 1);
                        }

                        var frame = MakeFrame();
                        // MakeFrame's margin, height and background are replaced here to fit this
                        // section.
                        frame.Margin = new Thickness(-2, -1, 0, 0);
                        frame.HeightRequest = 240;
                        frame.BackgroundColor = Color.FromHex("#F1F3F3");
                        frame.Content = gridInner;
                        _stackLayoutThisWeekActivities.Children.Add(frame);

                        // A 6-unit gradient divider goes under the block. The message-chip path
                        // adds its own divider, 8 units high.
                        var sfButton = new SfButton { HeightRequest = 6, Margin = new Thickness(-20, 0, -20, 0), BackgroundGradient = HoldMe.At.PurpleDividerGradientBrush };
                        _stackLayoutThisWeekActivities.Children.Add(sfButton);
                    }
                }
            }

            // Default chip with a message, when there is no class to show.
            if (buildDefaultChip || ((videoIDsThisWeek != null && videoIDsThisWeek.Count == 0)))
            {
                // Runs when no ID matched a HomeUser asset, or when there was no snapshot or no
                // IDs at all, since each of these leaves buildDefaultChip true. The message comes
                // from a new SnapshotInfo, in Chinese when the app language is zh-CN. The chip
                // shows "--" for its settings, level and duration.
                var snapshotInfo = new SnapshotInfo();
                List<AssetInfo> aiList = new List<AssetInfo>
                {
                    new AssetInfo { Settings = "--", ExLevel = "--", Duration = "--",
                                    VideoUrl = "NoUrl", Title = AppDevice.IsAppLanguage_zhCN ? snapshotInfo.MessageThisWeek_zhCN : snapshotInfo.MessageThisWeek },
                };

                // The message chip goes through BuildChips like a real chip, so it gets the same
                // tap and play handlers.
                BuildChips(aiList, _stackContentThisWeekClasses);

                var sfButtonDividerThisWeek = new SfButton { HeightRequest = 8, Margin = new Thickness(-20, 0, -20, 0), BackgroundGradient = HoldMe.At.PurpleDividerGradientBrush };
                // Without the frame and icon grid, this path just stacks the title label above the
                // scrolling row.
                var stackContentThisWeekTmp = new StackLayout { Orientation = StackOrientation.Vertical };
                stackContentThisWeekTmp.Children.Add(labelThisWeekClasses);
                stackContentThisWeekTmp.Children.Add(scrollViewThisWeekClasses);
                _stackLayoutThisWeekActivities.Children.Add(stackContentThisWeekTmp);
                _stackLayoutThisWeekActivities.Children.Add(sfButtonDividerThisWeek);
            }

            return true;
        }

        /// <summary>
        /// Mirrors BuildThisWeekSection for the previous week. It reads SnapshotPrevWeek and
        /// appends to _stackLayoutLastWeekActivities without clearing it, returns true on every
        /// path, and adds no divider after either block.
        /// </summary>
        async Task<bool> BuildLastWeekSection()
        {
            // This title labels the section and heads both the MORE chip's playlist and the icon's
            // playlist.
            string sectionTitle = AppResources.LastWeek;

            var labelLastWeekClasses = MakeLabel(sectionTitle);
            labelLastWeekClasses.TextColor = Color.Black;
            labelLastWeekClasses.Margin = new Thickness(20, 0, 0, 0); // Left padding is needed.


            if (_stackContentLastWeekClasses == null)
            {
                // Created on the first build only. The clear below then empties it on every build,
                // so earlier chips do not pile up.
                _stackContentLastWeekClasses = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5, Spacing = 10, };
            }

            _stackContentLastWeekClasses.Children.Clear();

            var scrollViewLastWeekClasses = new ScrollView
            {
                Margin = 0,
                Orientation = ScrollOrientation.Horizontal,
                Content = _stackContentLastWeekClasses,
            };

            // The default chip is built when there is no class to show.
            bool buildDefaultChip = true;
            // Null when there is no snapshot or no previous-week dictionary; an empty list when
            // the dictionary holds no IDs.
            List<string> videoIDsLastWeek = null;
            var weeklySnapshotInfo = HoldMe.At.MyWeeklySnapshotInfo;
            if (weeklySnapshotInfo != null)
            {
                var snapshotDict = weeklySnapshotInfo.SnapshotPrevWeek;
                if (snapshotDict != null)
                {
                    // Merges IDs from all entries in first-seen order without duplicates. The
                    // exact-string comparison keeps IDs that differ only by spaces.
                    videoIDsLastWeek = new List<string>();

                    foreach (var snapshot in snapshotDict)
                    {
                        foreach (var videoID in snapshot.Value.VideoIDs)
                        {
                            if (!videoIDsLastWeek.Contains(videoID))
                            {
                                videoIDsLastWeek.Add(videoID);
                            }
                        }

                    }
                }
            }

            if (videoIDsLastWeek != null && videoIDsLastWeek.Count > 0)
            {
                // Loaded only when there are IDs to match, and separately from the this-week load.
                List<AssetInfo> aiList = await HoldMe.At.GetAllAssetsAsync();
                if (aiList != null && aiList.Count > 0)
                {
                    List<AssetInfo> aiListResult = new List<AssetInfo>();

                    foreach (string videoID in videoIDsLastWeek)
                    {
                        // Same rule as this week: the first HomeUser asset whose VideoID equals
                        // the trimmed ID. IDs without a match are dropped.
                        var aiFoundInAiList = aiList.Find(x => x.VideoID == videoID.Trim() && Util.IsSameStringIgnoreCase(x.CategoryID, "HomeUser"));
                        if (aiFoundInAiList != null && Util.IsSameStringIgnoreCase(aiFoundInAiList.CategoryID, "HomeUser"))
                        {
                            aiListResult.Add(aiFoundInAiList);
                        }
                    }

                    if (aiListResult != null && aiListResult.Count > 0)
                    {
                        buildDefaultChip = false;

                        List<AssetInfo> aiListToBuild = aiListResult;

                        // Max # of chips should be MaxInitialChips
                        if (aiListResult.Count >= _maxInitialChips)
                        {
                            // A new list, so BuildMOREPlaylistChip can clear it later while
                            // aiListResult still holds every match.
                            aiListToBuild = aiListResult.GetRange(0, _maxInitialChips);
                        }

                        BuildChips(aiListToBuild, _stackContentLastWeekClasses);

                        if (aiListResult.Count > _maxInitialChips)
                        {
                            // Called only with more than ten matches. It appends the dots and a
                            // MORE chip that opens the whole aiListResult.
                            BuildMOREPlaylistChip(sectionTitle, _stackContentLastWeekClasses, aiListToBuild, aiListResult);
                        }


                        // Only the most recently built icon is kept in the field. Taps are served
                        // through Tag and Tag2.
                        var sectionPlaylistImage = _lastWeekClassesImagePlaylist = MakeImage("outline_dynamic_feed_black_24pt.png");
                        sectionPlaylistImage.Margin = new Thickness(0, -10, 0, 0); // (0 Top)

                        var playlistHeaderInfo = new PlaylistHeaderInfo();
                        playlistHeaderInfo.Title = sectionTitle;
                        sectionPlaylistImage.Tag = playlistHeaderInfo; // First playlist header
                        sectionPlaylistImage.Tag2 = aiListResult; // whole list

                        var tgrSectionPlaylistImage = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        tgrSectionPlaylistImage.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                        sectionPlaylistImage.GestureRecognizers.Add(tgrSectionPlaylistImage);


                        // The 8:2 star split gives the title four fifths of the width and the icon
                        // one fifth.
                        var gridLastWeek = new Grid
                        {
                            ColumnSpacing = 0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) }, // Title
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, // Image
                            },
                            Children =
                            {
                                { labelLastWeekClasses, 0,0 },
                                { sectionPlaylistImage, 1,0 }
                            }
                        };

                        // The 12-star first row holds the title; the rows added below share out
                        // the remaining height.
                        var gridInner = new Grid { Margin = new Thickness(0, 0, 0, 10), RowSpacing = 4, RowDefinitions = { new RowDefinition { Height = new GridLength(12, GridUnitType.Star) } } };

                        gridInner.Children.Add(gridLastWeek, 0, 0);


                        ScrollView scrollViewFilterChipsLastWeek = null;
                        bool bBuildFilterChips = false;
                        // Built on every pass, but added to gridInner only in the filter-chip
                        // branch.
                        var chipGroupLastWeekClasses = new SfChipGroup
                        {
                            Type = SfChipsType.Choice,
                            ChipTextColor = Color.White,
                            ChipBackgroundColor = Color.Crimson,
                            SelectedChipBackgroundColor = Color.FromHex("#04044A"),
                        };
                        var grid = new Grid();
                        grid.Children.Add(chipGroupLastWeekClasses);

                        List<FilterTagInfo> filterTagList = null;
                        // Same as the this-week section: filterTagList is null, so bBuildFilterChips stays
                        // false.
                        if (filterTagList != null && filterTagList.Count > 1) // 0 is the header
                        {
                            bBuildFilterChips = true;

                            foreach (var filter in filterTagList)
                            {
                                var filterChip = new FilterChip(filter.Name)
                                {
                                    ID = filter.FilterTagID,
                                    FontSize = _filterChipFontSize,
                                    TextColor = Color.White,
                                    BackgroundColor = Color.Crimson,
                                    BorderWidth = 0,
                                    BorderColor = Color.Transparent,
                                    Margin = 0,
                                };
                                // The entry with Sequence 0 is given the English name All.
                                if (filter.Sequence == 0)
                                {
                                    filterChip.NameEnglish = "All";
                                }

                                filterChip.Clicked += OnLastWeekClassesChipFilteredTag_Clicked;
                                chipGroupLastWeekClasses.Items.Add(filterChip);
                            }
                        }

                        scrollViewFilterChipsLastWeek = new ScrollView
                        {
                            Content = grid,
                            Orientation = ScrollOrientation.Horizontal,
                            Margin = new Thickness(15, 5, 5, -5), // to leave some space for Filter Tag Chips
                        };

                        if (bBuildFilterChips)
                        {
                            // With filter chips the rows are 12:20:68, leaving a gap row between
                            // the header and the chips.
                            gridInner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) }); // to make a gap between Header and chips
                            gridInner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68, GridUnitType.Star) });

                            gridInner.Children.Add(scrollViewFilterChipsLastWeek, 0, 1);
                            gridInner.Children.Add(scrollViewLastWeekClasses, 0, 2);
                        }
                        else
                        {
                            // With the single chip row at 40 stars, the chips get 40/52 of the
                            // frame height.
                            gridInner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });

                            gridInner.Children.Add(scrollViewLastWeekClasses, 0, 1);
                        }

                        // Same frame overrides as this week: height 240, light grey, small
                        // negative margin.
                        var frame = MakeFrame();
                        frame.Margin = new Thickness(-2, -1, 0, 0);
                        frame.HeightRequest = 240;
                        frame.BackgroundColor = Color.FromHex("#F1F3F3");
                        frame.Content = gridInner;
                        _stackLayoutLastWeekActivities.Children.Add(frame);
                    }
                }
            }


            // Default chip with a message, when there is no class to show.
            if (buildDefaultChip || ((videoIDsLastWeek != null && videoIDsLastWeek.Count == 0)))
            {
                // Unlike the this-week message chip, this one sets no VideoUrl, Duration or
                // ExLevel; the text is Chinese when the app language is zh-CN.
                var snapshotInfo = new SnapshotInfo();
                List<AssetInfo> aiList = new List<AssetInfo>
                {
                    new AssetInfo { Settings = "--",
                                    Title = AppDevice.IsAppLanguage_zhCN ? snapshotInfo.MessageLastWeek_zhCN : snapshotInfo.MessageLastWeek },
                };


                // Goes through BuildChips like a real chip, so it gets the same tap and play
                // handlers.
                BuildChips(aiList, _stackContentLastWeekClasses);

                // Stacks the title label above the scrolling row, without the frame and icon grid.
                var stackContentLastWeekTmp = new StackLayout { Orientation = StackOrientation.Vertical };
                stackContentLastWeekTmp.Children.Add(labelLastWeekClasses);
                stackContentLastWeekTmp.Children.Add(scrollViewLastWeekClasses);
                _stackLayoutLastWeekActivities.Children.Add(stackContentLastWeekTmp);
            }

            // Every path returns true; callers see the result only in the layout.
            return true;
        }
    }
}

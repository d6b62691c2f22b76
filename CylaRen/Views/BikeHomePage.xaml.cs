/*
 * Builds a home screen of horizontally scrolling video tiles, made of a header card and category
 * sections, from asset lists fetched through HoldMe.At and AppDB.Instance. Construction lays out
 * the background, subscribes to MessagingCenter messages that clear and rebuild the page, and
 * starts the build. Taps on tiles, the header card and the section playlist icons push
 * PlaylistPage or DetailsPage and then send an analytics event. Each section keeps in fields its
 * full asset list, a list with one entry per VideoID, its tile StackLayout, its playlist icon and
 * its filter chip group, and the filter and trainer handlers rewrite these together. Widgets carry
 * their data in Tag, Tag2 and Tag3, which the handlers cast back, so builders and handlers must
 * agree on what each slot holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Syncfusion.XForms.ComboBox;

using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;

using CylaRen.Views.Account;

using CylaRen.Localize;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.DB;

using CylaRen.Controls;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BikeHomePage : ContentPageBase
    {
        /// <summary>
        /// Full asset list for the home-user section, which may hold several entries per VideoID.
        /// It is replaced on each build and on each trainer selection, and FilterHomeUserChips
        /// filters it.
        /// </summary>
        List<AssetInfo> _homeUserAssetInfoList;
        /// <summary>
        /// Coach-trainer counterpart of the list above; FilterCoachTrainerChips filters it.
        /// </summary>
        List<AssetInfo> _coachTrainerAssetInfoList;

        /// <summary>
        /// Home-user assets reduced to one entry per VideoID, the first seen for each. It is what a
        /// filter returns for the show-all chip, and it is the first playlist behind the section
        /// icon.
        /// </summary>
        List<AssetInfo> _homeUserDistinctAssetInfoList;
        List<AssetInfo> _coachTrainerDistinctAssetInfoList;

        /// <summary>
        /// Tile strips shown inside horizontal ScrollViews. The section builders create each strip
        /// once and clear its children on later builds, so the same object survives rebuilds.
        /// </summary>
        StackLayout _stackContentRecommended;
        StackLayout _stackContentHomeUser;
        StackLayout _stackContentTVP;
        StackLayout _stackContentCoachTrainer;

        /// <summary>
        /// Section playlist icons. Tag holds the PlaylistHeaderInfo and Tag2 the list the icon
        /// opens. Filters and trainer rebuilds overwrite both, so the icon opens what the strip
        /// shows.
        /// </summary>
        ImageEx _homeUserImagePlaylist;
        ImageEx _coachTrainerImagePlaylist;

        /// <summary>
        /// Filter chip groups. OnSectionFilterTagChip_Clicked compares a chip's Tag with these
        /// references to tell which section the chip belongs to.
        /// </summary>
        SfChipGroup _homeUserChipGroup;
        SfChipGroup _coachTrainerChipGroup;

        /// <summary>
        /// Cap on the tiles built before the "more" tile. It is also the highest Sequence value
        /// that BuildSequencedChips gives a slot of its own, so slots run from 1 to 10.
        /// </summary>
        readonly int _maxInitialChips = 10;

        /// <summary>
        /// Coach-trainer chip colors. DeselectChip restores these values, so changing them changes
        /// the unselected look in both places.
        /// </summary>
        readonly Color _categoryChipTextColor = Color.Black;
        readonly Color _categoryFilterChipBackgroundColor = Color.GhostWhite;
        readonly int _categoryFilterChipFontSize = 14;

        public BikeHomePage()
        {
            InitializeComponent();
            Init();
        }

        void Init()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            this.SetNavigationBarColorWhite();
            SetBackgroundImageShared();

            // Subscribing before the first build means that a database update arriving while the
            // page is still building also triggers a clear and a rebuild.
            SubscribeUpdateDB(true);
            SubscribeRefreshHomePage(true);

            // The task from BuildHomePage is not awaited, so the constructor returns, and
            // IsInitHomePage is set, while the sections are still loading.
            BuildHomePage();

            HoldMe.At.IsInitHomePage = true;
        }

        void SetBackgroundImageShared()
        {
            // The image is an embedded resource, so its full name is the resource path prefix
            // joined with the file name.
            var imageSource = "pp_rev_home_750x900.png";

            imageBackground.Aspect = Aspect.AspectFill;
            imageBackground.Source = ImageSource.FromResource("CylaRen.Images.Views." + imageSource);

            // The 20-unit side margins here match the 40 that MakeTrainerComboBox subtracts from
            // the screen width.
            mainStackContent.Margin = new Thickness(20, 0, 20, 0);

            // Margins are tuned per device class. iOS phones pick an image offset by screen size
            // and return. iOS tablets start from defaults that two screen-size ranges can
            // override. Android phones pick an offset by model size. Any other device keeps only
            // the mainStackContent margin set above.
            if (AppDevice.IsiOS)
            {
                if (AppDevice.IsPhone)
                {
                    _gridMain.Margin = new Thickness(0, 0, -10, 0);
                    stackContentMain.Margin = new Thickness(-10, 15, -20, -40);

                    if (AppDevice.IsIPhone47)
                    {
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
                        imageBackground.Margin = new Thickness(0, -30, 0, 0);
                    }
                    else
                    {
                        imageBackground.Margin = new Thickness(0, -30, 0, 0);
                    }

                    // Returning here keeps the tablet block from running on a phone.
                    return;
                }

                if (AppDevice.IsTablet)
                {
                    // Default tablet margins, used when neither size range below matches.
                    _gridMain.Margin = new Thickness(0, 0, -10, 0);
                    stackContentMain.Margin = new Thickness(-10, 0, 0, -40);
                    imageBackground.Margin = new Thickness(-10, -80, 0, 0);

                    // For example, a ScreenHeight of 1194 matches this branch. A ScreenWidth of
                    // 1024 with a ScreenHeight of 1366 falls to the next one. A ScreenWidth of 800
                    // with a ScreenHeight of 1400 matches neither and keeps the defaults set
                    // above.
                    if (HoldMe.At.ScreenHeight >= 1100 && HoldMe.At.ScreenHeight <= 1300)
                    {
                        stackContentMain.Margin = new Thickness(-10, -20, 0, -40);
                        imageBackground.Margin = new Thickness(0, -10, 0, 0);
                        return;
                    }
                    if (HoldMe.At.ScreenWidth >= 1000 && HoldMe.At.ScreenHeight > 1300)
                    {
                        stackContentMain.Margin = new Thickness(-10, 20, 0, -40);
                        imageBackground.Margin = new Thickness(0, 0, 0, 0);
                        return;
                    }
                }
            }
            else if (AppDevice.IsAndroid && AppDevice.IsPhone)
            {
                // Android phones share these grid and stack margins, and only the image offset
                // depends on the model size.
                _gridMain.Margin = new Thickness(-10, 10, -10, 0);
                stackContentMain.Margin = new Thickness(0, 0, 0, -40);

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
                    imageBackground.Margin = new Thickness(0, -20, 0, 0);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Does nothing, so the subscriptions made in Init stay registered while the page is hidden
        /// and can still rebuild it.
        /// </summary>
        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// Pushes MainPage and then pops to the root, so the navigation stack ends at its root
        /// page.
        /// </summary>
        async void OnHomeToobarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainPage());
            await Navigation.PopToRootAsync();
        }

        async void OnHeaderStartButton_Clicked(object sender, EventArgs e)
        {
            await OnHeaderStartButtonClicked_ShowHeroSpacePlaylist(sender);
        }

        async void OnHeaderImageGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnHeaderImageTapped_ShowHeroSpacePlaylist(sender);
        }

        /// <summary>
        /// Handles chips built by DoBuildSectionFilterTags, whose Tag is the owning chip group and
        /// whose Tag2 is the trainer ID. Comparing references sends the tap to the matching
        /// section's filter with that trainer. A chip whose Tag matches neither group is ignored.
        /// </summary>
        private void OnSectionFilterTagChip_Clicked(object sender, EventArgs e)
        {
            var fChip = sender as FilterChip;
            if (fChip != null && fChip.Tag != null)
            {
                if (fChip.Tag == _homeUserChipGroup)
                {
                    FilterHomeUserChips(fChip, fChip.Tag2 as string);
                    return;
                }
                if (fChip.Tag == _coachTrainerChipGroup)
                {
                    FilterCoachTrainerChips(fChip, fChip.Tag2 as string);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles the chips from the first section build. They carry no trainer, so the filter
        /// runs with its default of "All".
        /// </summary>
        private void OnHomeUserFilterTagChip_Clicked(object sender, EventArgs e)
        {
            var fChip = sender as FilterChip;
            if (fChip != null)
            {
                FilterHomeUserChips(fChip);
            }
        }

        private void OnCoachTrainerFilterTagChip_Clicked(object sender, EventArgs e)
        {
            var fChip = sender as FilterChip;
            if (fChip != null)
            {
                FilterCoachTrainerChips(fChip);
            }
        }

        async void OnSectionImagePlaylistGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnSectionImagePlaylistTapped_ShowSectionPlaylist(sender);
        }

        async void OnChipGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnChipTapped_ShowDetailsOrPlaylist(sender);
        }

        async void OnChipPlayButton_Clicked(object sender, EventArgs e)
        {
            await OnChipPlayButtonClicked_PlayVideo(sender);
        }

        /// <summary>
        /// The combo box Tag holds the section's TrainerInfo list, set when the section was built.
        /// e.Value is the chosen display name, which the called method maps back to a trainer ID.
        /// </summary>
        async void OnHomeUsersectionTrainersComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBoxEx;
            if (comboBox != null)
            {
                await DoBuildHomeUserSectionChips_FilteredByTrainer(e.Value as string, comboBox.Tag as List<TrainerInfo>);
            }
        }

        async void OnCoachTrainerSectionTrainersComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBoxEx;
            if (comboBox != null)
            {
                await DoBuildCoachTrainerSectionChips_FilteredByTrainer(e.Value as string, comboBox.Tag as List<TrainerInfo>);
            }
        }


        /// <summary>
        /// Opens the header list in its stored order, while a tap on the header image orders it by
        /// RowID. Tag2 was copied from the card frame's Tag3 when the header was built, so both
        /// paths open with the same header info.
        /// </summary>
        async Task OnHeaderStartButtonClicked_ShowHeroSpacePlaylist(object sender)
        {
            var actionBtn = sender as CardViewChipButton;
            if (actionBtn != null && actionBtn.Tag != null)
            {
                var aiList = actionBtn.Tag as List<AssetInfo>;
                if (aiList != null)
                {
                    await NavigateToPlaylistOrDetailsPage(aiList, actionBtn.Tag2 as PlaylistHeaderInfo);

                    // The analytics target follows the same count rule as
                    // NavigateToPlaylistOrDetailsPage: a single asset is reported as a details
                    // view, more than one as a playlist.
                    var actionBtnCatNameEn = GetCategoryNameEnglish(aiList[0].CategoryNameID);

                    if (aiList.Count == 1)
                    {
                        await AnalyticsAppTrackingAsync("OnHome_REV_HeroSpace_StartButton", aiList[0].CategoryID, "REV_Home", "REV_HomeHeroSpaceStartButton",
                              "REV_Details", "REV_Details", aiList[0].FilterTagID, actionBtnCatNameEn);
                    }
                    else if (aiList.Count > 1)
                    {
                        await AnalyticsAppTrackingAsync("OnHome_REV_HeroSpace_StartButton", aiList[0].CategoryID, "REV_Home", "REV_HomeHeroSpaceStartButton",
                              "REV_Playlist", "REV_Playlist", aiList[0].FilterTagID, actionBtnCatNameEn);
                    }
                }
            }
        }

        async Task OnHeaderImageTapped_ShowHeroSpacePlaylist(object sender)
        {
            CardViewFrame cf = sender as CardViewFrame;
            if (cf != null && cf.Tag != null)
            {
                var aiList = cf.Tag as List<AssetInfo>;
                if (aiList != null)
                {
                    // Sorting builds a new list by RowID, so the playlist and the reported asset
                    // follow row order and not the order the card was built with.
                    var sortedPlayList = aiList.OrderBy(sequence => sequence.RowID).ToList();
                    await NavigateToPlaylistOrDetailsPage(sortedPlayList, cf.Tag3 as PlaylistHeaderInfo);

                    var firstAsset = sortedPlayList[0];
                    var frameCatNameEn = GetCategoryNameEnglish(firstAsset.CategoryNameID);

                    if (aiList.Count == 1)
                    {
                        await AnalyticsAppTrackingAsync("OnHome_REV_HeroSpace", firstAsset.CategoryID, "REV_Home", "REV_HomeHeroSpace",
                              "REV_Details", "REV_Details", firstAsset.FilterTagID, frameCatNameEn);
                    }
                    else if (aiList.Count > 1)
                    {
                        await AnalyticsAppTrackingAsync("OnHome_REV_HeroSpace", firstAsset.CategoryID, "REV_Home", "REV_HomeHeroSpace",
                              "REV_Playlist", "REV_Playlist", firstAsset.FilterTagID, frameCatNameEn);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a section's current list, taken from the icon's Tag2, in RowID order. If the first
        /// home-user chip is selected and category "200" is found, that category's name and
        /// description replace the icon's header. The check reads only the home-user group,
        /// whichever section's icon was tapped.
        /// </summary>
        async Task OnSectionImagePlaylistTapped_ShowSectionPlaylist(object sender)
        {
            var image = sender as ImageEx;
            if (image != null)
            {
                var filteredList = image.Tag2 as List<AssetInfo>;
                if (filteredList != null)
                {
                    bool isShowAll = false;
                    PlaylistHeaderInfo playlistHeaderInfoAll = null;

                    // The show-all header applies only when the home-user group has chips and its
                    // first chip is selected; in every other case the icon's own Tag header is
                    // used.
                    if (_homeUserChipGroup != null && _homeUserChipGroup.Items.Count > 0)
                    {
                        var chip = _homeUserChipGroup.Items[0] as FilterChip;
                        if (chip != null && chip.IsSelected)
                        {
                            var categoryNameIDInfo = await AppDB.Instance.GetCategoryNameIDInfoAsync("200");
                            if (categoryNameIDInfo != null)
                            {
                                isShowAll = true;
                                playlistHeaderInfoAll = new PlaylistHeaderInfo()
                                {
                                    Title = categoryNameIDInfo.CategoryName,
                                    PlaylistDescription = categoryNameIDInfo.PlaylistDescription
                                };
                            }
                        }
                    }

                    // An empty list skips both navigation and analytics, since the first asset is
                    // needed for the event.
                    List<AssetInfo> sortedPlayList = filteredList.OrderBy(sequence => sequence.RowID).ToList();
                    if (sortedPlayList.Count > 0)
                    {
                        // The loading dialog is disposed once the push completes, so it stays up
                        // while the playlist page is constructed.
                        using (UserDialogs.Instance.Loading(""))
                        {
                            if (isShowAll && playlistHeaderInfoAll != null)
                            {
                                await Navigation.PushAsync(new PlaylistPage(sortedPlayList, playlistHeaderInfoAll, "Plate", 10));
                            }
                            else
                            {
                                await Navigation.PushAsync(new PlaylistPage(sortedPlayList, image.Tag as PlaylistHeaderInfo, "Plate", 10));
                            }
                        }

                        var firstAsset = sortedPlayList[0];
                        var imageCatNameEn = GetCategoryNameEnglish(firstAsset.CategoryNameID);

                        // The event name embeds the first asset's CategoryID. For example, the
                        // CategoryID "REV_HomeUser" gives "OnHome_REV_REV_HomeUser_PlaylistIcon".
                        await AnalyticsAppTrackingAsync("OnHome_REV_" + firstAsset.CategoryID + "_PlaylistIcon", firstAsset.CategoryID, "REV_Home", "REV_HomePlaylistIcon",
                              "REV_Playlist", "REV_Playlist", firstAsset.FilterTagID, imageCatNameEn);
                    }
                }
            }
        }

        /// <summary>
        /// A tile frame with a list in Tag2 is a playlist tile, built by BuildSequencedChips or
        /// BuildMOREPlaylistChip, and Tag3 holds its header info. A frame without one holds a
        /// single asset in Tag, which opens DetailsPage directly.
        /// </summary>
        async Task OnChipTapped_ShowDetailsOrPlaylist(object sender)
        {
            var cf = sender as CardViewFrame;
            if (cf != null)
            {
                var list = cf.Tag2 as List<AssetInfo>;
                if (list != null)
                {
                    bool isTappedOn3DotsMoreChip = false;
                    // Playlist tiles are ordered by PlaylistSequence. The "more" tile, titled as
                    // BuildMOREPlaylistChip titles it, is reordered by RowID instead, and is
                    // tracked under a separate analytics event.
                    List<AssetInfo> sortedPlayList = list.OrderBy(sequence => sequence.PlaylistSequence).ToList();

                    var assetInfo = cf.Tag as AssetInfo;
                    // The comparison ignores case but must match the whole title, so the tile is
                    // recognized only while both places build the title from
                    // AppResources.TitleMore and the same three dots.
                    if (assetInfo != null && Util.IsSameStringIgnoreCase(assetInfo.Title, $"{AppResources.TitleMore}..."))
                    {
                        isTappedOn3DotsMoreChip = true;
                        sortedPlayList = list.OrderBy(sequence => sequence.RowID).ToList();
                    }

                    // Lists of 30 or more assets show a loading dialog during navigation, and
                    // shorter ones navigate without it.
                    if (sortedPlayList.Count >= 30)
                    {
                        using (UserDialogs.Instance.Loading(""))
                        {
                            await NavigateToPlaylistOrDetailsPage(sortedPlayList, cf.Tag3 as PlaylistHeaderInfo);
                        }
                    }
                    else
                    {
                        await NavigateToPlaylistOrDetailsPage(sortedPlayList, cf.Tag3 as PlaylistHeaderInfo);
                    }

                    // Playlist tiles report the ChipMore event and the "more" tile reports
                    // Chip3DotsMore. Both are named from the first asset of the sorted list.
                    if (!isTappedOn3DotsMoreChip)
                    {
                        var firstAsset = sortedPlayList[0];
                        await AnalyticsAppTrackingAsync("OnHome_REV_" + firstAsset.CategoryID + "_ChipMore", firstAsset.CategoryID, "REV_Home", "REV_HomeChipMore",
                              "REV_Playlist", "REV_Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                    }
                    else if (isTappedOn3DotsMoreChip)
                    {
                        var firstAsset = sortedPlayList[0];
                        await AnalyticsAppTrackingAsync("OnHome_REV_" + firstAsset.CategoryID + "_Chip3DotsMore", firstAsset.CategoryID, "REV_Home", "REV_HomeChip3DotsMore",
                              "REV_Playlist", "REV_Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                    }
                }
                else
                {
                    var assetInfo = cf.Tag as AssetInfo;
                    if (assetInfo != null)
                    {
                        // DetailsPage gets null for the list here, while the single-asset case in
                        // NavigateToPlaylistOrDetailsPage passes the one-item list.
                        await Navigation.PushAsync(new DetailsPage(assetInfo, null, 11));
                        // Unlike the playlist events, the label sent here is the video name and
                        // not an English category name.
                        await AnalyticsAppTrackingAsync("OnHome_REV_" + assetInfo.CategoryID + "_ChipImage", assetInfo.CategoryID, "REV_Home", "REV_HomeChip",
                              "REV_Details", "REV_Details", assetInfo.FilterTagID, assetInfo.VideoName);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the asset held in the round button's Tag. The analytics event records its VideoID
        /// and VideoName after PlayVideoBase returns.
        /// </summary>
        async Task OnChipPlayButtonClicked_PlayVideo(object sender)
        {
            var actionBtn = sender as ActionButtonIconCircular;
            if (actionBtn != null)
            {
                var assetInfo = actionBtn.Tag as AssetInfo;
                if (assetInfo != null)
                {
                    await PlayVideoBase(assetInfo, true);

                    await AnalyticsAppTrackingAsync("OnHome_REV_" + assetInfo.CategoryID + "_ChipPlayVideo", assetInfo.CategoryID, "REV_Home", "REV_HomeChipPlayVideoButton",
                          "REV_PlayVideo", "REV_PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                }
            }
        }


        /// <summary>
        /// Base card for a section. The section builders replace its Margin, HeightRequest and
        /// BackgroundColor after calling this.
        /// </summary>
        CustomShadowFrame MakeFrame()
        {
            return new CustomShadowFrame()
            {
                CornerRadius = 0,
                Padding = new Thickness(0, 5, 0, 0),
                Margin = new Thickness(-3, 20, -5, 0),

                HeightRequest = 310,
                HasShadow = false,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.White
            };
        }

        Label MakeLabel(string title)
        {
            return new Label
            {
                Text = title,
                FontSize = 20,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0)
            };
        }

        ImageEx MakePlaylistImage(string imageName)
        {
            return new ImageEx(imageName)
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 10, 0),
            };
        }

        /// <summary>
        /// The combo spans the screen width less 40, the two 20-unit side margins of
        /// mainStackContent. Its negative bottom margin, which differs slightly per platform, pulls
        /// the chip row up beneath it.
        /// </summary>
        ComboBoxEx MakeTrainerComboBox()
        {
            var dropdownTextColor = Color.DodgerBlue;
            var ddlHeight = 40;
            var ddlWidth = HoldMe.At.ScreenWidth - 40;

            var comboBox = new ComboBoxEx()
            {
                ShowBorder = false,
                TextColor = dropdownTextColor,
                BackgroundColor = Color.GhostWhite,
                Watermark = AppResources.UserTypeTrainer + "...",
                WatermarkColor = Color.Crimson,
                DropDownCornerRadius = 10,
                DropDownTextColor = dropdownTextColor,
                DropDownBackgroundColor = Color.GhostWhite,
                HeightRequest = ddlHeight,
                WidthRequest = ddlWidth,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            if (AppDevice.IsAndroid)
            {
                comboBox.Margin = new Thickness(0, 0, 0, -15);
            }
            else if (AppDevice.IsiOS)
            {
                comboBox.Margin = new Thickness(0, 0, 0, -14.4);
            }

            return comboBox;
        }


        /// <summary>
        /// Appends three dots and a single "more" tile after a section's tiles. The tile's playlist
        /// is distinctList, so a tap opens every distinct asset and not only the ones already
        /// shown. aiListToBuild is only checked for null. When no header info is given, the title
        /// parameter becomes the playlist title.
        /// </summary>
        void BuildMOREPlaylistChip(string title, StackLayout stackLayout, List<AssetInfo> aiListToBuild, List<AssetInfo> distinctList, PlaylistHeaderInfo playlistHeaderInfo = null,
                                   string ellipsisColor = "black")
        {
            if (aiListToBuild != null && stackLayout != null)
            {
                AssetInfo ai = new AssetInfo();
                // OnChipTapped_ShowDetailsOrPlaylist compares this title to recognize the tile, so
                // both places must produce the same string.
                ai.Title = $"{AppResources.TitleMore}...";
                ai.ImageName = "pp_home_gettingstarted";
                ai.ImageUrl = "pp_home_gettingstarted.png";
                ai.XImageUrl = "pp_home_gettingstarted_x.png";

                if (playlistHeaderInfo == null)
                {
                    playlistHeaderInfo = new PlaylistHeaderInfo() { Title = title };
                }

                // A null or empty color falls back to black. A value other than "white" or "black"
                // leaves the three dot images without a source.
                if (string.IsNullOrEmpty(ellipsisColor))
                {
                    ellipsisColor = "black";
                }

                stackLayout.Children.Add(BuildEllipsis(ellipsisColor));

                var aiList = new List<AssetInfo>() { ai };
                // The dummy asset is the only tile built, and distinctList with the header info is
                // passed as the playlist that the tile opens.
                BuildChips(aiList, stackLayout, distinctList, playlistHeaderInfo);
                aiList.Clear();
            }
        }

        StackLayout BuildEllipsis(string ellipsisColor)
        {
            var ellipsis1 = new ImageEx();
            var ellipsis2 = new ImageEx();
            var ellipsis3 = new ImageEx();

            var resourcePrefix = "CylaRen.Images.";
            if (Util.IsSameStringIgnoreCase(ellipsisColor, "white"))
            {
                ellipsis1.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
                ellipsis2.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
                ellipsis3.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
            }
            else if (Util.IsSameStringIgnoreCase(ellipsisColor, "black"))
            {
                ellipsis1.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
                ellipsis2.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
                ellipsis3.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
            }

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,

                Children =
                {
                    ellipsis1,
                    ellipsis2,
                    ellipsis3,
                }
            };
        }

        /// <summary>
        /// With true, the handler clears and rebuilds the page on "_updateDBAssets_" messages from
        /// UpdateDB whose payload is true. With false, that subscription is removed.
        /// </summary>
        void SubscribeUpdateDB(bool subscribe)
        {
            if (subscribe)
            {
                MessagingCenter.Subscribe<UpdateDB, bool>(this, "_updateDBAssets_", (sender, isUpdateDbAndUI) =>
                {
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

        void SubscribeRefreshHomePage(bool subscribe)
        {
            if (subscribe)
            {
                // Uses two subscriptions under the same key, one for each sender type, because
                // MessagingCenter matches the sender type. A true payload rebuilds the page, and
                // only on Android.
                MessagingCenter.Subscribe<PlayVideoPage, bool>(this, "_refreshhomepage_", (sender, isRefreshHomePage) =>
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

                MessagingCenter.Subscribe<PlayFormVideoLibPage, bool>(this, "_refreshhomepage_", (sender, isRefreshHomePage) =>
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
        /// Empties every tile strip and the three XAML containers. The strip objects survive and
        /// are refilled by the next build. The null-conditional calls cover strips that have not
        /// been created yet.
        /// </summary>
        void ClearAll()
        {
            _stackContentRecommended?.Children.Clear();

            _stackContentHomeUser?.Children.Clear();
            _stackContentTVP?.Children.Clear();
            _stackContentCoachTrainer?.Children.Clear();

            stackLayoutCoachTrainer.Children.Clear();
            stackLayoutClasses.Children.Clear();

            stackLayoutHeader.Children.Clear();
        }

        /// <summary>
        /// More than one asset opens PlaylistPage, exactly one opens DetailsPage along with the
        /// list, and a null or empty list does nothing.
        /// </summary>
        async Task NavigateToPlaylistOrDetailsPage(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null)
            {
                if (aiList.Count > 1)
                {
                    await Navigation.PushAsync(new PlaylistPage(aiList, playlistHeaderInfo, "REV", 10));
                }
                else if (aiList.Count == 1)
                {
                    await Navigation.PushAsync(new DetailsPage(aiList[0], aiList, 11));
                }
            }
        }

        /// <summary>
        /// Runs the header build and then the classes build, awaiting each, and always returns
        /// true.
        /// </summary>
        async Task<bool> BuildHomePage()
        {
            await BuildHeaderSection();
            await BuildClassesSection();
            return true;
        }


        async Task<bool> BuildHeaderSection()
        {
            // The English category and filter-tag lists are reloaded on every build, including
            // rebuilds triggered by messages, so later lookups see the current data.
            _baseEnglishCategoryNameIDInfoList?.Clear();
            _baseEnglishCategoryNameIDInfoList = await HoldMe.At.GetAllCategoryNameIDInfoAsync();

            _baseEnglishFilterTagInfoList?.Clear();
            _baseEnglishFilterTagInfoList = await HoldMe.At.GetAllFilterTagsAsync();

            // Uses the same category fetch as BuildClassesSection, so the header card and the
            // home-user section draw from the same assets. An empty result leaves the header
            // empty.
            var aiList = await HoldMe.At.GetAssetsByCategoryAsync("REV_HomeUser", "REV");

            if (aiList != null && aiList.Count > 0)
            {
                // If category "200" is not found, the header keeps an empty PlaylistHeaderInfo
                // instead of null.
                PlaylistHeaderInfo playlistHeaderInfo = new PlaylistHeaderInfo();

                var categoryNameIDInfo = await AppDB.Instance.GetCategoryNameIDInfoAsync("200");
                if (categoryNameIDInfo != null)
                {
                    playlistHeaderInfo = new PlaylistHeaderInfo()
                    {
                        Title = categoryNameIDInfo.CategoryName,
                        PlaylistDescription = categoryNameIDInfo.PlaylistDescription
                    };
                }

                // Keeps one asset per VideoID, the first in list order. For example, VideoIDs [A,
                // B, A, C] keep the entries at positions 0, 1 and 3, so the second A is dropped.
                var distinctList = aiList.Select(c => c.VideoID).Distinct().Select(c => aiList.FirstOrDefault(r => r.VideoID == c)).ToList();

                var cardHeader = new CardViewHeader_REV(distinctList, playlistHeaderInfo);

                cardHeader.StartButton.Clicked += OnHeaderStartButton_Clicked;
                // Copying the frame's Tag3 gives the start button the same header info that the
                // frame tap reads.
                cardHeader.StartButton.Tag2 = cardHeader.CardFrame.Tag3;

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                tapGestureRecognizer.Tapped += OnHeaderImageGestureReconizer_Tapped;
                cardHeader.CardFrame.GestureRecognizers.Add(tapGestureRecognizer);

                var separatorBottom = new SfButton()
                {
                    HeightRequest = 8,
                    Margin = new Thickness(-5, 0, -5, 0),
                    BackgroundGradient = HoldMe.At.BlueDividerGradientBrush
                };

                // The negative bottom margin lets the card overlap the divider added below it.
                cardHeader.CardFrame.Margin = new Thickness(0, 0, 0, -20);

                stackLayoutHeader.Children.Add(cardHeader.CardFrame);
                stackLayoutHeader.Children.Add(separatorBottom);
            }

            return true;
        }

        /// <summary>
        /// Builds the home-user section: a title row with the playlist icon, an optional trainer
        /// combo box, filter chips and the tile strip, stacked in a four-row grid inside a colored
        /// frame added to stackLayoutClasses. It stores the lists, the strip, the icon and the chip
        /// group in the fields that the filter and trainer handlers later rewrite.
        /// </summary>
        async Task<bool> BuildClassesSection()
        {
            var aiListHomeUserSequenced = await HoldMe.At.GetAssetsByCategoryAsync("REV_HomeUser", "REV");
            _homeUserAssetInfoList = aiListHomeUserSequenced;

            var aiList = aiListHomeUserSequenced;
            if (aiList != null && aiList.Count > 0)
            {
                var sectionTitle = AppResources.MeClasses;

                if (_stackContentHomeUser == null)
                {
                    _stackContentHomeUser = new StackLayout
                    {
                        Padding = 5,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                    };
                }
                _stackContentHomeUser.Children.Clear();

                var scrollViewHomeUser = new ScrollView
                {
                    Margin = 0,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = _stackContentHomeUser
                };

                _homeUserDistinctAssetInfoList = aiList.Select(c => c.VideoID).Distinct().Select(c => aiList.FirstOrDefault(r => r.VideoID == c)).ToList();

                var distinctList = _homeUserDistinctAssetInfoList;
                var aiListToBuild = new List<AssetInfo>();

                // The first distinct asset decides the layout: a Sequence from 1 to 99 gives
                // sequenced tiles, anything else plain tiles. For example, 14 unsequenced distinct
                // assets give tiles for the first 10, and exactly 10 give all 10.
                if ((distinctList[0].Sequence > 0) && (distinctList[0].Sequence < 100))
                {
                    await BuildSequencedChips(distinctList, _stackContentHomeUser);
                }
                else
                {
                    aiListToBuild = distinctList;
                    if (distinctList.Count >= _maxInitialChips)
                    {
                        aiListToBuild = distinctList.GetRange(0, _maxInitialChips);
                    }
                    BuildChips(aiListToBuild, _stackContentHomeUser);
                }

                // The "more" tile appears only above the cap, so 11 distinct assets show 10 tiles
                // plus "more", while 10 assets show no "more" tile. In the sequenced branch
                // aiListToBuild stays empty, which BuildMOREPlaylistChip accepts.
                if (distinctList.Count > _maxInitialChips)
                {
                    BuildMOREPlaylistChip(sectionTitle, _stackContentHomeUser, aiListToBuild, distinctList, null, "white");
                }

                Label labelHomeUser = MakeLabel(sectionTitle);
                labelHomeUser.TextColor = Color.White;
                labelHomeUser.Margin = new Thickness(20, 0, 0, 0);

                ComboBoxEx trainersComboBox = MakeTrainerComboBox();
                trainersComboBox.SelectionChanged += OnHomeUsersectionTrainersComboBox_SelectionChanged;

                bool hasTrainers = false;
                var trainerList = await HoldMe.At.GetAllTrainerInfoAsync();
                if (trainerList != null && trainerList.Count > 0)
                {
                    // Only trainers flagged for this section are offered. If none are, hasTrainers
                    // stays false and the combo box is never added to the grid.
                    var trainersInSection = trainerList.FindAll(ti => ti.IsInSectionREVHomeUser);

                    if (trainersInSection != null && trainersInSection.Count > 0)
                    {
                        List<string> comboboxSource = new List<string>();
                        foreach (TrainerInfo trainerInfo in trainersInSection)
                        {
                            comboboxSource.Add(trainerInfo.Name);
                        }

                        hasTrainers = true;

                        // "All" is offered only when there are two or more trainers, so with one
                        // trainer the list holds only that name.
                        if (trainersInSection.Count > 1)
                        {
                            comboboxSource.Insert(0, AppResources.TitleAll);
                        }

                        trainersComboBox.ComboBoxSource = comboboxSource;
                        // Tag keeps the TrainerInfo list so the selection handler can map a chosen
                        // name back to an ID.
                        trainersComboBox.Tag = trainersInSection;
                    }
                }

                var imagePlaylistHomeUser = MakePlaylistImage("outline_dynamic_feed_white_24pt.png");
                _homeUserImagePlaylist = imagePlaylistHomeUser;

                var playlistHeaderInfo = new PlaylistHeaderInfo();
                // The icon's title is the first asset's category name. Later filters add tag
                // details to this same object instead of replacing it.
                playlistHeaderInfo.Title = aiList[0].CategoryName;
                imagePlaylistHomeUser.Tag = playlistHeaderInfo;
                imagePlaylistHomeUser.Tag2 = _homeUserDistinctAssetInfoList;

                TapGestureRecognizer tapGestureRecognizerPlaylist = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerPlaylist.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                imagePlaylistHomeUser.GestureRecognizers.Add(tapGestureRecognizerPlaylist);

                // The title row splits 8 to 2 between the label and the icon.
                var columnDefinitionCollection = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                };

                var gridSectionTitle = new Grid()
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = columnDefinitionCollection,
                };
                gridSectionTitle.Children.Add(labelHomeUser, 0, 0);
                gridSectionTitle.Children.Add(imagePlaylistHomeUser, 1, 0);

                _homeUserChipGroup = new SfChipGroup()
                {
                    Type = SfChipsType.Filter,

                    ChipTextColor = Color.White,
                    ChipBackgroundColor = Color.Crimson,
                    SelectedChipBackgroundColor = Color.FromHex("#04044A"),

                    Margin = new Thickness(10, 5, 0, 5)
                };

                // These first chips are wired to OnHomeUserFilterTagChip_Clicked and get no Tag or
                // Tag2, unlike the chips built by DoBuildSectionFilterTags.
                var filterTagsList = await AppDB.Instance.GetFilterTagsByCategoryIDAsync("REV_HomeUser");
                if (filterTagsList != null)
                {
                    foreach (var tagInfo in filterTagsList)
                    {
                        var chip = new FilterChip(Util.NAToEmpty(tagInfo.Name))
                        {
                            ID = tagInfo.FilterTagID,

                            FontSize = _categoryFilterChipFontSize,
                            TextColor = Color.White,
                            BackgroundColor = Color.Crimson,
                            BorderWidth = 0,
                            BorderColor = Color.Transparent,
                            Margin = 0
                        };
                        chip.Clicked += OnHomeUserFilterTagChip_Clicked;
                        _homeUserChipGroup.Items.Add(chip);
                    }
                }

                var scrollChipGroup = new ScrollView
                {
                    Content = _homeUserChipGroup,
                    Orientation = ScrollOrientation.Horizontal,
                    Margin = new Thickness(15, 10, 5, -15)
                };

                // Star heights of 12, 12, 20 and 65 share the grid, so the tile strip gets 65 of
                // the 109 parts. Without trainers the combo row stays reserved but empty.
                var rowDefinitionCollection = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(12, GridUnitType.Star) },
                    new RowDefinition {Height = new GridLength(12, GridUnitType.Star) },
                    new RowDefinition {Height = new GridLength(20, GridUnitType.Star) },
                    new RowDefinition {Height = new GridLength(65, GridUnitType.Star) },
                };
                var grid = new Grid()
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowSpacing = 4,
                    RowDefinitions = rowDefinitionCollection,
                };
                grid.Children.Add(gridSectionTitle, 0, 0);
                if (hasTrainers)
                {
                    grid.Children.Add(trainersComboBox, 0, 1);
                }
                grid.Children.Add(scrollChipGroup, 0, 2);
                grid.Children.Add(scrollViewHomeUser, 0, 3);

                var frame = MakeFrame();
                frame.Margin = new Thickness(-2, -1, 0, 0);
                // 280 replaces the 310 set by MakeFrame.
                frame.HeightRequest = 280;
                frame.BackgroundColor = Constants.AppColorPrimary;
                frame.Content = grid;

                stackLayoutClasses.Children.Add(frame);
            }

            return true;
        }


        /// <summary>
        /// Coach-trainer version of BuildClassesSection, with its own category, colors and fields.
        /// It also places a grey divider above the frame and, on Android, adds a bottom margin of
        /// 100 to the container.
        /// </summary>
        async Task<bool> BuildCoachTrainerSection()
        {
            var aiListCoachTrainerSequenced = await HoldMe.At.GetAssetsByCategoryAsync("CoachTrainer", "Plate");
            _coachTrainerAssetInfoList = aiListCoachTrainerSequenced;

            var aiList = aiListCoachTrainerSequenced;
            if (aiList != null && aiList.Count > 0)
            {
                var sectionTitle = AppResources.AmCoachTrainer;

                if (_stackContentCoachTrainer == null)
                {
                    _stackContentCoachTrainer = new StackLayout
                    {
                        Padding = 5,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                    };
                }
                _stackContentCoachTrainer.Children.Clear();

                var scrollViewCoachTrainer = new ScrollView
                {
                    Margin = 0,
                    Orientation = ScrollOrientation.Horizontal,
                    Content = _stackContentCoachTrainer
                };

                _coachTrainerDistinctAssetInfoList = aiList.Select(c => c.VideoID).Distinct().Select(c => aiList.FirstOrDefault(r => r.VideoID == c)).ToList();

                var distinctList = _coachTrainerDistinctAssetInfoList;
                var aiListToBuild = new List<AssetInfo>();
                if ((distinctList[0].Sequence > 0) && (distinctList[0].Sequence < 100))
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
                    BuildMOREPlaylistChip(sectionTitle, _stackContentCoachTrainer, aiListToBuild, distinctList, null, "black");
                }

                Label labelCoachTrainer = MakeLabel(sectionTitle);
                labelCoachTrainer.Margin = new Thickness(20, 0, 0, 0);

                ComboBoxEx trainersComboBox = MakeTrainerComboBox();
                trainersComboBox.SelectionChanged += OnCoachTrainerSectionTrainersComboBox_SelectionChanged;

                bool hasTrainers = false;
                var trainerList = await HoldMe.At.GetAllTrainerInfoAsync();
                if (trainerList != null && trainerList.Count > 0)
                {
                    var trainersInSection = trainerList.FindAll(ti => ti.IsInSectionREVCoachTrainer);
                    if (trainersInSection != null && trainersInSection.Count > 0)
                    {
                        List<string> comboboxSource = new List<string>();
                        foreach (TrainerInfo trainerInfo in trainersInSection)
                        {
                            comboboxSource.Add(trainerInfo.Name);
                        }

                        hasTrainers = true;

                        if (trainersInSection.Count > 1)
                        {
                            comboboxSource.Insert(0, AppResources.TitleAll);
                        }

                        trainersComboBox.ComboBoxSource = comboboxSource;
                        trainersComboBox.Tag = trainersInSection;
                    }
                }

                var imagePlaylistCoachTrainer = MakePlaylistImage("outline_dynamic_feed_black_24pt.png");
                _coachTrainerImagePlaylist = imagePlaylistCoachTrainer;

                var playlistHeaderInfo = new PlaylistHeaderInfo();
                playlistHeaderInfo.Title = aiList[0].CategoryName;
                imagePlaylistCoachTrainer.Tag = playlistHeaderInfo;
                imagePlaylistCoachTrainer.Tag2 = _coachTrainerDistinctAssetInfoList;

                TapGestureRecognizer tapGestureRecognizerPlaylist = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizerPlaylist.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                imagePlaylistCoachTrainer.GestureRecognizers.Add(tapGestureRecognizerPlaylist);

                var columnDefinitionCollection = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                };

                var gridSectionTitle = new Grid()
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = columnDefinitionCollection,
                };
                gridSectionTitle.Children.Add(labelCoachTrainer, 0, 0);
                gridSectionTitle.Children.Add(imagePlaylistCoachTrainer, 1, 0);

                // Unselected chips use the field colors and selected ones use the app's primary
                // color, the same pair that SelectChip and DeselectChip switch between.
                _coachTrainerChipGroup = new SfChipGroup()
                {
                    Type = SfChipsType.Filter,

                    ChipTextColor = _categoryChipTextColor,
                    ChipBackgroundColor = _categoryFilterChipBackgroundColor,
                    SelectedChipBackgroundColor = Constants.AppColorPrimary,

                    Margin = new Thickness(10, 5, 0, 5)
                };

                var filterTagsList = await AppDB.Instance.GetFilterTagsByCategoryIDAsync("CoachTrainer");
                if (filterTagsList != null)
                {
                    foreach (var tagInfo in filterTagsList)
                    {
                        var chip = new FilterChip(Util.NAToEmpty(tagInfo.Name))
                        {
                            ID = tagInfo.FilterTagID,

                            FontSize = _categoryFilterChipFontSize,
                            TextColor = _categoryChipTextColor,
                            BackgroundColor = _categoryFilterChipBackgroundColor,
                            BorderWidth = 0,
                            BorderColor = Color.Transparent,
                            Margin = 0
                        };
                        chip.Clicked += OnCoachTrainerFilterTagChip_Clicked;
                        _coachTrainerChipGroup.Items.Add(chip);
                    }
                }

                var scrollChipGroup = new ScrollView
                {
                    Content = _coachTrainerChipGroup,
                    Orientation = ScrollOrientation.Horizontal,
                    Margin = new Thickness(15, 10, 5, -15)
                };

                var rowDefinitionCollection = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(12, GridUnitType.Star) },
                    new RowDefinition {Height = new GridLength(12, GridUnitType.Star) },
                    new RowDefinition {Height = new GridLength(20, GridUnitType.Star) },
                    new RowDefinition {Height = new GridLength(65, GridUnitType.Star) },
                };
                var grid = new Grid()
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowSpacing = 4,
                    RowDefinitions = rowDefinitionCollection,
                };
                grid.Children.Add(gridSectionTitle, 0, 0);
                if (hasTrainers)
                {
                    grid.Children.Add(trainersComboBox, 0, 1);
                }
                grid.Children.Add(scrollChipGroup, 0, 2);
                grid.Children.Add(scrollViewCoachTrainer, 0, 3);

                var frame = MakeFrame();
                frame.Margin = new Thickness(-2, -1, 0, 0);
                frame.HeightRequest = 280;
                frame.BackgroundColor = Color.OliveDrab;
                frame.Content = grid;

                SfButton separatorBottom = new SfButton()
                {
                    HeightRequest = 8,
                    Margin = new Thickness(-5, -5, -5, 0),
                    BackgroundGradient = HoldMe.At.GreyDividerGradientBrush
                };

                stackLayoutCoachTrainer.Children.Add(separatorBottom);
                stackLayoutCoachTrainer.Children.Add(frame);
                if (AppDevice.IsAndroid)
                {
                    stackLayoutCoachTrainer.Margin = new Thickness(0, 0, 0, 100);
                }
            }

            return true;
        }


        /// <summary>
        /// Builds one tile per Sequence value from 1 to 10. When that value's category is active,
        /// its group becomes a single playlist tile titled from the category, using the first
        /// asset's images. Otherwise the group's assets are built as plain tiles. Each value found
        /// adds one to the count whichever branch it took, and the method returns that count.
        /// </summary>
        async Task<int> BuildSequencedChips(List<AssetInfo> aiList, StackLayout stackLayout)
        {
            var chipCount = 0;

            if (aiList != null && stackLayout != null)
            {
                AssetInfo assetInfo = null;

                List<AssetInfo> listCatNameID = null;
                List<AssetInfo> aiListToBuild = new List<AssetInfo>();

                for (int i = 1; i <= _maxInitialChips; i++)
                {
                    aiListToBuild.Clear();

                    // Assets that share a Sequence value form a group. Values with no assets are
                    // skipped, so gaps in the sequence use no slot.
                    listCatNameID = aiList.FindAll(ai => ai.Sequence == i);
                    if (listCatNameID != null && listCatNameID.Count > 0)
                    {
                        PlaylistHeaderInfo playlistHeaderInfo = null;

                        var categoryNameIDInfo = await AppDB.Instance.GetCategoryNameIDInfoAsync(listCatNameID[0].CategoryNameID);
                        if (categoryNameIDInfo != null && categoryNameIDInfo.IsActive)
                        {
                            assetInfo = new AssetInfo();
                            assetInfo.Title = categoryNameIDInfo.CategoryName;
                            assetInfo.Description = categoryNameIDInfo.PlaylistDescription;
                            assetInfo.ImageName = listCatNameID[0].ImageName;
                            assetInfo.ImageUrl = listCatNameID[0].ImageUrl;
                            assetInfo.XImageUrl = listCatNameID[0].XImageUrl;

                            playlistHeaderInfo = new PlaylistHeaderInfo() { Title = categoryNameIDInfo.CategoryName, PlaylistDescription = categoryNameIDInfo.PlaylistDescription };

                            chipCount++;
                            aiListToBuild.Add(assetInfo);
                            BuildChips(aiListToBuild, stackLayout, listCatNameID, playlistHeaderInfo);
                        }
                        else
                        {
                            chipCount++;
                            BuildChips(listCatNameID, stackLayout);
                        }
                    }
                }

                // Fills the remaining slots with assets whose Sequence is above 10 or equal to 99,
                // in list order, until the count reaches 10. For example, Sequences [1, 1, 2, 3,
                // 50, 99, 0] give three slot tiles and a count of 3. This pass then adds the 50
                // and 99 assets for a count of 5, and the asset with 0 is not shown.
                if ((chipCount <= _maxInitialChips) && (chipCount < aiList.Count) && ((_maxInitialChips - chipCount) > 0))
                {
                    // Build the rest of the chips with category names, not sequence values
                    aiListToBuild.Clear();
                    foreach (AssetInfo ai in aiList)
                    {
                        if (chipCount >= _maxInitialChips)
                        {
                            break;
                        }

                        if (ai != null)
                        {
                            if ((ai.Sequence > _maxInitialChips) || (ai.Sequence == 99))
                            {
                                aiListToBuild.Add(ai);
                                chipCount++;
                            }
                        }
                    }

                    if (aiListToBuild.Count > 0)
                    {
                        BuildChips(aiListToBuild, stackLayout);
                    }
                }
            }

            return chipCount;
        }

        /// <summary>
        /// Wraps the assets in cards from BuildCardViewChips and adds each card's frame to the
        /// strip with a 10-unit left margin. Every frame gets its own tap recognizer and every play
        /// button the play handler. The optional playlist and header info are passed on to
        /// BuildCardViewChips.
        /// </summary>
        void BuildChips(List<AssetInfo> aiList, StackLayout stackContent, List<AssetInfo> assetInfoPlaylist = null, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null && aiList.Count > 0)
            {
                var buildingCardViewChips = new BuildCardViewChips(aiList, 100, assetInfoPlaylist, playlistHeaderInfo);

                if (buildingCardViewChips != null)
                {
                    var cardViewCollection = buildingCardViewChips.CardViewCollection;
                    if (cardViewCollection != null)
                    {
                        var thicknessChipSide = new Thickness(10, 0, 0, 0);

                        foreach (var cardViewChip in cardViewCollection)
                        {
                            if (cardViewChip != null)
                            {
                                if (cardViewChip.PlayButton != null)
                                {
                                    cardViewChip.PlayButton.Clicked += OnChipPlayButton_Clicked;
                                }

                                var frame = cardViewChip.CardFrame;
                                if (frame != null)
                                {
                                    TapGestureRecognizer tapGestureRecognizerChip = new TapGestureRecognizer()
                                    {
                                        NumberOfTapsRequired = 1
                                    };
                                    tapGestureRecognizerChip.Tapped += OnChipGestureReconizer_Tapped;
                                    frame.GestureRecognizers.Add(tapGestureRecognizerChip);

                                    frame.Margin = thicknessChipSide;
                                    stackContent.Children.Add(frame);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A filter's result gets sequenced tiles, or, when unsequenced, plain tiles capped as in the
        /// section's first build.
        /// </summary>
        async Task BuildFilteredChips(List<AssetInfo> filteredList, StackLayout stackContent)
        {
            // Only the first asset decides. A first Sequence of 0 or 150 gives up to 10 plain
            // tiles, and a first Sequence of 5 takes the sequenced path. An empty list goes to
            // BuildSequencedChips, which then builds nothing.
            if ((filteredList.Count > 0) && ((filteredList[0].Sequence < 1) || (filteredList[0].Sequence > 99)))
            {
                BuildChips(filteredList.Take(_maxInitialChips).ToList(), stackContent);
            }
            else
            {
                await BuildSequencedChips(filteredList, stackContent);
            }
        }

        /// <summary>
        /// Applies a home-user filter chip. It clears every chip's selection and selects the tapped
        /// chip. Chip "REV100" keeps the distinct list; any other chip keeps the assets with its
        /// FilterTagID, narrowed to trainerID unless that is "All" or the localized TitleAll. A
        /// non-empty result replaces the strip and the icon's list, and an empty one shows a single
        /// no-videos card.
        /// </summary>
        async Task<bool> FilterHomeUserChips(FilterChip filterChip, string trainerID = "All")
        {
            if (_homeUserAssetInfoList != null && filterChip != null)
            {
                if (_homeUserChipGroup != null && _homeUserChipGroup.Items.Count > 0)
                {
                    for (int i = 0; i < _homeUserChipGroup.Items.Count; i++)
                    {
                        var chip = _homeUserChipGroup.Items[i] as FilterChip;
                        chip.IsSelected = false;
                    }
                }

                filterChip.IsSelected = true;

                var filteredList = _homeUserDistinctAssetInfoList; // get ALL in this Category when tapped on the CategoryID chip
                if (Util.IsSameStringIgnoreCase(trainerID, "All") ||
                    Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                {
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "REV100"))  // get only SELECTED FilterTag in this Category
                    {
                        // This filters the full list, so the result is not reduced to one entry
                        // per VideoID.
                        filteredList = _homeUserAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID);
                    }
                }
                else
                {
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "REV100"))  // get only SELECTED FilterTag in this Category
                    {
                        filteredList = _homeUserAssetInfoList.FindAll(ai => (ai.FilterTagID == filterChip.ID &&
                                                                             ai.TrainerID == trainerID));
                    }
                }

                if (filteredList != null && filteredList.Count > 0)
                {
                    // The icon's header object is changed in place, so the icon and the "more"
                    // tile built below share the new tag details.
                    var playlistHeaderInfo = _homeUserImagePlaylist.Tag as PlaylistHeaderInfo;
                    if (playlistHeaderInfo != null)
                    {
                        playlistHeaderInfo.CategoryID = "HomeUser";

                        playlistHeaderInfo.FilterTagID = filterChip.ID;
                        playlistHeaderInfo.FilterTagName = filterChip.Name;
                    }

                    var aiListToBuild = filteredList;
                    // The icon now opens the filtered list, matching the strip.
                    _homeUserImagePlaylist.Tag2 = filteredList;

                    _stackContentHomeUser.Children.Clear();
                    await BuildFilteredChips(aiListToBuild, _stackContentHomeUser);

                    // Uses the same threshold as the first build: 11 results show a "more" tile
                    // and 10 do not.
                    if (filteredList.Count > _maxInitialChips)
                    {
                        BuildMOREPlaylistChip(filteredList[0].CategoryName, _stackContentHomeUser, aiListToBuild, filteredList, playlistHeaderInfo, "white");
                    }

                    var filterTagNameEn = GetFilterTagNameEnglish(filterChip.ID);
                    // The tracking task is not awaited, so the filter finishes without waiting for
                    // it.
                    AnalyticsAppTrackingAsync("OnHome_REV_HomeUser_FilterTag", "REV_HomeUser", "REV_Home", "REV_HomeUserFilterTag",
                          "HomeChip", "FilterTag", filterChip.ID, filterTagNameEn);
                }
                else
                {
                    CardViewChip cardViewChip = new CardViewChip();
                    // An empty title with the no-videos message stands in for the strip until
                    // another filter or a rebuild replaces it.
                    var cardViewFrame = cardViewChip.MakeDefaultCard(string.Empty, AppResources.MessageNoVideos);
                    _stackContentHomeUser.Children.Clear();
                    _stackContentHomeUser.Children.Add(cardViewFrame);
                }
            }

            return true;
        }

        /// <summary>
        /// Coach-trainer counterpart, where chip "200" is the show-all chip. It leaves chip
        /// selection to the chip group and skips only a null list. An empty result clears the strip
        /// and builds nothing in its place.
        /// </summary>
        async Task<bool> FilterCoachTrainerChips(FilterChip filterChip, string trainerID = "All")
        {
            if (_coachTrainerAssetInfoList != null)
            {
                var filteredList = _coachTrainerDistinctAssetInfoList; // get ALL in this Category when tapped on the CategoryID chip
                if (Util.IsSameStringIgnoreCase(trainerID, "All") ||
                    Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                {
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "200"))  // get only SELECTED FilterTag in this Category
                    {
                        filteredList = _coachTrainerAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID);
                    }
                }
                else
                {
                    if (!Util.IsSameStringIgnoreCase(filterChip.ID, "200"))  // get only SELECTED FilterTag in this Category
                    {
                        filteredList = _coachTrainerAssetInfoList.FindAll(ai => (ai.FilterTagID == filterChip.ID &&
                                                                                 ai.TrainerID == trainerID));
                    }
                }

                if (filteredList != null)
                {
                    var playlistHeaderInfo = _coachTrainerImagePlaylist.Tag as PlaylistHeaderInfo;
                    if (playlistHeaderInfo != null)
                    {
                        playlistHeaderInfo.CategoryID = "CoachTrainer";
                        playlistHeaderInfo.FilterTagID = filterChip.ID;
                        playlistHeaderInfo.FilterTagName = filterChip.Name;
                    }

                    var aiListToBuild = filteredList;
                    _coachTrainerImagePlaylist.Tag2 = filteredList;

                    _stackContentCoachTrainer.Children.Clear();
                    await BuildFilteredChips(aiListToBuild, _stackContentCoachTrainer);

                    if (filteredList.Count > _maxInitialChips)
                    {
                        BuildMOREPlaylistChip(filteredList[0].CategoryName, _stackContentCoachTrainer, aiListToBuild, filteredList, playlistHeaderInfo);
                    }

                    var filterTagNameEn = GetFilterTagNameEnglish(filterChip.ID);
                    AnalyticsAppTrackingAsync("OnHome_CoachTrainer_FilterTag", "CoachTrainer", "Home", "HomeCoachTrainerFilterTag",
                          "HomeChip", "FilterTag", filterChip.ID, filterTagNameEn);
                }
            }

            return true;
        }

        /// <summary>
        /// Switches the chip between SelectChip and DeselectChip according to its current
        /// IsSelected.
        /// </summary>
        void ToggleChipState(FilterChip chip)
        {
            if (chip != null)
            {
                if (!chip.IsSelected)
                {
                    SelectChip(chip);
                }
                else
                {
                    DeselectChip(chip);
                }
            }
        }

        /// <summary>
        /// A crimson chip turns grey. Any other chip gets white text on the primary color; for
        /// example, black on GhostWhite becomes white on the primary color, and DeselectChip
        /// restores black on GhostWhite.
        /// </summary>
        void SelectChip(FilterChip chip)
        {
            if (chip != null)
            {
                chip.IsSelected = true;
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

        /// <summary>
        /// Reverses SelectChip: grey goes back to crimson, and any other color goes to the
        /// coach-trainer field colors.
        /// </summary>
        void DeselectChip(FilterChip chip)
        {
            if (chip != null)
            {
                chip.IsSelected = false;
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


        async void OnLogOutButtonClicked(object sender, EventArgs e)
        {
            await DoLogoutInUnderConstruction();
        }

        /// <summary>
        /// Adds a sign-out button at the end of mainStackContent and wires it to the logout
        /// handler.
        /// </summary>
        void AddLogoutButton()
        {
            ActionButtonFlat btnLogOut = new ActionButtonFlat(AppResources.SignOut)
            {
                FontSize = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            mainStackContent.Children.Add(btnLogOut);
            btnLogOut.Clicked += OnLogOutButtonClicked;
        }

        /// <summary>
        /// Clears the login flag, the access token and the stored user info. It then inserts
        /// SignUpPage below the current root and pops to the root, which leaves SignUpPage as the
        /// root. With an empty stack, navigation is skipped but the login state is still cleared.
        /// </summary>
        async Task DoLogoutInUnderConstruction()
        {
            LocalPref.SetIsLoggedIn(false);
            LocalPref.SetAccessToken(string.Empty);
            HoldMe.At.SetUserInfoResponse(null);

            if (Navigation.NavigationStack.FirstOrDefault() != null)
            {
                using (UserDialogs.Instance.Loading("..."))
                {
                    Navigation.InsertPageBefore(new SignUpPage(), Navigation.NavigationStack.First());
                    await Navigation.PopToRootAsync();
                }
            }
        }

        /// <summary>
        /// Rebuilds the home-user section for the trainer chosen in the combo box. "All" reloads
        /// the category list, while a name is mapped to an ID and that trainer's assets are
        /// fetched. The chip group is replaced by the trainer's tags. A single tag is selected and
        /// applied at once; otherwise the strip shows the whole new list.
        /// </summary>
        async Task<bool> DoBuildHomeUserSectionChips_FilteredByTrainer(string trainerName, List<TrainerInfo> trainerList)
        {
            // Starts as the localized "All" text, which FilterHomeUserChips and the chips' Tag2
            // later treat as every trainer.
            var trainerID = AppResources.TitleAll;

            if (Util.NotEmptyNotNA(trainerID))
            {
                if (!Util.IsSameStringIgnoreCase(trainerName, AppResources.TitleAll))
                {
                    trainerID = GetTrainerIDByName(trainerName, trainerList);
                }
            }

            // The looked-up ID must pass Util.NotEmptyNotNA. Otherwise nothing is rebuilt and no
            // event is sent.
            if (Util.NotEmptyNotNA(trainerID))
            {
                List<AssetInfo> aiList;
                if (Util.IsSameStringIgnoreCase(trainerName, AppResources.TitleAll))
                {
                    aiList = await HoldMe.At.GetAssetsByCategoryAsync("REV_HomeUser", "REV");
                    // The full-list field is replaced before the chips are rebuilt, so later chip
                    // taps filter the newly fetched assets.
                    _homeUserAssetInfoList = aiList;
                }
                else
                {
                    aiList = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "REV_HomeUser");
                    _homeUserAssetInfoList = aiList;
                }

                if (aiList != null && aiList.Count > 0)
                {
                    // The new chips get this trainerID in Tag2, so each later tap keeps filtering
                    // by the same trainer.
                    await DoBuildSectionFilterTags(_homeUserChipGroup, Color.White, Color.Crimson,
                                                   trainerID, "REV_HomeUser");
                    // Select the first chip
                    if (_homeUserChipGroup.Items != null && _homeUserChipGroup.Items.Count == 1)
                    {
                        var chip = _homeUserChipGroup.Items[0] as FilterChip;
                        if (chip != null)
                        {
                            chip.IsSelected = true;
                            // The filter is not awaited, so the strip updates when it completes.
                            FilterHomeUserChips(chip, trainerID);
                        }
                    }
                    else
                    {
                        // The distinct field is passed in, but DoBuildSection_HorizontalChips
                        // recomputes the list from aiList and stores it into the field by name
                        // itself.
                        await DoBuildSection_HorizontalChips("REV_HomeUser", aiList, _stackContentHomeUser,
                              _homeUserDistinctAssetInfoList, _homeUserImagePlaylist, "white");
                    }

                    AnalyticsAppTrackingAsync("OnHome_REV_HomeUser_FilterByTrainer", "REV_HomeUser", "REV_Home", "HomeUserFilterByTrainer",
                          "HomeChip", "FilterByTrainer", trainerID, trainerID);
                }
            }

            return true;
        }

        /// <summary>
        /// Coach-trainer counterpart of the method above, with its own category, colors, fields and
        /// black dots.
        /// </summary>
        async Task<bool> DoBuildCoachTrainerSectionChips_FilteredByTrainer(string trainerName, List<TrainerInfo> trainerList)
        {
            var trainerID = AppResources.TitleAll;

            if (Util.NotEmptyNotNA(trainerID))
            {
                if (!Util.IsSameStringIgnoreCase(trainerName, AppResources.TitleAll))
                {
                    trainerID = GetTrainerIDByName(trainerName, trainerList);
                }
            }

            if (Util.NotEmptyNotNA(trainerID))
            {
                List<AssetInfo> aiList;
                if (Util.IsSameStringIgnoreCase(trainerID, AppResources.TitleAll))
                {
                    aiList = await HoldMe.At.GetAssetsByCategoryAsync("CoachTrainer", "Plate");
                    _coachTrainerAssetInfoList = aiList;
                }
                else
                {
                    aiList = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "CoachTrainer");
                    _coachTrainerAssetInfoList = aiList;
                }

                if (aiList != null && aiList.Count > 0)
                {
                    await DoBuildSectionFilterTags(_coachTrainerChipGroup, _categoryChipTextColor, _categoryFilterChipBackgroundColor,
                                                   trainerID, "CoachTrainer");
                    // Select the first chip
                    if (_coachTrainerChipGroup.Items != null && _coachTrainerChipGroup.Items.Count == 1)
                    {
                        var chip = _coachTrainerChipGroup.Items[0] as FilterChip;
                        if (chip != null)
                        {
                            chip.IsSelected = true;
                            FilterCoachTrainerChips(chip, trainerID);
                        }
                    }
                    else
                    {
                        await DoBuildSection_HorizontalChips("CoachTrainer", aiList, _stackContentCoachTrainer,
                             _coachTrainerDistinctAssetInfoList, _coachTrainerImagePlaylist, "black");
                    }

                    AnalyticsAppTrackingAsync("OnHome_CoachTrainer_FilterByTrainer", "CoachTrainer", "Home", "CoachTrainerFilterByTrainer",
                          "HomeChip", "FilterByTrainer", trainerID, trainerID);
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds a section's strip from a fresh list, keeping one asset per VideoID, and updates
        /// the matching distinct field. For the home-user section it also gives the icon a new
        /// header titled from the first asset, which drops any filter-tag details set earlier.
        /// </summary>
        async Task<bool> DoBuildSection_HorizontalChips(string sectionName, List<AssetInfo> aiList, StackLayout stackContent,
                  List<AssetInfo> sectionDistinctAssetInfoList, ImageEx imagePlaylist, string dotColor)
        {
            if (aiList != null && aiList.Count > 0)
            {
                stackContent.Children.Clear();

                // Assigning the parameter does not change the caller's field, so the field is set
                // by section name below.
                sectionDistinctAssetInfoList = aiList.Select(c => c.VideoID).Distinct().Select(c => aiList.FirstOrDefault(r => r.VideoID == c)).ToList();
                var distinctList = sectionDistinctAssetInfoList;

                var aiListToBuild = new List<AssetInfo>();

                // The icon's Tag2 is replaced first, so the icon and the strip show the same set. A
                // non-sequenced list gets plain tiles, capped as in the section's first build.
                imagePlaylist.Tag2 = distinctList;
                // Follows the first build's rule: a first Sequence from 1 to 99 means sequenced
                // tiles.
                if ((distinctList[0].Sequence > 0) && (distinctList[0].Sequence < 100))
                {
                    await BuildSequencedChips(distinctList, stackContent);
                }
                else
                {
                    aiListToBuild = distinctList.Count >= _maxInitialChips ? distinctList.GetRange(0, _maxInitialChips) : distinctList;
                    BuildChips(aiListToBuild, stackContent);
                }

                if (distinctList.Count > _maxInitialChips)
                {
                    // The "more" playlist keeps the section's own title, as in its first build.
                    var sectionTitle = Util.IsSameStringIgnoreCase(sectionName, "CoachTrainer") ? AppResources.AmCoachTrainer : AppResources.MeClasses;
                    BuildMOREPlaylistChip(sectionTitle, stackContent, aiListToBuild, distinctList, null, dotColor);
                }

                if (Util.IsSameStringIgnoreCase(sectionName, "REV_HomeUser"))
                {
                    // Keeps the home-user filters' show-all result in step with the strip that was
                    // just built.
                    _homeUserDistinctAssetInfoList = distinctList;

                    var playlistHeaderInfo = new PlaylistHeaderInfo();
                    playlistHeaderInfo.Title = aiList[0].CategoryName;
                    imagePlaylist.Tag = playlistHeaderInfo;
                }
                else if (Util.IsSameStringIgnoreCase(sectionName, "CoachTrainer"))
                {
                    _coachTrainerDistinctAssetInfoList = distinctList;
                }
            }

            return true;
        }

        /// <summary>
        /// The chips are replaced by the trainer's tags; a trainer with none leaves no chips. The
        /// result is returned as it is.
        /// </summary>
        async Task<List<IDInfo>> DoBuildSectionFilterTags(SfChipGroup sfChipGroup, Color chipTextColor, Color chipBackgroundColor,
              string trainerID, string categoryID = "NA")
        {
            var idInfoList = await DoGetFilterTagNamesByTrainer(trainerID, categoryID);

            sfChipGroup.Items.Clear();
            if (idInfoList != null && idInfoList.Count > 0)
            {
                foreach (var idInfo in idInfoList)
                {
                    // Tag lets OnSectionFilterTagChip_Clicked find the owning section, and Tag2
                    // gives it the trainer to filter by.
                    var chip = new FilterChip(Util.NAToEmpty(idInfo.Name))
                    {
                        ID = idInfo.ID,
                        Tag2 = trainerID,
                        Tag = sfChipGroup,

                        FontSize = _categoryFilterChipFontSize,
                        TextColor = chipTextColor,
                        BackgroundColor = chipBackgroundColor,
                        BorderWidth = 0,
                        BorderColor = Color.Transparent,
                        Margin = 0
                    };
                    chip.Clicked += OnSectionFilterTagChip_Clicked;
                    sfChipGroup.Items.Add(chip);
                }
            }

            return idInfoList;
        }

    }
}

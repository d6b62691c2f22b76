/*
 * Builds the "Me" page in code. It has a weekly viewing chart with summary labels, a scrolling row
 * of favourite class chips and a row of popular class chips with optional filter chips. The
 * constructor runs Init, which styles the header, registers MessagingCenter handlers and starts
 * BuildPage. BuildPage fills the three XAML stack layouts in order from REST calls and the asset
 * list that HoldMe.At returns. BuildChips turns asset lists into chip frames and stores data in
 * their Tag, Tag2 and Tag3 values, which the tap handlers read back to pick a playlist or details
 * page and to send analytics. The chart, its labels, the popular chip row and its playlist icon
 * are kept in fields, so the week arrows, filter chips and refresh messages redraw them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CylaRen.Controls;
using CylaRen.Helpers;
using Acr.UserDialogs;
using CylaRen.Models;
using CylaRen.Services;
using CylaRen.DB;
using System.Threading.Tasks;
using Syncfusion.SfChart.XForms;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SnapshotPage : ContentPageBase
    {
        /// <summary>
        /// Horizontal chip row inside the favourites scroll view. BuildMyFavoriteClassesSection
        /// creates it on its first run and only clears and refills it on later runs, so the refresh
        /// handler can empty it before the section is rebuilt.
        /// </summary>
        StackLayout _stackContentMyFavoriteClasses;
        /// <summary>
        /// Horizontal chip row of the popular section. FilterPopularClassesChips clears and refills
        /// this same instance, so a filter tap redraws the row without rebuilding the card around
        /// it.
        /// </summary>
        StackLayout _stackContentPopularClasses;
        /// <summary>
        /// Playlist icon of the popular section. Its Tag holds the PlaylistHeaderInfo and its Tag2
        /// holds the list it opens, and filter taps rewrite both. It is only assigned in the branch
        /// that also creates the filter chips, so it is set whenever a filter chip can be tapped.
        /// </summary>
        ImageEx _popularClassesImagePlaylist;
        /// <summary>
        /// Back and forward arrows of the weekly chart. They stay null until
        /// BuildWeeklySnapshotSection creates them, and the arrow tap handlers flip their IsVisible
        /// values so that only one of them shows after the first tap.
        /// </summary>
        ImageEx _backIcon = null;
        ImageEx _forwardIcon = null;
        /// <summary>
        /// Every "HomeUser" asset found for each popular video ID, with duplicates kept. Per-tag
        /// filtering searches this list. It stays null when no popular IDs come back or no assets
        /// load, and FilterPopularClassesChips then does nothing.
        /// </summary>
        List<AssetInfo> _popularClassesAssetInfoList;
        /// <summary>
        /// First asset for each distinct video ID from the full popular list, in first-seen order.
        /// It is the list behind the "All" filter and the list the popular playlist icon opens
        /// before any filter is tapped.
        /// </summary>
        List<AssetInfo> _popularClassesDistinctAssetInfoList;
        /// <summary>
        /// The single chart instance. BuildChart creates it on its first call and reuses it
        /// afterwards, and the week arrows set its title text directly.
        /// </summary>
        SfChart _chartSnapshot;
        /// <summary>
        /// Shows "This week" or "Last week". Only the arrow handlers change it after creation, and
        /// they do so after the chart has been rebuilt.
        /// </summary>
        Label _labelThisOrLastWeek;
        /// <summary>
        /// Class count and minutes labels. UpdateChartData overwrites their text every time it gets
        /// a non-null dictionary, so both must exist before BuildChart is first called, as
        /// BuildWeeklySnapshotSection ensures.
        /// </summary>
        Label _labelWeekViewCount;
        Label _labelWeekViewDuration;

        /// <summary>
        /// Chip limit per row. A list of this length or longer is cut to its first 10 entries, and
        /// a "MORE..." chip with the whole list follows.
        /// </summary>
        private readonly int _maxInitialChips = 10;

        /// <summary>
        /// Text colour shared by the popular section's SfChipGroup and each FilterChip added to it.
        /// </summary>
        private readonly Color _categoryChipTextColor = Color.Black;

        /// <summary>
        /// Unselected background for the filter chips. The group's SelectedChipBackgroundColor uses
        /// the app primary colour instead.
        /// </summary>
        private readonly Color _categoryFilterChipBackgroundColor = Color.GhostWhite;

        private readonly int _categoryFilterChipFontSize = 14;

        /// <summary>
        /// InitializeComponent has to run first because Init uses XAML-named elements such as
        /// _mainFrame, _labelHeader and the three section stack layouts.
        /// </summary>
        public SnapshotPage()
        {
            InitializeComponent();

            Init();
        }

        /// <summary>
        /// Init sets the page chrome, registers the refresh handlers and then starts the section
        /// build. The handlers are registered before BuildPage starts, so a refresh message does
        /// not depend on the build having finished.
        /// </summary>
        void Init()
        {
            Title = CylaRen.Localize.AppResources.MePage;

            BackButtonStyle = BackButtonStyle_.BackPrevious;

            BackgroundColor = Color.FromHex("#EB0045");

            // The -10 padding only holds on Android. SetHeaderText runs next and resets the
            // padding to 0 on iOS.
            _mainFrame.Padding = -10;
            _mainFrame.BackgroundColor = Color.FromHex("#F1F3F3");

            SetHeaderText();

            // Both calls pass true, so the page registers its handlers here. The false branches
            // that unsubscribe are not reached from this page's code.
            SubscribeRefreshMyFavoriteClassesSection(true);
            SubscribeRefreshSnapshotSection(true);

            BuildPage();

            HoldMe.At.IsInitSnapshotPage = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The arrows change state first, so they switch even when the cached snapshot or its
        /// previous week is null and BuildChartLastWeek leaves the chart as it was.
        /// </summary>
        void OnWeekySnapshotBackIconGestureReconizer_Tapped(object sender, EventArgs e)
        {
            _backIcon.IsVisible = false;
            _forwardIcon.IsVisible = true;

            BuildChartLastWeek();
        }

        /// <summary>
        /// Mirror of the back handler. It shows the back arrow, hides this one and redraws from the
        /// cached this-week data.
        /// </summary>
        void OnWeekySnapshotForwardIconGestureReconizer_Tapped(object sender, EventArgs e)
        {
            _backIcon.IsVisible = true;
            _forwardIcon.IsVisible = false;

            BuildChartThisWeek();
        }

        /// <summary>
        /// The Task from DisplayAlert is not awaited, so the handler returns while the help alert
        /// is still open.
        /// </summary>
        void OnWeekySnapshotInfoIconGestureReconizer_Tapped(object sender, EventArgs e)
        {
            DisplayAlert(CylaRen.Localize.AppResources.WeeklySnapshot, CylaRen.Localize.AppResources.MessageWeeklySnapshotHelp, CylaRen.Localize.AppResources.MessageGotIt);
        }

        void OnMyFavoriteClassesInfoIconGestureReconizer_Tapped(object sender, EventArgs e)
        {
            DisplayAlert(CylaRen.Localize.AppResources.MyFavoriteClasses, CylaRen.Localize.AppResources.MessageMyFavoritesHelp1, CylaRen.Localize.AppResources.MessageGotIt);
        }

        /// <summary>
        /// The same recognizer is attached to both summary icons, and each of them is an ImageEx,
        /// so a tap on either pushes a new MyActivitiesPage.
        /// </summary>
        void OnWeekySnapshotClassesIcon_Tapped(object sender, EventArgs e)
        {
            if (sender is ImageEx _)
            {
                Navigation.PushAsync(new MyActivitiesPage());
            }
        }

        /// <summary>
        /// Tap handler for every chip frame that BuildChips creates. It reads back what the chip
        /// builder stored on the frame. Tag3 is cast with "as", so a missing or different value
        /// passes a null header on. Navigation is awaited before analytics, so the event is sent
        /// only after the next page has been pushed.
        /// </summary>
        async void OnChipGestureReconizer_Tapped(object sender, EventArgs e)
        {
            if (sender is CardViewFrame cf)
            {
                if (cf != null)
                {
                    // Tag2 on a chip frame holds a playlist only for chips built with an
                    // assetInfoPlaylist. Otherwise Tag holds the single AssetInfo, and the tap
                    // opens its details page.
                    if (cf.Tag2 is List<AssetInfo> cardViewPlaylist)
                    {
                        if (cardViewPlaylist != null)
                        {
                            // The synthetic "MORE..." chip from BuildMOREPlaylistChip is
                            // recognised by its title. This splits the analytics event between the
                            // 3-dots chip and ordinary chips.
                            bool isTappedOn3DotsMoreChip = false;
                            if (cf.Tag is AssetInfo ai)
                            {
                                // The title is compared without case, so any asset whose title
                                // reads "MORE..." in any letter case counts as the 3-dots chip.
                                isTappedOn3DotsMoreChip = Util.IsSameStringIgnoreCase(ai.Title, "MORE...");
                            }

                            // Lists of 30 or more classes show a loading dialog while the next
                            // page is built, and shorter lists navigate without one. The dialog is
                            // disposed when the push completes.
                            if (cardViewPlaylist.Count >= 30)
                            {
                                using (UserDialogs.Instance.Loading())
                                {
                                    await NavigateToPlaylistOrDetailsPage(cardViewPlaylist, cf.Tag3 as PlaylistHeaderInfo);
                                }
                            }
                            else
                            {
                                await NavigateToPlaylistOrDetailsPage(cardViewPlaylist, cf.Tag3 as PlaylistHeaderInfo);
                            }

                            // Both analytics branches read cardViewPlaylist[0], so this relies on
                            // a chip's playlist never being empty. An empty list would throw here,
                            // after navigation has already happened.
                            if (!isTappedOn3DotsMoreChip)
                            {
                                var firstAsset = cardViewPlaylist[0];
                                // The event name joins a fixed prefix, the category and a suffix.
                                // For example, CategoryID "HomeUser" gives
                                // "OnMe_HomeUser_ChipMore". The category name is passed through
                                // GetCategoryNameEnglish.
                                await AnalyticsAppTrackingAsync("OnMe_" + firstAsset.CategoryID + "_ChipMore", firstAsset.CategoryID, "Me", "MeChipMore", "Playlist", "Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                            }
                            else if (isTappedOn3DotsMoreChip)
                            {
                                var firstAsset = cardViewPlaylist[0];
                                await AnalyticsAppTrackingAsync("OnMe_" + firstAsset.CategoryID + "_Chip3DotsMore", firstAsset.CategoryID, "Me", "MeChip3DotsMore", "Playlist", "Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                            }
                        }
                    }
                    else
                    {
                        if (cf.Tag is AssetInfo assetInfo)
                        {
                            if (assetInfo != null)
                            {
                                // This path passes only the asset to DetailsPage.
                                // NavigateToPlaylistOrDetailsPage also passes the one-item list.
                                await Navigation.PushAsync(new DetailsPage(assetInfo));

                                // Analytics is sent only for assets with a real video URL, so
                                // placeholder chips are not tracked.
                                if (Util.NotEmptyNotNA(assetInfo.VideoUrl))
                                {
                                    await AnalyticsAppTrackingAsync("OnMe_" + assetInfo.CategoryID + "_ChipImage", assetInfo.CategoryID, "Me", "MeChip", "Details", "Details", assetInfo.FilterTagID, assetInfo.VideoName);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Play button handler wired up in BuildChips. The button's Tag carries the chip's
        /// AssetInfo, and the video is played through PlayVideoBase on the base page.
        /// </summary>
        async void OnChipPlayButton_Clicked(object sender, EventArgs e)
        {
            if (sender is ActionButtonIconCircular btn)
            {
                if (btn != null)
                {
                    if (btn.Tag is AssetInfo assetInfo)
                    {
                        // Placeholder chips have no usable VideoUrl, so the play button does
                        // nothing for them.
                        if (assetInfo != null && Util.NotEmptyNotNA(assetInfo.VideoUrl))
                        {
                            var uriVideoSource = new FormsVideoLibrary.UriVideoSource();
                            uriVideoSource.Uri = assetInfo.VideoUrl;
                            
                            // Playback is awaited before tracking. This event reports VideoID,
                            // while the chip tap events report FilterTagID.
                            await PlayVideoBase(assetInfo, true);

                            await AnalyticsAppTrackingAsync("OnMe_" + assetInfo.CategoryID + "_ChipPlayVideo", assetInfo.CategoryID, "Me", "MeChipPlayVideoButton", "PlayVideo", "PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the playlist icons of both class sections. Tag holds the header and Tag2
        /// holds the list, set by the section builders or by FilterPopularClassesChips. Unlike a
        /// chip tap, it always opens PlaylistPage, even for a list with a single class.
        /// </summary>
        async void OnSectionImagePlaylistGestureReconizer_Tapped(object sender, EventArgs e)
        {
            if (sender is ImageEx im)
            {
                if (im != null)
                {
                    if (im.Tag2 is List<AssetInfo> filteredList)
                    {
                        if (filteredList != null)
                        {
                            if (filteredList.Count >= 30)
                            {
                                using (UserDialogs.Instance.Loading())
                                {
                                    // "Plate" is the same third argument that
                                    // NavigateToPlaylistOrDetailsPage passes, so both routes open
                                    // PlaylistPage the same way.
                                    await Navigation.PushAsync(new PlaylistPage(filteredList, im.Tag as PlaylistHeaderInfo, "Plate"));
                                }
                            }
                            else
                            {
                                await Navigation.PushAsync(new PlaylistPage(filteredList, im.Tag as PlaylistHeaderInfo, "Plate"));
                            }

                            // This reads the first element, so the tagged list is assumed to be
                            // non-empty. The filter path can store an empty list in Tag2.
                            AssetInfo ai = filteredList[0];
                            await AnalyticsAppTrackingAsync("OnMe_" + ai.CategoryID + "_PlaylistIcon", ai.CategoryID, "Me", "MePlaylistIcon", "Playlist", "Playlist", ai.FilterTagID, GetCategoryNameEnglish(ai.CategoryNameID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filter chips are only created in BuildPopularClassesSection, so every sender here
        /// belongs to the popular section's chip group.
        /// </summary>
        void OnPopularClassesChipFilteredTag_Clicked(object sender, EventArgs e)
        {
            if (sender is FilterChip fc)
            {
                if (fc != null)
                {
                    FilterPopularClassesChips(fc);
                }
            }
        }

        /// <summary>
        /// Passing true registers the DetailsPage message that rebuilds the favourites section.
        /// Passing false removes it.
        /// </summary>
        void SubscribeRefreshMyFavoriteClassesSection(bool subscribe)
        {
            if (subscribe)
            {
                // The handler clears both the inner chip row and the outer section before
                // rebuilding. Without this, a second rebuild would stack another copy of the
                // section under the first.
                MessagingCenter.Subscribe<DetailsPage, bool>
                (this, "_refreshmyfavoriteclasses_", (sender, isRefreshMyFavoriteClasses) =>
                {
                    if (_stackContentMyFavoriteClasses != null)
                    {
                        _stackContentMyFavoriteClasses.Children.Clear();
                    }

                    if (_stackLayoutMyFavoriteClasses != null)
                    {
                        _stackLayoutMyFavoriteClasses.Children.Clear();
                    }

                    // BuildMyFavoriteClassesSection is async and is not awaited here. The handler
                    // returns as soon as the favourites REST call starts, and the section is added
                    // again when that call completes. The bool payload is not read, so any value
                    // triggers a rebuild.
                    BuildMyFavoriteClassesSection();
                });
            }
            else
            {
                MessagingCenter.Unsubscribe<DetailsPage, bool>(this, "_refreshmyfavoriteclasses_");
            }
        }

        /// <summary>
        /// Both video player pages publish the same message name, so each sender type needs its own
        /// subscription. MessagingCenter keys subscriptions by sender type.
        /// </summary>
        void SubscribeRefreshSnapshotSection(bool subscribe)
        {
            if (subscribe)
            {
                // Unlike the favourites handler, these handlers read the payload. A false message
                // is ignored and only true redraws the chart.
                MessagingCenter.Subscribe<PlayVideoPage, bool>
                (this, "_refreshSnapshotData_", (sender, isRefreshSnapshotData) =>
               {
                   if (isRefreshSnapshotData)
                   {
                       DoRefreshSnapshotDataSection();
                   }
               });

                MessagingCenter.Subscribe<PlayFormVideoLibPage, bool>
                (this, "_refreshSnapshotData_", (sender, isRefreshSnapshotData) =>
                {
                    if (isRefreshSnapshotData)
                    {
                        DoRefreshSnapshotDataSection();
                    }
                });
            }
            else
            {
                MessagingCenter.Unsubscribe<PlayVideoPage, bool>(this, "_refreshSnapshotData_");
                MessagingCenter.Unsubscribe<PlayFormVideoLibPage, bool>(this, "_refreshSnapshotData_");
            }
        }

        /// <summary>
        /// More than one class opens a playlist, and exactly one opens details. An empty or null
        /// list does nothing.
        /// </summary>
        async Task NavigateToPlaylistOrDetailsPage(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            // The Count checks cover every size: 0 falls through without navigating, 1 opens
            // details, and 2 or more open the playlist.
            if (aiList != null)
            {
                if (aiList.Count > 1)
                {
                    // The header may be null when the chip frame carried no PlaylistHeaderInfo in
                    // Tag3. PlaylistPage then receives null.
                    await Navigation.PushAsync(new PlaylistPage(aiList, playlistHeaderInfo, "Plate"));
                }
                else if (aiList.Count == 1)
                {
                    // The single asset is passed together with its one-item list. The direct
                    // DetailsPage path in the chip handler passes only the asset.
                    await Navigation.PushAsync(new DetailsPage(aiList[0], aiList));
                }
            }
        }

        void SetHeaderText()
        {
            // runOption is fixed at 1, so only the first branch takes effect.
            int runOption = 1;

            // The base style is set first, and the platform branches then replace the margin.
            // Thickness(0, 20, 0, 0) therefore stays only on devices that are neither iOS nor
            // Android.
            _labelHeader.Text = CylaRen.Localize.AppResources.MePage;
            _labelHeader.TextColor = Color.White;
            _labelHeader.FontSize = 20;
            _labelHeader.FontAttributes = FontAttributes.Bold;
            _labelHeader.HorizontalOptions = LayoutOptions.Center;
            _labelHeader.Margin = new Thickness(0, 20, 0, 0);

            if (runOption == 1)
            {
                if (AppDevice.IsiOS)
                {
                    _labelHeader.Margin = new Thickness(25, 5, 25, 10);
                    // On iOS the -10 padding from Init becomes 0. On Android the padding stays at
                    // -10 and the frame gets a 10-unit top margin instead.
                    _mainFrame.Padding = 0;
                }
                else if (AppDevice.IsAndroid)
                {
                    _labelHeader.Margin = new Thickness(25, 5, 25, 10);
                    _mainFrame.Margin = new Thickness(0, 10, 0, 0);
                }
            }
            else
            {
                if (AppDevice.IsiOS)
                {
                    _mainFrame.Margin = 0;
                    _mainFrame.Padding = 0;
                }
                else if (AppDevice.IsAndroid)
                {
                    _mainFrame.Margin = new Thickness(0, 10, 0, 0);
                }
            }
        }

        /// <summary>
        /// Base card for the two class sections. Both callers override Margin, HeightRequest and
        /// BackgroundColor, so the 310 height and white background only matter if a new caller
        /// keeps them.
        /// </summary>
        CustomShadowFrame MakeFrame()
        {
            return new CustomShadowFrame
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

        /// <summary>
        /// Section title style: 20-point bold black with a 10-unit left margin. Callers change the
        /// colour and margin as needed.
        /// </summary>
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

        /// <summary>
        /// An empty or "NA" title becomes "--". UpdateChartData later sets Text directly, so that
        /// substitution only applies to the first text of each label.
        /// </summary>
        Label MakeLabel2(string title)
        {
            if (Util.EmptyOrNA(title))
                title = "--";

            return new Label
            {
                Text = title,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// Icons keep their aspect ratio, are centred and get a 10-unit right margin. Most callers
        /// then change HorizontalOptions or Margin for their grid cell.
        /// </summary>
        ImageEx MakeImage(string imageName)
        {
            return new ImageEx(imageName)
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// This replaces the contents of aiListToBuild with a single synthetic "MORE..." asset. It
        /// then builds that asset as a chip that carries distinctList as its playlist, so tapping
        /// it opens the full list. The caller's chips list is mutated. That list was either a
        /// GetRange copy or, when the count equals the limit, still a copy, because GetRange always
        /// returns a new list.
        /// </summary>
        void BuildMOREPlaylistChip(string title, StackLayout stackLayout, List<AssetInfo> aiListToBuild, List<AssetInfo> distinctList, PlaylistHeaderInfo playlistHeaderInfo = null, string ellipsisColor = "black")
        {
            if (aiListToBuild != null && stackLayout != null)
            {
                var ai = new AssetInfo
                {
                    Title = "MORE...",
                    ImageName = "pp_home_gettingstarted",
                    ImageUrl = "pp_home_gettingstarted.png",
                    XImageUrl = "pp_home_gettingstarted_x.png"
                };

                // A header is created from the title when none is passed, so the playlist page
                // always has something to show.
                if (playlistHeaderInfo == null)
                {
                    playlistHeaderInfo = new PlaylistHeaderInfo
                    {
                        Title = title
                    };
                }

                if (string.IsNullOrEmpty(ellipsisColor))
                {
                    ellipsisColor = "black";
                }

                // The dots are added to the row before the MORE chip, so they sit between the last
                // regular chip and the MORE chip.
                stackLayout.Children.Add(BuildEllipsis(ellipsisColor));

                aiListToBuild.Clear();
                aiListToBuild.Add(ai);

                BuildChips(aiListToBuild, stackLayout, distinctList, playlistHeaderInfo);
            }
        }

        /// <summary>
        /// Colours other than "white" and "black" leave the three dot images without a source.
        /// </summary>
        StackLayout BuildEllipsis(string ellipsisColor)
        {
            var ei1 = new ImageEx();
            var ei2 = new ImageEx();
            var ei3 = new ImageEx();
            // ImageSource.FromResource loads embedded resources from the assembly by full name, so
            // the dot images are read from the "CylaRen.Images." namespace and not from platform
            // image folders.
            string resourcePath = "CylaRen.Images.";
            if (Util.IsSameStringIgnoreCase(ellipsisColor, "white"))
            {
                ei1.Source = ImageSource.FromResource(resourcePath + "dotwhite_24dp.png");
                ei2.Source = ImageSource.FromResource(resourcePath + "dotwhite_24dp.png");
                ei3.Source = ImageSource.FromResource(resourcePath + "dotwhite_24dp.png");
            }
            else if (Util.IsSameStringIgnoreCase(ellipsisColor, "black"))
            {
                ei1.Source = ImageSource.FromResource(resourcePath + "dotblack_24dp.png");
                ei2.Source = ImageSource.FromResource(resourcePath + "dotblack_24dp.png");
                ei3.Source = ImageSource.FromResource(resourcePath + "dotblack_24dp.png");
            }

            // The three dot images share one horizontal, centred StackLayout that is added to the
            // chip row as a single child.
            var seeAll = new StackLayout { Orientation = StackOrientation.Horizontal };
            seeAll.VerticalOptions = LayoutOptions.Center;
            seeAll.HorizontalOptions = LayoutOptions.Center;

            seeAll.Children.Add(ei1);
            seeAll.Children.Add(ei2);
            seeAll.Children.Add(ei3);

            return seeAll;
        }

        /// <summary>
        /// Each card frame gets a tap handler and, if present, a play-button handler. The frames
        /// are then appended to stackContent in order. A null or empty list adds nothing.
        /// </summary>
        void BuildChips(List<AssetInfo> aiList, StackLayout stackContent, List<AssetInfo> assetInfoPlaylist = null, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null && aiList.Count > 0)
            {
                // 100 is passed to the chip builder as is.
                var builder = new BuildCardViewChips(aiList, 100, assetInfoPlaylist, playlistHeaderInfo);

                if (builder != null)
                {
                    var cvc = builder.CardViewCollection;
                    if (cvc != null)
                    {
                        // Thickness is a struct, so each frame gets its own copy of the 10-unit
                        // left gap that spaces chips from their neighbours.
                        var margin = new Thickness(10, 0, 0, 0);

                        foreach (var cv in cvc)
                        {
                            if (cv != null)
                            {
                                if (cv.PlayButton != null)
                                {
                                    cv.PlayButton.Clicked += OnChipPlayButton_Clicked;
                                }

                                var cf = cv.CardFrame;

                                if (cf != null)
                                {
                                    // Each frame gets its own single-tap recognizer. The shared
                                    // handler reads the frame back from sender, so one handler
                                    // serves every chip.
                                    var tgr = new TapGestureRecognizer
                                    {
                                        NumberOfTapsRequired = 1,
                                    };

                                    tgr.Tapped += OnChipGestureReconizer_Tapped;

                                    cf.GestureRecognizers.Add(tgr);
                                    cf.Margin = margin;
                                    // Frames are added in the builder's collection order, and
                                    // frames without a CardFrame are skipped.
                                    stackContent.Children.Add(cf);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both snapshot locals are set to null just before their checks, so neither loop body
        /// runs. The method has no effect.
        /// </summary>
        void GetCaloriesBurn(WeeklySnapshotInfo weeklySnapshotInfo, List<AssetInfo> allAssetInfoList)
        {
            if (weeklySnapshotInfo != null && allAssetInfoList != null && allAssetInfoList.Count > 0)
            {
                SnapshotInfo si_ThisWeek = null;
                if (si_ThisWeek != null && si_ThisWeek.VideoIDs.Count > 0 && si_ThisWeek.ViewDuration > 0)
                {
                    foreach (var videoID in si_ThisWeek.VideoIDs)
                    {
                        var ai = allAssetInfoList.Find(x => x.VideoID == videoID.Trim());
                        if (ai != null)
                        {
                            // Each asset's calorie range is divided by the week's total view
                            // duration and truncated to int. For example, CalorieMin 300 over 120
                            // minutes adds 2.
                            si_ThisWeek.CalorieMin += (int)(ai.CalorieMin / si_ThisWeek.ViewDuration);
                            si_ThisWeek.CalorieMax += (int)(ai.CalorieMax / si_ThisWeek.ViewDuration);
                        }
                    }

                    if (si_ThisWeek.CalorieMax <= 0)
                        si_ThisWeek.CalorieMin = 0;
                }

                SnapshotInfo si_LastWeek = null;
                if (si_LastWeek != null && si_LastWeek.VideoIDs.Count > 0 && si_LastWeek.ViewDuration > 0)
                {
                    foreach (var videoID in si_LastWeek.VideoIDs)
                    {
                        var ai = allAssetInfoList.Find(x => x.VideoID == videoID.Trim());
                        if (ai != null)
                        {
                            si_LastWeek.CalorieMin += (int)(ai.CalorieMin / si_LastWeek.ViewDuration);
                            si_LastWeek.CalorieMax += (int)(ai.CalorieMax / si_LastWeek.ViewDuration);
                        }
                    }

                    if (si_LastWeek.CalorieMax <= 0)
                        si_LastWeek.CalorieMax = 0;
                }
            }
        }

        /// <summary>
        /// This rebuilds the existing chart from the cached this-week data after playback.
        /// UpdateChartData also rewrites the class and minute labels.
        /// </summary>
        void DoRefreshSnapshotDataSection()
        {
            // The cached snapshot is read, not the REST service. Only the chart series and the two
            // total labels change, and the arrows, chart title and week label keep their current
            // state.
            WeeklySnapshotInfo weeklySnapshotInfo = HoldMe.At.MyWeeklySnapshotInfo;

            if (weeklySnapshotInfo != null)
            {
                var snapshotInfo_ThisWeek = weeklySnapshotInfo.SnapshotThisWeek;
                if (snapshotInfo_ThisWeek != null)
                {
                    BuildChart(snapshotInfo_ThisWeek);
                }
            }
        }

        /// <summary>
        /// The sections are awaited in order, so they are added top to bottom. The constructor does
        /// not await this, so Init sets IsInitSnapshotPage before the sections finish building.
        /// </summary>
        async Task BuildPage()
        {
            // The bool each section returns is discarded here. Each section appends to its own
            // XAML layout, so the order of the awaits does not move a section to a different place
            // on the page.
            await BuildWeeklySnapshotSection();
            await BuildMyFavoriteClassesSection();
            await BuildPopularClassesSection();
        }

        //weekly snapshot section
        async Task<bool> BuildWeeklySnapshotSection()
        {
            // This builds the title row with arrows and info icon, then a grid with the chart on
            // the left and a summary column on the right, and then a gradient divider. The whole
            // block is appended to _stackLayoutWeeklySnapshot. The arrow and label fields it
            // assigns are dereferenced later by the arrow handlers and by UpdateChartData.
            string sectionTitle = CylaRen.Localize.AppResources.WeeklySnapshot;
            var lblTitle = MakeLabel(sectionTitle);

            var infoIcon = MakeImage("outline_info_black_18pt.png");
            infoIcon.HorizontalOptions = LayoutOptions.Start;

            var infoIconTapGesture = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            infoIconTapGesture.Tapped += OnWeekySnapshotInfoIconGestureReconizer_Tapped;
            infoIcon.GestureRecognizers.Add(infoIconTapGesture);

            // The arrows are assigned to fields here because their tap handlers toggle their
            // visibility later.
            _backIcon = MakeImage("arrow_back_ios_24pt.png");
            _forwardIcon = MakeImage("baseline_arrow_forward_ios_black_24pt.png");

            var weekySnapshotBackIconTapGesture = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            weekySnapshotBackIconTapGesture.Tapped += OnWeekySnapshotBackIconGestureReconizer_Tapped;
            _backIcon.GestureRecognizers.Add(weekySnapshotBackIconTapGesture);

            var weekySnapshotForwardIconTapGesture = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            weekySnapshotForwardIconTapGesture.Tapped += OnWeekySnapshotForwardIconGestureReconizer_Tapped;
            _forwardIcon.GestureRecognizers.Add(weekySnapshotForwardIconTapGesture);

            _backIcon.HorizontalOptions = LayoutOptions.End;
            _forwardIcon.HorizontalOptions = LayoutOptions.Start;
            lblTitle.HorizontalOptions = LayoutOptions.Start;

            // Star widths 1:5:1:3 give the back arrow, title, forward arrow and info icon 10%,
            // 50%, 10% and 30% of the row.
            var titleColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star) }
            };

            // Single star row, so the title grid takes the full height given by its parent
            // StackLayout.
            var titleRowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(100, GridUnitType.Star) }
            };

            var gridTitle = new Grid
            {
                Margin = 0,
                RowDefinitions = titleRowDefinitions,
                ColumnDefinitions = titleColumnDefinitions,
                RowSpacing = 2
            };

            // The back and forward arrows are both visible until the first tap, which then hides
            // one of them.
            gridTitle.Children.Add(_backIcon, 0, 0);
            gridTitle.Children.Add(lblTitle, 1, 0);
            gridTitle.Children.Add(_forwardIcon, 2, 0);
            gridTitle.Children.Add(infoIcon, 3, 0);

            var weekSummaryColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) }
            };

            // Six equal star rows give each summary item one sixth of the column height: week
            // label, class icon, class count, spacer, time icon and minutes.
            var weekSummaryRowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }
            };

            var gridWeekSummary = new Grid
            {
                Margin = new Thickness(0, 5, 0, 5),
                RowDefinitions = weekSummaryRowDefinitions,
                ColumnDefinitions = weekSummaryColumnDefinitions,
                RowSpacing = 2
            };

            // The chart gets 75% of the width and the summary column gets 25%.
            var weeklySnapshotColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) }
            };

            var weeklySnapshotRowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(10, GridUnitType.Star) }
            };

            // Column 1 holds the summary grid and column 0 holds the chart. ColumnSpacing 0 keeps
            // the two columns touching.
            var gridWeeklySnapshot = new Grid
            {
                Margin = new Thickness(0, 5, 0, 5),
                RowDefinitions = weeklySnapshotRowDefinitions,
                ColumnDefinitions = weeklySnapshotColumnDefinitions,
                RowSpacing = 1,
                ColumnSpacing = 0
            };

            var iconFitnessClasses = MakeImage("outline_fitness_center_black_36pt.png");
            var iconTime = MakeImage("outline_schedule_black_36pt.png");

            var weekySnapshotTapGesture = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            weekySnapshotTapGesture.Tapped += OnWeekySnapshotClassesIcon_Tapped;
            iconFitnessClasses.GestureRecognizers.Add(weekySnapshotTapGesture);
            // The same recognizer instance is attached to both icons, and both open the activities
            // page.
            iconTime.GestureRecognizers.Add(weekySnapshotTapGesture);

            //sum up WeeklySnapshotInfo.SnapshotThisWeek
            int noActivities = 0; //no. of activities (videos viewed) for this week
            double minutes = 0;

            // This week's totals come from a fresh REST call. The arrows and refresh read
            // HoldMe.At.MyWeeklySnapshotInfo instead.
            WeeklySnapshotInfo weeklySnapshotInfo = await RestApi.Instance.GetWeeklySnapshotAsync(LocalPref.UserEmail);
            // The null-conditional operator turns a null response into a null dictionary. The
            // totals then stay 0, and BuildChart passes null to UpdateChartData, which returns
            // null, so the chart is created without a series.
            var snapshotDic = weeklySnapshotInfo?.SnapshotThisWeek;

            if (snapshotDic != null)
            {
                SnapshotInfo snapshotInfo = new SnapshotInfo();
                // Totals are summed over every day entry. For example, two days with 2 and 3 views
                // add up to 5 classes.
                foreach (var snapshot in snapshotDic)
                {
                    snapshotInfo.ViewCount += snapshot.Value.ViewCount;
                    snapshotInfo.ViewDuration += snapshot.Value.ViewDuration;
                }

                noActivities = snapshotInfo.ViewCount;
                // Minutes are rounded to whole numbers for display. For example, 42.6 shows as 43.
                minutes = Math.Round(snapshotInfo.ViewDuration);
            }

            _labelThisOrLastWeek = MakeLabel2(CylaRen.Localize.AppResources.ThisWeek);
            _labelThisOrLastWeek.TextColor = Constants.AppColorPrimary;
            _labelThisOrLastWeek.FontAttributes = FontAttributes.None;

            // These labels always receive a number and a word, so MakeLabel2's "--" substitution
            // cannot apply to them.
            _labelWeekViewCount = MakeLabel2(noActivities.ToString() + " " + CylaRen.Localize.AppResources.MeClasses);
            _labelWeekViewDuration = MakeLabel2(minutes.ToString() + " " + CylaRen.Localize.AppResources.MeMinutes);
            _labelWeekViewCount.TextColor = Color.DodgerBlue;
            _labelWeekViewDuration.TextColor = Color.DodgerBlue;
            _labelThisOrLastWeek.FontSize = 14;
            _labelWeekViewCount.FontSize = 14;
            _labelWeekViewDuration.FontSize = 14;

            gridWeekSummary.Children.Add(_labelThisOrLastWeek, 0, 0);
            gridWeekSummary.Children.Add(iconFitnessClasses, 0, 1);
            gridWeekSummary.Children.Add(_labelWeekViewCount, 0, 2);
            // Row 3 is left empty as a spacer between the class count and the time icon.
            gridWeekSummary.Children.Add(iconTime, 0, 4);
            gridWeekSummary.Children.Add(_labelWeekViewDuration, 0, 5);

            gridWeeklySnapshot.Children.Add(gridWeekSummary, 1, 0);
            // BuildChart also overwrites the two summary labels from the same dictionary, so their
            // text ends up matching the chart.
            gridWeeklySnapshot.Children.Add(BuildChart(snapshotDic), 0, 0);

            // The SfButton serves only as a 6-unit gradient strip. The negative side margins
            // stretch it past the page padding, by 20 on iOS and by 10 on Android.
            var bar = new SfButton();
            bar.HeightRequest = 6;
            bar.BackgroundGradient = HoldMe.At.PurpleDividerGradientBrush;

            if (AppDevice.IsiOS)
            {
                bar.Margin = new Thickness(-20, 0, -20, -5);
            }
            else if (AppDevice.IsAndroid)
            {
                bar.Margin = new Thickness(-10, 0, -10, -5);
            }

            var sl = new StackLayout() { Orientation = StackOrientation.Vertical };
            sl.Children.Add(gridTitle);
            sl.Children.Add(gridWeeklySnapshot);
            sl.Children.Add(bar);

            // BuildPage is the only caller, so this block is added once per page.
            _stackLayoutWeeklySnapshot.Children.Add(sl);

            return true;
        }

        async Task<bool> BuildMyFavoriteClassesSection()
        {
            // This fetches the user's favourites, maps them to "HomeUser" assets and shows them as
            // chips, or a single help chip when none match. The result is wrapped in a dark card
            // with a divider bar and appended to _stackLayoutMyFavoriteClasses. BuildPage calls
            // it, and so does the refresh handler, which empties that layout first so only one
            // card remains.
            string sectionTitle = CylaRen.Localize.AppResources.MyFavoriteClasses;
            var lblTitle = MakeLabel(sectionTitle);
            lblTitle.TextColor = Color.White;
            lblTitle.Margin = new Thickness(20, 0, 0, 0);

            var infoIcon = MakeImage("outline_info_white_18pt.png");
            infoIcon.HorizontalOptions = LayoutOptions.Start;
            infoIcon.Margin = new Thickness(0, -8, 0, 0);

            var infoIconTapGesture = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            infoIconTapGesture.Tapped += OnMyFavoriteClassesInfoIconGestureReconizer_Tapped;
            infoIcon.GestureRecognizers.Add(infoIconTapGesture);

            // The title and info icon share a horizontal row, which goes into the left column of
            // the header grid.
            var sl = new StackLayout() { Orientation = StackOrientation.Horizontal };
            sl.Children.Add(lblTitle);
            sl.Children.Add(infoIcon);

            // The chip row is created once and reused, so refreshes through MessagingCenter fill
            // the same instance.
            if (_stackContentMyFavoriteClasses == null)
            {
                _stackContentMyFavoriteClasses = new StackLayout { Orientation = StackOrientation.Horizontal };
                _stackContentMyFavoriteClasses.Padding = 5;
                _stackContentMyFavoriteClasses.Spacing = 10;
            }

            // The row is emptied on every call, so a rebuild never keeps chips from the previous
            // favourites list.
            _stackContentMyFavoriteClasses.Children.Clear();

            // Each call wraps the reused chip row in a new ScrollView, because the card around it
            // is rebuilt from scratch.
            var svClassChips = new ScrollView
            {
                Margin = 0,
                Orientation = ScrollOrientation.Horizontal,
                Content = _stackContentMyFavoriteClasses
            };

            bool buildDefaultChip = true;
            List<AssetInfo> aiList = new List<AssetInfo>();

            //append list for backend categories (or account specific list)
            var uviList = await RestApi.Instance.GetAllFavoriteUserVideoInfoByUserIdAsync(Helpers.LocalPref.UserEmail);

            if (uviList != null && uviList.Count > 0)
            {
                List<AssetInfo> allAssetInfos = null;

                allAssetInfos = await HoldMe.At.GetAllAssetsAsync();

                if (allAssetInfos != null && allAssetInfos.Count > 0)
                {
                    foreach (var uvi in uviList)
                    {
                        // Only favourites that match a "HomeUser" asset are shown. Video IDs are
                        // trimmed before comparison.
                        var ai = allAssetInfos.Find(x => x.VideoID == uvi.VideoID.Trim() && Util.IsSameStringIgnoreCase(x.CategoryID, "HomeUser"));

                        if (ai != null && Util.IsSameStringIgnoreCase(ai.CategoryID, "HomeUser"))
                        {
                            // Chips follow the order of the favourites list. A video listed twice
                            // adds the same asset twice.
                            aiList.Add(ai);
                        }
                    }

                    if (aiList != null && aiList.Count > 0)
                    {
                        buildDefaultChip = false;
                    }
                }
            }

            // With no matching favourites, a single help chip is shown, and the playlist icon is
            // omitted.
            if (buildDefaultChip)
            {
                // The help chip has a title and description but no VideoID or VideoUrl. Its
                // CategoryID is "Dummy".
                aiList.Add(new AssetInfo { Settings = "--", CategoryID = "Dummy", Title = CylaRen.Localize.AppResources.LearnAboutMyFavorites, Description = CylaRen.Localize.AppResources.MessageMyFavoritesHelp });
            }

            if (aiList != null && aiList.Count > 0)
            {
                List<AssetInfo> chips = aiList;

                // At or above _maxInitialChips (10), only the first 10 are built, followed by a
                // "MORE..." chip. For example, 10 favourites give 10 chips plus "MORE...", and 9
                // give 9 chips.
                if (aiList.Count >= _maxInitialChips)
                    chips = aiList.GetRange(0, _maxInitialChips);

                BuildChips(chips, _stackContentMyFavoriteClasses);

                if (aiList.Count >= _maxInitialChips)
                {
                    // The whole favourites list is passed as the playlist, so the MORE chip opens
                    // every favourite, not just the ones beyond the first 10.
                    BuildMOREPlaylistChip(sectionTitle, _stackContentMyFavoriteClasses, chips, aiList);
                }

                ImageEx imageMyFavoriteClassesPlaylistBookmark = null;

                // The icon is created only for real favourites. Its Tag2 is the full aiList, so it
                // opens the same list as the MORE chip.
                if (!buildDefaultChip)
                {
                    imageMyFavoriteClassesPlaylistBookmark = MakeImage("outline_dynamic_feed_white_24pt.png");
                    imageMyFavoriteClassesPlaylistBookmark.Margin = new Thickness(0, -10, 0, 0);
                    imageMyFavoriteClassesPlaylistBookmark.Tag = new PlaylistHeaderInfo { Title = sectionTitle };
                    imageMyFavoriteClassesPlaylistBookmark.Tag2 = aiList;

                    var sectionTapGesture = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };

                    sectionTapGesture.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                    imageMyFavoriteClassesPlaylistBookmark.GestureRecognizers.Add(sectionTapGesture);
                }

                // Star widths 8:2 give the title row 80% of the header width and the playlist icon
                // 20%.
                var columnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                };

                var thisGrid = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = columnDefinitions
                };

                thisGrid.Children.Add(sl, 0, 0);
                if (!buildDefaultChip)
                    thisGrid.Children.Add(imageMyFavoriteClassesPlaylistBookmark, 1, 0);

                //main grid
                var rowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(3.5, GridUnitType.Star) }
                };

                var mainGrid = new Grid
                {
                    Margin = new Thickness(0, -10, 0, 0),
                    RowDefinitions = rowDefinitions,
                    RowSpacing = 0
                };

                mainGrid.Children.Add(thisGrid, 0, 0);
                mainGrid.Children.Add(svClassChips, 0, 1);

                // The shared frame is resized for this section: 200 high, a dark blue background
                // and 10-unit negative side margins that reach the screen edges.
                var cardFrame = MakeFrame();
                cardFrame.Margin = new Thickness(-10, -1, -10, 0);
                cardFrame.HeightRequest = 200;
                cardFrame.BackgroundColor = Color.FromHex("#04044A");
                cardFrame.Content = mainGrid;

                var bar = new SfButton();
                bar.HeightRequest = 8;
                bar.Margin = new Thickness(-15, 0, -15, 0);
                bar.BackgroundGradient = HoldMe.At.BlueDividerGradientBrush;

                // The card and its divider are appended to the XAML layout. The refresh handler
                // clears that layout before calling this again, so the section does not repeat.
                _stackLayoutMyFavoriteClasses.Children.Add(cardFrame);
                _stackLayoutMyFavoriteClasses.Children.Add(bar);
            }

            return true;
        }

        async Task<bool> BuildPopularClassesSection()
        {
            // This loads the popular video IDs, maps them to "HomeUser" assets and builds optional
            // filter chips, class chips and a playlist icon inside a light card appended to
            // _stackLayoutPopularClasses. It also fills the two popular-class list fields and the
            // playlist-icon field that FilterPopularClassesChips works on later. No rebuild path
            // calls it again, so it runs once per page.
            string sectionTitle = CylaRen.Localize.AppResources.PopularClasses;
            var labelPopularClasses = MakeLabel(sectionTitle);
            labelPopularClasses.TextColor = Color.Black;
            labelPopularClasses.Margin = new Thickness(20, 0, 0, 0);

            if (_stackContentPopularClasses == null)
            {
                _stackContentPopularClasses = new StackLayout { Orientation = StackOrientation.Horizontal };
                _stackContentPopularClasses.Padding = 5;
                _stackContentPopularClasses.Spacing = 10;
            }

            _stackContentPopularClasses.Children.Clear();

            var svClassChips = new ScrollView
            {
                Margin = 0,
                Orientation = ScrollOrientation.Horizontal,
                Content = _stackContentPopularClasses
            };

            if (AppDevice.IsAndroid)
            {
                // On Android, bottom margin is added to this last section so the page can scroll
                // it up. The margin is ScreenHeight minus 400; for example, a height of 800 adds
                // 400.
                _stackLayoutPopularClasses.Margin = new Thickness(0, 0, 0, HoldMe.At.ScreenHeight - 400);
            }

            // The popular IDs are requested without a user argument, unlike the favourites call.
            var videoIDs = await RestApi.Instance.GetPopularVideoIDsAsync();

            // With no IDs, the section gets only its title and a placeholder chip, with no filters
            // or playlist icon. The popular list fields stay null in this case.
            if (videoIDs == null || (videoIDs != null && videoIDs.Count == 0))
            {
                //build with dummy chip
                List<AssetInfo> aiList = new List<AssetInfo> { new AssetInfo { Settings = "--", Title = "Popular classes show up here" } };

                BuildChips(aiList, _stackContentPopularClasses);

                var sl = new StackLayout() { Orientation = StackOrientation.Vertical };
                sl.Children.Add(labelPopularClasses);
                sl.Children.Add(svClassChips);

                _stackLayoutPopularClasses.Children.Add(sl);
            }
            else if (videoIDs != null && videoIDs.Count > 0)
            {
                List<AssetInfo> allAssetInfos = null;

                allAssetInfos = await HoldMe.At.GetAllAssetsAsync();

                if (allAssetInfos != null && allAssetInfos.Count > 0)
                {
                    // The field and the local share one list instance, so the filters later search
                    // exactly the assets gathered here.
                    List<AssetInfo> aiList = _popularClassesAssetInfoList = new List<AssetInfo>();

                    foreach (var vidID in videoIDs)
                    {
                        // FindAll can return several assets per video ID. aiList may therefore
                        // hold duplicates, and those are kept for tag counts and per-tag
                        // filtering.
                        var ais = allAssetInfos.FindAll(x => x.VideoID == vidID.Trim() && Util.IsSameStringIgnoreCase(x.CategoryID, "HomeUser"));
                        if (ais != null && ais.Count > 0)
                        {
                            aiList.AddRange(ais);
                        }
                    }

                    // When no popular ID matches a "HomeUser" asset, nothing is appended and the
                    // section shows nothing besides its Android bottom margin.
                    if (aiList != null && aiList.Count > 0)
                    {
                        SfChipGroup chipGroup = new SfChipGroup
                        {
                            Type = SfChipsType.Filter,
                            ChipTextColor = _categoryChipTextColor,
                            ChipBackgroundColor = _categoryFilterChipBackgroundColor,
                            SelectedChipBackgroundColor = Constants.AppColorPrimary
                        };

                        Grid gridChips = new Grid();
                        gridChips.Children.Add(chipGroup);

                        var filterTags = await BuildFilterTagsCollection(aiList);

                        var randomFilter = new Random();
                        // The tag order is shuffled on every build, and "All" is then moved to the
                        // front. If filterTags were null this would throw before the null check
                        // below runs.
                        var filterListRnd = filterTags.OrderBy(item => randomFilter.Next());
                        var hasFilteredTags = false;

                        // Filter chips appear only when there are at least two tags. With a single
                        // tag, filtering would change nothing.
                        if (filterTags != null && filterTags.Count > 1)
                        {
                            hasFilteredTags = true;

                            foreach (var filterTag in filterListRnd)
                            {
                                // The chip's ID carries the tag's FilterTagID, which
                                // FilterPopularClassesChips compares against each asset's
                                // FilterTagID.
                                FilterChip fc = new FilterChip(filterTag.Name, null, null)
                                {
                                    ID = filterTag.FilterTagID,
                                    FontSize = _categoryFilterChipFontSize,
                                    TextColor = _categoryChipTextColor,
                                    BackgroundColor = _categoryFilterChipBackgroundColor,
                                    BorderWidth = 0,
                                    BorderColor = Color.Transparent,
                                    Margin = 0
                                };

                                // The All filter is the one with Sequence 0
                                if (filterTag.Sequence == 0)
                                {
                                    // NameEnglish is assigned here only for the Sequence 0 tag.
                                    // The check below and FilterPopularClassesChips both look for
                                    // "All" in NameEnglish, and any other tag keeps whatever the
                                    // FilterChip constructor set.
                                    fc.NameEnglish = "All";
                                }

                                fc.Clicked += OnPopularClassesChipFilteredTag_Clicked;

                                if (Util.IsSameStringIgnoreCase(fc.NameEnglish, "All"))
                                {
                                    // place "All" at the beginning
                                    chipGroup.Items.Insert(0, fc);
                                }
                                else
                                {
                                    chipGroup.Items.Add(fc);
                                }
                            }
                        }

                        // This scroll view is only placed in the card when hasFilteredTags is
                        // true. Otherwise it is created but not added.
                        ScrollView svFilterChips = new ScrollView
                        {
                            Content = gridChips,
                            Orientation = ScrollOrientation.Horizontal,
                            Margin = new Thickness(15, 5, 5, -5)
                        };

                        // This keeps the first asset for each video ID in first-seen order. The
                        // result is the list shown under "All" and behind the playlist icon.
                        List<AssetInfo> distinctList = _popularClassesDistinctAssetInfoList = aiList
                            .Select(c => c.VideoID)
                            .Distinct()
                            .Select(c => aiList.FirstOrDefault(r => r.VideoID == c))
                            .ToList();

                        // For example, assets with video IDs A, B, A, C give the distinct list A,
                        // B, C, with the first asset seen for A.
                        List<AssetInfo> chips = distinctList;

                        // At 10 or more distinct videos, the row shows the first 10 and then a
                        // MORE chip carrying the full distinct list.
                        if (distinctList.Count >= _maxInitialChips)
                        {
                            chips = distinctList.GetRange(0, _maxInitialChips);
                        }

                        BuildChips(chips, _stackContentPopularClasses);

                        if (distinctList.Count >= _maxInitialChips)
                        {
                            BuildMOREPlaylistChip(sectionTitle, _stackContentPopularClasses, chips, distinctList);
                        }

                        var imagePopularClassesPlaylistBookmark = _popularClassesImagePlaylist = MakeImage("outline_dynamic_feed_black_24pt.png");
                        imagePopularClassesPlaylistBookmark.Margin = new Thickness(0, -10, 0, 0);
                        imagePopularClassesPlaylistBookmark.Tag = new PlaylistHeaderInfo { Title = sectionTitle };
                        // Tag2 starts as the distinct list, which is the same list the "All"
                        // filter shows. Filter taps replace it later.
                        imagePopularClassesPlaylistBookmark.Tag2 = _popularClassesDistinctAssetInfoList;

                        var sectionTapGesture = new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1
                        };

                        sectionTapGesture.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                        imagePopularClassesPlaylistBookmark.GestureRecognizers.Add(sectionTapGesture);

                        var columnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                    };

                        var thisGrid = new Grid
                        {
                            ColumnSpacing = 0,
                            ColumnDefinitions = columnDefinitions
                        };

                        thisGrid.Children.Add(labelPopularClasses, 0, 0);
                        thisGrid.Children.Add(imagePopularClassesPlaylistBookmark, 1, 0);

                        //main grid
                        var rowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(12, GridUnitType.Star) }
                    };

                        var mainGrid = new Grid
                        {
                            RowSpacing = 4,
                            Margin = new Thickness(0, 0, 0, 10),
                            RowDefinitions = rowDefinitions
                        };

                        mainGrid.Children.Add(thisGrid, 0, 0);

                        if (hasFilteredTags)
                        {
                            // Star heights of 12, 20 and 68 split the card roughly into title,
                            // filter chips and class chips. Without filters, the split is 12 to
                            // 40.
                            rowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                            rowDefinitions.Add(new RowDefinition { Height = new GridLength(68, GridUnitType.Star) });
                            mainGrid.Children.Add(svFilterChips, 0, 1);
                            mainGrid.Children.Add(svClassChips, 0, 2);
                        }
                        else
                        {
                            // Without filters, star heights 12:40 give the title about 23% of the
                            // card and the class chips about 77%.
                            rowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
                            mainGrid.Children.Add(svClassChips, 0, 1);
                        }

                        // The card is 240 high on a light grey background, 40 units taller than
                        // the favourites card to make room for the filter row.
                        var cardFrame = MakeFrame();
                        cardFrame.Margin = new Thickness(-2, -1, 0, 0);
                        cardFrame.HeightRequest = 240;
                        cardFrame.BackgroundColor = Color.FromHex("#F1F3F3");
                        cardFrame.Content = mainGrid;

                        _stackLayoutPopularClasses.Children.Add(cardFrame);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tags are collected in descending order of how many popular assets use each one. The
        /// first tag with Sequence 0 goes to the front, and later Sequence 0 tags are dropped. Tags
        /// missing from the local DB are skipped. A null input returns null.
        /// </summary>
        async Task<List<FilterTagInfo>> BuildFilterTagsCollection(List<AssetInfo> aiList)
        {
            List<FilterTagInfo> filterTagList = null;

            if (aiList != null)
            {
                filterTagList = new List<FilterTagInfo>();

                var allFilterTags = await AppDB.Instance.GetAllFilterTagsAsync();

                // Assets are grouped by tag and ordered by group size. For example, the tags T1,
                // T2, T1, T3, T1, T2 give T1 (3), T2 (2) and T3 (1). OrderByDescending is stable,
                // so tied tags keep their first-seen order. The caller shuffles the result, so
                // only the front position of "All" reaches the chip group.
                var allFilters = aiList
                        .GroupBy(x => x.FilterTagID)
                        .Select(g => new { g, count = g.Count() })
                        .OrderByDescending(c => c.count)
                        .Select(c => new { c.g.Key, c.count, c.g.First().FilterTagID });

                bool hasPrependedAllFilter = false;
                foreach (var filter in allFilters)
                {
                    // Only the asset's tag ID is trimmed. The IDs from the local DB are compared
                    // as stored.
                    var filterTag = allFilterTags.Find(f => f.FilterTagID == filter.FilterTagID.Trim());

                    if (filterTag != null)
                    {
                        if (!hasPrependedAllFilter && filterTag.Sequence == 0)
                        {
                            filterTagList.Insert(0, filterTag);
                            hasPrependedAllFilter = true;
                        }
                        else if (filterTag.Sequence != 0)
                        {
                            filterTagList.Add(filterTag);
                        }
                    }
                }
            }

            return filterTagList;
        }

        void FilterPopularClassesChips(FilterChip filterChip)
        {
            // This redraws the popular chip row for the tapped filter. "All" shows the distinct
            // list and any other tag shows the matching assets. It also points the section's
            // playlist icon at the same list and sends a filter analytics event.
            if (_popularClassesAssetInfoList != null && filterChip != null)
            {
                List<AssetInfo> filteredList = _popularClassesDistinctAssetInfoList;

                if (!Util.IsSameStringIgnoreCase(filterChip.NameEnglish, "All"))
                {
                    // Only "All" uses the deduplicated list. Other filters use the full list, so a
                    // video with several matching assets can appear more than once.
                    filteredList = _popularClassesAssetInfoList.FindAll(ai => ai.FilterTagID == filterChip.ID);
                }

                if (filteredList != null)
                {
                    // Tag on the playlist image is shared with the section header. Editing it here
                    // changes what that image opens.
                    PlaylistHeaderInfo phi = _popularClassesImagePlaylist.Tag as PlaylistHeaderInfo;
                    if (phi != null)
                    {
                        // These fields go into the header object that the playlist icon and the
                        // MORE chip pass to PlaylistPage, so both carry the selected tag's ID and
                        // name.
                        phi.CategoryID = "MePopularClasses";
                        phi.FilterTagID = filterChip.ID;
                        phi.FilterTagName = filterChip.Name;
                    }

                    List<AssetInfo> chips = filteredList;

                    // For example, 12 matching assets give 10 chips plus MORE, and 0 matches give
                    // an empty row, because BuildChips adds nothing for an empty list.
                    if (filteredList.Count >= _maxInitialChips)
                    {
                        chips = filteredList.GetRange(0, _maxInitialChips);
                    }

                    // The icon opens the whole filtered list, not the 10 chips shown in the row.
                    _popularClassesImagePlaylist.Tag2 = filteredList;

                    // The row is cleared before the rebuild, so chips from the previous filter do
                    // not pile up.
                    _stackContentPopularClasses.Children.Clear();

                    BuildChips(chips, _stackContentPopularClasses);

                    if (filteredList.Count >= _maxInitialChips)
                    {
                        // The "MORE..." header is taken from the first filtered asset's
                        // CategoryName instead of the section title.
                        BuildMOREPlaylistChip(filteredList[0].CategoryName, _stackContentPopularClasses, chips, filteredList, phi);
                    }

                    // This call is not awaited because the handler is synchronous, so tracking
                    // happens fire-and-forget.
                    AnalyticsAppTrackingAsync("OnMe_FilterTag", "TVPs", "Me", "MeFilterTag", "MeChip", "FilterTag", filterChip.ID, GetFilterTagNameEnglish(filterChip.ID));
                }
            }
        }

        /// <summary>
        /// The data comes from HoldMe.At, not the REST call. The title and week label are set after
        /// BuildChart, because BuildChart keeps the title from the chart's first creation.
        /// </summary>
        void BuildChartThisWeek()
        {
            WeeklySnapshotInfo weeklySnapshotInfo = HoldMe.At.MyWeeklySnapshotInfo;

            if (weeklySnapshotInfo != null)
            {
                var snapshotInfo_ThisWeek = weeklySnapshotInfo.SnapshotThisWeek;
                if (snapshotInfo_ThisWeek != null)
                {
                    BuildChart(snapshotInfo_ThisWeek);

                    _chartSnapshot.Title.Text = CylaRen.Localize.AppResources.MinutesViewedThisWeek;
                    _labelThisOrLastWeek.Text = CylaRen.Localize.AppResources.ThisWeek;
                }
            }
        }

        /// <summary>
        /// Mirror of BuildChartThisWeek for SnapshotPrevWeek. If that entry is null, the chart and
        /// labels stay as they were.
        /// </summary>
        void BuildChartLastWeek()
        {
            WeeklySnapshotInfo weeklySnapshotInfo = HoldMe.At.MyWeeklySnapshotInfo;

            if (weeklySnapshotInfo != null)
            {
                var snapshotInfo_LastWeek = weeklySnapshotInfo.SnapshotPrevWeek;
                if (snapshotInfo_LastWeek != null)
                {
                    BuildChart(snapshotInfo_LastWeek);

                    _chartSnapshot.Title.Text = CylaRen.Localize.AppResources.MinutesViewedLastWeek;
                    _labelThisOrLastWeek.Text = CylaRen.Localize.AppResources.LastWeek;
                }
            }
        }

        /// <summary>
        /// Besides building the chart points, this rewrites the class and minute labels with the
        /// dictionary's totals. A null dictionary returns null and leaves the labels unchanged.
        /// </summary>
        List<SnapshotInfoChart> UpdateChartData(Dictionary<string, SnapshotInfo> snapshotDic)
        {
            List<SnapshotInfoChart> data = null;

            if (snapshotDic != null)
            {
                int viewCount = 0;
                double viewDuration = 0;

                data = new List<SnapshotInfoChart>();

                // The bars follow the dictionary's enumeration order, and the keys are not sorted
                // here.
                foreach (var snapshot in snapshotDic)
                {
                    SnapshotInfo si = snapshot.Value;
                    viewCount += si.ViewCount;
                    viewDuration += si.ViewDuration;

                    SnapshotInfoChart sic = new SnapshotInfoChart
                    {
                        DateModified = Util.DateToMMDD(snapshot.Key),
                        ViewDuration = si.ViewDuration
                    };

                    // Leading zeros are stripped from both parts. For example, "03-07" becomes
                    // "3-7". Parts that are only "0" would become empty.
                    string[] mmdd = sic.DateModified.Split(new char[] { '-' });
                    // A label without a dash gives fewer than two parts and keeps the text
                    // DateToMMDD returned.
                    if (mmdd != null && mmdd.Length >= 2)
                    {
                        if (mmdd[0].StartsWith("0"))
                            mmdd[0] = mmdd[0].Substring(1);

                        if (mmdd[1].StartsWith("0"))
                            mmdd[1] = mmdd[1].Substring(1);

                        sic.DateModified = mmdd[0] + "-" + mmdd[1];
                    }

                    data.Add(sic);
                }

                _labelWeekViewCount.Text = viewCount.ToString() + " " + CylaRen.Localize.AppResources.MeClasses;
                // Math.Round rounds halves to even by default, so 42.5 minutes shows as 42 and
                // 43.5 shows as 44.
                _labelWeekViewDuration.Text = Math.Round(viewDuration).ToString() + " " + CylaRen.Localize.AppResources.MeMinutes;
            }

            return data;
        }

        SfChart BuildChart(Dictionary<string, SnapshotInfo> snapshotDic)
        {
            // The data is computed first, so the total labels are updated even on the call that
            // creates the chart.
            List<SnapshotInfoChart> data = UpdateChartData(snapshotDic);

            SfChart chartSnapshot = _chartSnapshot;
            // The chart is built once and reused. Later calls only replace its series, so the
            // title and axis settings stay as first set.
            if (_chartSnapshot == null)
            {
                chartSnapshot = _chartSnapshot = new SfChart
                {
                    PrimaryAxis = new CategoryAxis(),
                    SecondaryAxis = new NumericalAxis(),
                    EnableSeriesSelection = true,
                    SeriesSelectionColor = Constants.AppColorPrimary,
                    BackgroundColor = Color.FromHex("#F1F3F3")
                };

                // The x-axis title shows the localized Monday-to-Sunday range. CategoryAxis treats
                // each date label as a separate category.
                chartSnapshot.PrimaryAxis.Title.Text = CylaRen.Localize.AppResources.DayMonday + " - " + CylaRen.Localize.AppResources.DaySunday;
                chartSnapshot.PrimaryAxis.LabelStyle.FontSize = 12F;
                chartSnapshot.PrimaryAxis.LabelStyle.TextColor = Color.Red;
                chartSnapshot.SecondaryAxis.LabelStyle.FontSize = 12F;
                chartSnapshot.SecondaryAxis.LabelStyle.TextColor = Color.Red;

                chartSnapshot.Title.Text = CylaRen.Localize.AppResources.MinutesViewedThisWeek;
                chartSnapshot.Title.TextColor = Constants.AppColorPrimary;
                chartSnapshot.Title.TextAlignment = TextAlignment.Start;
                chartSnapshot.Title.BackgroundColor = Color.FromHex("#F1F3F3");
                chartSnapshot.Title.FontSize = 16;
                chartSnapshot.Title.FontAttributes = FontAttributes.Bold;
            }

            // Null data, from a null dictionary, leaves the previous series in place.
            if (data != null)
            {
                // An empty dictionary clears the previous series, so no earlier week's bars stay.
                chartSnapshot.Series.Clear();
                if (data.Count > 0)
                {
                    var series = chartSnapshot.Series;

                    // Each day becomes one column, with x bound to DateModified and y bound to
                    // ViewDuration. The top corners are rounded by 8 and the bottom corners stay
                    // square.
                    var columnSeries = new ColumnSeries
                    {
                        ItemsSource = data,
                        XBindingPath = "DateModified",
                        YBindingPath = "ViewDuration",
                        EnableTooltip = true,
                        EnableDataPointSelection = true,
                        CornerRadius = new ChartCornerRadius(8, 8, 0, 0)
                    };

                    series.Add(columnSeries);
                }
            }

            // The same instance is returned every time. The weekly section adds it to its grid
            // once, and later calls only update it in place.
            return chartSnapshot;
        }
    }
}

/*
 * Builds a trainer's bio page in code on top of the XAML-declared background image and content
 * stacks. The constructor stores its flags and calls Init, which picks the background image and
 * then starts ShowBio without waiting for it. ShowBio builds a header, a bio panel and a
 * like/unlike strip, in that order. The bio panel may fetch the trainer's assets per section and
 * lay them out as a horizontal row of chips. Chip, play-button and playlist-icon taps read the
 * asset lists stored in each control's Tag, Tag2 and Tag3, push PlaylistPage or DetailsPage, and
 * then log an analytics event. The like state is shown by two overlaid icons, and
 * ToggleLikeTrainerImage decides which one is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CylaRen.Controls;
using CylaRen.DB;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;
using Syncfusion.XForms.Border;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainerBioPage : ContentPageBase
    {
        /// <summary>
        /// Both icons are created in BuildSocialPanel and read by ToggleLikeTrainerImage without a
        /// null check. Any code that toggles them must therefore run after BuildSocialPanel.
        /// ShowBio keeps that order, and the tap handlers only exist on these images.
        /// </summary>
        private ImageEx _imageLike = null;
        private ImageEx _imageUnLike = null;
        /// <summary>
        /// Copied from trainerInfo in Init. The virtual-coaching button reads them to open
        /// ConfirmEmailPage and to tag its analytics event. They stay empty when the page is built
        /// with a null trainerInfo.
        /// </summary>
        private string _trainerID = string.Empty;
        private string _trainerName = string.Empty;
        /// <summary>
        /// Set only in the constructor, before Init runs. This matters because
        /// SetBackgroundImageShared, BuildHeaderImagePanel and BuildTrainerBioPanel all branch on
        /// these flags.
        /// </summary>
        private readonly bool _isShowVirtualCoachBio = false;
        private readonly bool _isShowIamInterestedMessage = false;
        /// <summary>
        /// Serves three purposes. It is the highest Sequence value the sequenced pass looks for (1
        /// to 10). It is the target chip count for the fluff-in pass. Above this many distinct
        /// assets, a MORE chip is added.
        /// </summary>
        private readonly int _maxInitialChips = 10;
        /// <summary>
        /// The horizontal row that holds every chip. It is created once on first use and cleared
        /// before each build, so rebuilding never stacks old chips next to new ones.
        /// </summary>
        private StackLayout _stackContentTrainer = null;
        /// <summary>
        /// The merged section assets reduced to one entry per VideoID. It is the playlist behind
        /// both the MORE chip and the section's main playlist icon.
        /// </summary>
        private List<AssetInfo> _trainerDistinctAssetInfoList = null;

        /// <summary>
        /// InitializeComponent has to run first, because Init touches the XAML elements
        /// imageBackground, mainStackContent and stackContentMain. The two flags are assigned
        /// before Init because Init and the panels it builds read them. The page registers itself
        /// in HoldMe.At.TrainerBioPage before any content exists.
        /// </summary>
        public TrainerBioPage(TrainerInfo trainerInfo, bool isShowVirtualCoachBio = false, bool isShowIamInterestedMessage = false, int backButtonStyle = 11)
        {
            InitializeComponent();
            _isShowVirtualCoachBio = isShowVirtualCoachBio;
            _isShowIamInterestedMessage = isShowIamInterestedMessage;
            this.BackButtonStyle = backButtonStyle;
            HoldMe.At.TrainerBioPage = this;
            Init(trainerInfo);
        }

        /// <summary>
        /// A null trainerInfo skips everything here, so the page shows only its XAML content with
        /// the back button enabled.
        /// </summary>
        private void Init(TrainerInfo trainerInfo)
        {
            NavigationPage.SetHasBackButton(this, true);
            if (trainerInfo != null)
            {
                _trainerID = trainerInfo.ID;
                _trainerName = trainerInfo.Name;
                SetBackgroundImageShared(trainerInfo.ImageUrl);
                // ShowBio is started and not awaited, so the constructor returns while assets may
                // still be loading. The bio, chips and social strip are added to the page whenever
                // ShowBio finishes.
                _ = ShowBio(trainerInfo);
            }
        }

        /// <summary>
        /// The loading options are set before Source is assigned, so the image loads with these
        /// settings. The image is half transparent and fitted inside its bounds. The cache duration
        /// is a year, and ErrorPlaceholder names an embedded resource.
        /// </summary>
        private void SetBackgroundImageShared(string imageUrl)
        {
            imageBackground.Opacity = 0.5;
            imageBackground.Aspect = Aspect.AspectFit;
            imageBackground.RetryCount = 0;
            imageBackground.RetryDelay = 250;
            imageBackground.BitmapOptimizations = false;
            imageBackground.DownsampleToViewSize = true;
            imageBackground.CacheDuration = TimeSpan.FromDays(365.00);
            imageBackground.ErrorPlaceholder = "CylaRen.Images.Views.pp_home_750x900.png";
            mainStackContent.Margin = new Thickness(20, 0, 20, 0);
            // The image name comes from trainerInfo.ImageUrl used as an embedded-resource stem,
            // not as a URL; the coach variant adds "_vc". E.g. "abc" becomes
            // "CylaRen.Images.abc_vc.png".
            if (_isShowVirtualCoachBio)
            {
                imageBackground.Source = ImageSource.FromResource($"CylaRen.Images.{imageUrl}_vc.png");
            }
            else
            {
                imageBackground.Source = ImageSource.FromResource($"CylaRen.Images.{imageUrl}.png");
            }

            // Device checks run top to bottom and the first match wins. On iOS the content stack
            // first gets the default (0,-60,0,-40), and only the 6.1-inch, Max, 12 and 12 Max
            // branches override it with -90 at the top. For example, an IsIPhone58 device keeps
            // the default stack margin and gets a -220 top margin on the image. Negative top
            // margins pull the image up over the top of the page.
            if (AppDevice.IsiOS)
            {
                stackContentMain.Margin = new Thickness(0, -60, 0, -40);
                if (AppDevice.IsIPhone47)
                {
                    imageBackground.Margin = new Thickness(0, -100, 0, 0);
                }
                else if (AppDevice.IsIPhone55)
                {
                    imageBackground.Margin = new Thickness(0, -120, 0, 0);
                }
                else if (AppDevice.IsIPhone58)
                {
                    imageBackground.Margin = new Thickness(0, -220, 0, 0);
                }
                else if (AppDevice.IsIPhone61 || AppDevice.IsIPhoneMax)
                {
                    imageBackground.Margin = new Thickness(0, -220, 0, 0);
                    stackContentMain.Margin = new Thickness(0, -90, 0, -40);
                }
                else if (AppDevice.IsIPhone12_61)
                {
                    imageBackground.Margin = new Thickness(0, -195, 0, 0);
                    stackContentMain.Margin = new Thickness(0, -90, 0, -40);
                }
                else if (AppDevice.IsIPhone12Max_67)
                {
                    imageBackground.Margin = new Thickness(0, -225, 0, 0);
                    stackContentMain.Margin = new Thickness(0, -90, 0, -40);
                }
                else
                {
                    imageBackground.Margin = new Thickness(0, -220, 0, 0);
                }
            }
            else if (AppDevice.IsAndroid)
            {
                // Android phones are split by model flag. The final phone branch only moves the
                // image and leaves stackContentMain at its XAML margin. Any Android device that is
                // not a phone gets a single -160 image offset and a -20 bottom margin on the
                // stack.
                if (AppDevice.IsPhone)
                {
                    if (AppDevice.IsAndroidPhone5)
                    {
                        imageBackground.Margin = new Thickness(0, -70, 0, 0);
                        stackContentMain.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else if (AppDevice.IsAndroidPhone55)
                    {
                        imageBackground.Margin = new Thickness(0, 0, 40, 0);
                        stackContentMain.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else if (AppDevice.IsAndroidPhone6)
                    {
                        imageBackground.Margin = new Thickness(0, -200, 0, 0);
                        stackContentMain.Margin = new Thickness(0, 0, 0, -40);
                    }
                    else if (AppDevice.IsAndroidPhone62)
                    {
                        imageBackground.Margin = new Thickness(0, -200, 0, 0);
                        stackContentMain.Margin = new Thickness(0, 0, 0, -40);
                    }
                    else if (AppDevice.IsAndroidPhone64)
                    {
                        imageBackground.Margin = new Thickness(0, -280, 0, 0);
                        stackContentMain.Margin = new Thickness(0, 0, 0, -20);
                    }
                    else if (AppDevice.IsAndroidPhone67)
                    {
                        imageBackground.Margin = new Thickness(0, -300, 0, 0);
                        stackContentMain.Margin = new Thickness(0, 0, 0, -20);
                    }
                    else
                    {
                        imageBackground.Margin = new Thickness(0, -250, 0, 0);
                    }
                }
                else
                {
                    imageBackground.Margin = new Thickness(0, -160, 0, 0);
                    stackContentMain.Margin = new Thickness(0, 0, 0, -20);
                }
            }
        }
        protected override void OnAppearing()
        {
            // The navigation bar colour is set before the base OnAppearing runs.
            this.SetNavigationBarColorBlack();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// A single recognizer serves both heart icons. The icon's TagString ("_LikeInstr_" or
        /// "_UnLikeInstr_") selects the action, and its Tag carries the TrainerInfo that MakeImage
        /// stored. A sender of any other type does nothing.
        /// </summary>
        private async void OnSocialImageGestureReconizer_Tapped(object sender, EventArgs e)
        {
            if (sender is ImageEx img)
            {
                if (img != null)
                {
                    await DoWhatOnSocialImage(img.TagString, img.Tag as TrainerInfo);
                }
            }
        }

        /// <summary>
        /// Pushes the email confirmation page for the trainer stored in Init, then records the
        /// event. Navigation is awaited first, so the analytics call follows the push.
        /// </summary>
        private async void OnYesVirtualCoachingButton_Clicked(object sender, EventArgs e)
        {
            if (sender is ActionButtonFlat btn)
            {
                if (btn != null)
                {
                    await Navigation.PushAsync(new Account.ConfirmEmailPage(_trainerID, _trainerName));
                    await AnalyticsAppTrackingAsync("OnTrainerBio_YesInterestedVC", "TrainerBioVC", "TrainerBioVC", "TrainerBioVC", "ConfirmEmail", "ConfirmEmail", _trainerID, _trainerName);
                }
            }
        }

        /// <summary>
        /// Event handlers have to be void, so this one only forwards to a Task-returning method
        /// that does the work.
        /// </summary>
        private async void OnChipGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnChipTapped_ShowDetailsOrPlaylist(sender);
        }

        private async void OnChipPlayButton_Clicked(object sender, EventArgs e)
        {
            await OnChipPlayButtonClicked_PlayVideo(sender);
        }

        private void OnSectionFilterTagChip_Clicked(object sender, EventArgs e)
        {
            if (sender is FilterChip chip)
            {
            }
        }

        private void OnHomeUserFilterTagChip_Clicked(object sender, EventArgs e)
        {
        }

        private async void OnSectionImagePlaylistGestureReconizer_Tapped(object sender, EventArgs e)
        {
            await OnSectionImagePlaylistTapped_ShowSectionPlaylist(sender);
        }

        /// <summary>
        /// Only acts when the sender is an ActionButtonIconCircular whose Tag is an AssetInfo. Any
        /// other sender or tag is ignored. The event name embeds the category: CategoryID "7" gives
        /// "OnTrainers_7_ChipPlayVideo".
        /// </summary>
        private async Task OnChipPlayButtonClicked_PlayVideo(object sender)
        {
            if (sender is ActionButtonIconCircular btn)
            {
                if (btn != null)
                {
                    if (btn.Tag is AssetInfo ai)
                    {
                        if (ai != null)
                        {
                            await PlayVideoBase(ai, true);
                            await AnalyticsAppTrackingAsync("OnTrainers_" + ai.CategoryID + "_ChipPlayVideo", ai.CategoryID, "Trainers", "TrainerChipPlayVideoButton", "PlayVideo", "PlayVideoButton", ai.VideoID, ai.VideoName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used by the section's main playlist icon. Tag2 must be a List&lt;AssetInfo&gt; and Tag
        /// may be a PlaylistHeaderInfo (null otherwise). The list is ordered by RowID, and an empty
        /// list does nothing. The loading dialog stays up while PlaylistPage is built and pushed,
        /// and is disposed at the end of the using block. The analytics step reads the first item
        /// of the sorted list.
        /// </summary>
        private async Task OnSectionImagePlaylistTapped_ShowSectionPlaylist(object sender)
        {
            if (sender is ImageEx img)
            {
                if (img != null)
                {
                    // For sectionItems, the AssetInfoPlaylist (aiList) is stored in img.Tag2;
                    if (img.Tag2 is List<AssetInfo> list)
                    {
                        if (list != null)
                        {
                            // OrderBy returns a new list, so the playlist stored in Tag2 keeps its
                            // original order for later taps.
                            List<AssetInfo> sortedPlayList = list.OrderBy(sequence => sequence.RowID).ToList();
                            if (sortedPlayList.Count > 0) 
                            {
                                using (UserDialogs.Instance.Loading())
                                {
                                    await Navigation.PushAsync(new PlaylistPage(sortedPlayList, img.Tag as PlaylistHeaderInfo));
                                }
                                AssetInfo ai = sortedPlayList[0];
                                await AnalyticsAppTrackingAsync("OnTrainers_" + ai.CategoryID + "_PlaylistIcon", ai.CategoryID, "Trainers", "HomePlaylistIcon", "Playlist", "Playlist", ai.FilterTagID, GetCategoryNameEnglish(ai.CategoryNameID));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chip frames come in two kinds. A frame carrying a list in Tag2 (a sequenced category
        /// chip or the MORE chip) opens that list. A frame without one opens its own Tag asset in
        /// DetailsPage. Playlists are ordered by PlaylistSequence, while the MORE chip's list is
        /// ordered by RowID. The analytics step reads sortedPlayList[0], so it expects the list to
        /// hold at least one item.
        /// </summary>
        private async Task OnChipTapped_ShowDetailsOrPlaylist(object sender)
        {
            if (sender is CardViewFrame frame)
            {
                if (frame != null)
                {
                    // For sectionItems, the AssetInfoPlaylist (aiList) is stored in .Tag2
                    if (frame.Tag2 is List<AssetInfo> list)
                    {
                        if (list != null)
                        {
                            // MORE is a Playlist
                            bool isTappedOn3DotsMoreChip = false;
                            List<AssetInfo> sortedPlayList = list.OrderBy(sequence => sequence.PlaylistSequence).ToList();
                            AssetInfo ai = frame.Tag as AssetInfo;
                            // The MORE chip is recognised only by its title text, built from
                            // AppResources.TitleMore as BuildMOREPlaylistChip builds it.
                            if ((ai != null) && (Util.IsSameStringIgnoreCase(ai.Title, AppResources.TitleMore + "...")))
                            {
                                isTappedOn3DotsMoreChip = true;
                                sortedPlayList = list.OrderBy(sequence => sequence.RowID).ToList();
                            }
                            // The loading dialog is only shown for large playlists. For example,
                            // 35 assets show the dialog while PlaylistPage is pushed, and 12
                            // assets navigate straight away with no dialog.
                            if (sortedPlayList.Count >= 30)
                            {
                                using (UserDialogs.Instance.Loading())
                                {
                                    await NavigateToPlaylistOrDetailsPage(sortedPlayList, playlistHeaderInfo: frame.Tag3 as PlaylistHeaderInfo);
                                }
                            }
                            else
                            {
                                await NavigateToPlaylistOrDetailsPage(sortedPlayList, playlistHeaderInfo: frame.Tag3 as PlaylistHeaderInfo);
                            }

                            // The two branches differ only in the event name and label. A normal
                            // playlist chip logs "_ChipMore", and the MORE chip logs
                            // "_Chip3DotsMore".
                            if (!isTappedOn3DotsMoreChip)
                            {
                                AssetInfo firstAsset = sortedPlayList[0];
                                await AnalyticsAppTrackingAsync("OnTrainers_" + firstAsset.CategoryID + "_ChipMore", firstAsset.CategoryID, "Trainers", "TrainerChipMore", "Playlist", "Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                            }
                            else if (isTappedOn3DotsMoreChip)
                            {
                                AssetInfo firstAsset = sortedPlayList[0];
                                await AnalyticsAppTrackingAsync("OnTrainers_" + firstAsset.CategoryID + "_Chip3DotsMore", firstAsset.CategoryID, "Trainers", "TrainerChip3DotsMore", "Playlist", "Playlist", firstAsset.FilterTagID, GetCategoryNameEnglish(firstAsset.CategoryNameID));
                            }
                        }
                    }
                    else
                    {
                        // This is the plain chip case with no playlist in Tag2: it opens
                        // DetailsPage for that single asset and logs it under "_ChipImage".
                        if (frame.Tag is AssetInfo ai)
                        {
                            if (ai != null)
                            {
                                await Navigation.PushAsync(new DetailsPage(ai));
                                await AnalyticsAppTrackingAsync("OnTrainers_" + ai.CategoryID + "_ChipImage", ai.CategoryID, "Trainers", "HomeChip", "Details", "Details", ai.FilterTagID, ai.VideoName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the page by count. Two or more assets open PlaylistPage with the given header.
        /// Exactly one asset opens DetailsPage and still passes the list along. A null or empty
        /// list navigates nowhere. For example, [A] opens DetailsPage(A, [A]).
        /// </summary>
        private async Task NavigateToPlaylistOrDetailsPage(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null)
            {
                if (aiList.Count > 1)
                {
                    await Navigation.PushAsync(new PlaylistPage(aiList, playlistHeaderInfo));
                }
                else if (aiList.Count == 1)
                {
                    await Navigation.PushAsync(new DetailsPage(aiList[0], aiList));
                }
            }
        }

        /// <summary>
        /// Tag and TagString carry the data and action name that
        /// OnSocialImageGestureReconizer_Tapped reads back. The image comes from a platform file,
        /// not an embedded resource.
        /// </summary>
        private ImageEx MakeImage(string imageName, string tagString, object tag)
        {
            return new ImageEx()
            {
                Source = ImageSource.FromFile(imageName),
                Tag = tag,
                TagString = tagString,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// Shared frame defaults. BuildTrainerChipSection overrides the margin, height and
        /// background colour after calling this.
        /// </summary>
        private CustomShadowFrame MakeFrame()
        {
            return new CustomShadowFrame()
            {
                CornerRadius = 15,
                Padding = new Thickness(0, 5, 0, 0),
                Margin = new Thickness(-3, 20, -5, 0),
                HeightRequest = 300,
                HasShadow = false,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.White
            };
        }

        /// <summary>
        /// Section title style used for the trainer's name above the chip row.
        /// </summary>
        private Label MakeLabel(string title)
        {
            return new Label()
            {
                Text = title,
                FontSize = 20,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0)
            };
        }
        /// <summary>
        /// Icon image for a section header. The right margin keeps it 10 units from the frame edge.
        /// </summary>
        private ImageEx MakePlaylistImage(string imageName)
        {
            return new ImageEx(imageName)
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 10, 0)
            };
        }

        #region header and social sections

        /// <summary>
        /// The header height is a quarter of the stored screen height; for example, a screen height
        /// of 800 gives 200. The title text depends on whether the page shows the virtual-coach
        /// bio. WordWrap lets long localized titles wrap onto a second line.
        /// </summary>
        private SfBorder BuildHeaderImagePanel(TrainerInfo trainerInfo)
        {
            double headerHeight = HoldMe.At.ScreenHeight / 4;
            double marginTopSectionTitle = 35;
            string title = this._isShowVirtualCoachBio ? AppResources.TrainerVirtualCoaches : AppResources.TrainersEducators;
            Label labelSection = new Label()
            {
                Text = title,
                TextColor = Color.Black,
                FontSize = 32,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, marginTopSectionTitle, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap
            };

            return new SfBorder()
            {
                Content = labelSection,
                HeightRequest = headerHeight,
                WidthRequest = HoldMe.At.ScreenWidth,
                BorderWidth = 0,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                Margin = HoldMe.At.Margin_CardViewControl
            };
        }

        /// <summary>
        /// Both heart icons are built here and stored in fields, so their visibility can be flipped
        /// later. The header and social strip are built independently of the asset fetch.
        /// </summary>
        private SfBorder BuildSocialPanel(TrainerInfo trainerInfo)
        {
            _imageLike = MakeImage("outline_favorite_border_white_48pt", "_LikeInstr_", trainerInfo);
            _imageUnLike = MakeImage("baseline_favorite_white_48pt", "_UnLikeInstr_", trainerInfo);

            // All three columns get the same star value, so only their ratio matters. For example,
            // a screen width of 380 gives 120-star columns, and each column takes one third of the
            // grid. The hearts sit in the middle column, which centres them.
            double singleColumnWidth = (HoldMe.At.ScreenWidth - 20) / 3;
            ColumnDefinitionCollection columns = new ColumnDefinitionCollection();
            columns.Add(new ColumnDefinition { Width = new GridLength(singleColumnWidth, GridUnitType.Star) });
            columns.Add(new ColumnDefinition { Width = new GridLength(singleColumnWidth, GridUnitType.Star) });
            columns.Add(new ColumnDefinition { Width = new GridLength(singleColumnWidth, GridUnitType.Star) });
            Grid gridSocialIcons = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions = columns
            };

            // Both icons occupy the same cell, (column 1, row 0). Only one of them is visible at a
            // time, so they never appear side by side.
            gridSocialIcons.Children.Add(_imageLike, 1, 0);
            gridSocialIcons.Children.Add(_imageUnLike, 1, 0);

            // The page starts in the not-liked state with the outline heart showing.
            // InitLikeTrainerImage switches it once the stored preference is known.
            _imageLike.IsVisible = true;
            _imageUnLike.IsVisible = false;

            // Must use TapGestureRecognizer on Android
            TapGestureRecognizer tapSocial = new TapGestureRecognizer();
            tapSocial.NumberOfTapsRequired = 1;
            tapSocial.Tapped += OnSocialImageGestureReconizer_Tapped;
            _imageLike.GestureRecognizers.Add(tapSocial);
            // The same recognizer instance is attached to both images. The handler tells them
            // apart only through the sender's TagString.
            _imageUnLike.GestureRecognizers.Add(tapSocial);

            return new SfBorder()
            {
                Content = gridSocialIcons,
                HeightRequest = 50,
                Margin = new Thickness(-5, 10, -5, 40),
                BorderColor = Color.Transparent,
                BackgroundColor = Constants.AppColorPrimary,
                VerticalOptions = LayoutOptions.End
            };
        }

        #endregion header and social sections

        #region trainer chips section

        /// <summary>
        /// The three panels are built in a fixed order: the header, then the bio panel (awaited,
        /// because it may fetch assets), then the social strip. The 0.3/0.7 star rows give the
        /// header 30% and the bio 70% of the grid. The grid goes into mainStackContent, while the
        /// optional button and the social strip go into stackContentMain.
        /// </summary>
        private async Task ShowBio(TrainerInfo trainerInfo)
        {
            if (trainerInfo != null)
            {
                SfBorder sfHeaderPanel = BuildHeaderImagePanel(trainerInfo);
                SfBorder sfTrainer = await BuildTrainerBioPanel(trainerInfo);
                SfBorder sfSocial = BuildSocialPanel(trainerInfo);

                RowDefinitionCollection rows = new RowDefinitionCollection()
                {
                    new RowDefinition{ Height = new GridLength(0.3, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(0.7, GridUnitType.Star)}
                };
                Grid gridContentMain = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions = rows
                };

                gridContentMain.Children.Add(sfHeaderPanel, 0, 0);
                if (sfTrainer != null)
                {
                    gridContentMain.Children.Add(sfTrainer, 0, 1);
                }
                
                mainStackContent.Children.Add(gridContentMain);

                // Runs after BuildSocialPanel because it may toggle the heart icons created there.
                // It is not awaited, so the icon may change after the rest of the content is
                // shown.
                InitLikeTrainerImage(trainerInfo.ID);
                // The "interested" button only appears when the trainer is a virtual coach and the
                // page was opened with isShowIamInterestedMessage set. It is added before the
                // social strip, so it sits above the strip.
                if (trainerInfo.IsVirtualCoach && _isShowIamInterestedMessage)
                {
                    ActionButtonFlat btnIsInterestedPP = new ActionButtonFlat(AppResources.TrainersOKVirtualCoaching)
                    {
                        FontSize = 18,
                        Margin = new Thickness(10, 10, 10, 10),
                        HeightRequest = 40,
                        WidthRequest = HoldMe.At.ScreenWidth - 20
                    };
                    btnIsInterestedPP.Clicked += OnYesVirtualCoachingButton_Clicked;
                    this.stackContentMain.Children.Add(btnIsInterestedPP);
                }
                this.stackContentMain.Children.Add(sfSocial);
            }
        }

        /// <summary>
        /// Returns null only when trainerInfo is null. In virtual-coach mode the panel holds just
        /// the title and the bio text. Otherwise the bio sits in a fixed-height scroll view, with
        /// the chip section below it when there are assets. The border is a quarter of the screen
        /// height, with its top corners rounded by 15.
        /// </summary>
        private async Task<SfBorder> BuildTrainerBioPanel(TrainerInfo trainerInfo)
        {
            SfBorder sfTrainer = null;

            if (trainerInfo != null)
            {
                Label labelTitle = new Label()
                {
                    Text = "Meet " + trainerInfo.Name,
                    Margin = new Thickness(10, 5, 10, 0),
                    TextColor = Constants.AppColorPrimary,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                };
                // Virtual-coach mode prefers VCoachBio and falls back to Bio when Util.EmptyOrNA
                // says it is blank. For example, an empty VCoachBio shows the regular Bio.
                string bio = trainerInfo.Bio;
                if (this._isShowVirtualCoachBio)
                {
                    bio = trainerInfo.VCoachBio;
                    if (Util.EmptyOrNA(bio))
                    {
                        bio = trainerInfo.Bio;
                    }
                }
                Label labelBio = new Label()
                {
                    Text = bio,
                    Margin = new Thickness(10, 10, 10, 0),
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                };

                StackLayout stackLayout = new StackLayout();

                stackLayout.Children.Add(labelTitle);
                if (this._isShowVirtualCoachBio)
                {
                    stackLayout.Children.Add(labelBio);
                }
                else if (!this._isShowVirtualCoachBio)
                {
                    // May return null when the trainer has no assets; the bio then has no chip
                    // section.
                    CustomShadowFrame frameTrainerChips = await BuildTrainerChipSection(trainerInfo);
                    ScrollView scrollViewMain = new ScrollView()
                    {
                        Content = labelBio,
                        Orientation = ScrollOrientation.Vertical,
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    // The bio scroll height is set per platform: 150 on Android and 250 on iOS.
                    // Any other platform leaves it unset.
                    if (AppDevice.IsAndroid)
                    {
                        scrollViewMain.HeightRequest = 150;
                    }
                    else if (AppDevice.IsiOS)
                    {
                        scrollViewMain.HeightRequest = 250;
                    }
                    stackLayout.Children.Add(scrollViewMain);
                    if (frameTrainerChips != null) stackLayout.Children.Add(frameTrainerChips);
                }

                sfTrainer = new SfBorder()
                {
                    Padding = 0,
                    HasShadow = false,
                    Margin = new Thickness(0, 10, 0, -20),
                    CornerRadius = new Thickness(15, 15, 0, 0),
                    WidthRequest = HoldMe.At.ScreenWidth,
                    HeightRequest = HoldMe.At.ScreenHeight / 4,
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.White,
                    Content = stackLayout
                };
            }
            return sfTrainer;
        }

        /// <summary>
        /// Each section flag on the trainer triggers a separate, sequential fetch of that trainer's
        /// assets for one section key. The results are merged in a fixed order: HomeUser, TVPs,
        /// CoachTrainer, then REV_HomeUser. If the merged list is empty, the method returns null
        /// and no chip frame is shown. Otherwise it fills the shared chip row and wraps it with a
        /// title and a playlist icon in a grey frame.
        /// </summary>
        private async Task<CustomShadowFrame> BuildTrainerChipSection(TrainerInfo trainerInfo)
        {
            CustomShadowFrame frameParent = null;
            List<AssetInfo> aiListHomeUser = null;
            List<AssetInfo> aiListTVP = null;
            List<AssetInfo> aiListCoachTrainer = null;
            List<AssetInfo> aiListREVHomeUser = null;

            List<IDInfo> filterTagNames = new List<IDInfo>();
            List<IDInfo> filterTagNamesHomeUser = null;
            List<IDInfo> filterTagNamesTVP = null;
            List<IDInfo> filterTagNamesCoachTrainer = null;

            if (trainerInfo != null)
            {
                List<AssetInfo> aiList = new List<AssetInfo>();

                string trainerID = trainerInfo.ID;
                // The section keys ("HomeUser", "TVPs", "CoachTrainer", "REV_HomeUser") are passed
                // as fixed strings, so they must match the keys the data layer uses.
                if (trainerInfo.IsInSectionHomeUser)
                {
                    aiListHomeUser = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "HomeUser");
                    filterTagNamesHomeUser = await DoGetFilterTagNamesByTrainer(trainerID, "HomeUser");
                }
                if (trainerInfo.IsInSectionTVP)
                {
                    aiListTVP = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "TVPs");
                    filterTagNamesTVP = await DoGetFilterTagNamesByTrainer(trainerID, "TVPs");
                }
                if (trainerInfo.IsInSectionCoachTrainer)
                {
                    aiListCoachTrainer = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "CoachTrainer");
                    filterTagNamesCoachTrainer = await DoGetFilterTagNamesByTrainer(trainerID, "CoachTrainer");
                }
                if (trainerInfo.IsInSectionREVHomeUser)
                {
                    aiListREVHomeUser = await HoldMe.At.GetAssetsByTrainerAsync(trainerID, "REV_HomeUser");
                    await DoGetFilterTagNamesByTrainer(trainerID, "REV_HomeUser");
                }

                // Null or empty section results are skipped, so a trainer with no section flags
                // set ends up with an empty aiList.
                if (aiListHomeUser != null)
                {
                    if (aiListHomeUser.Count > 0)
                    {
                        aiList.AddRange(aiListHomeUser);
                    }
                }
                if (aiListTVP != null)
                {
                    if (aiListTVP.Count > 0)
                    {
                        aiList.AddRange(aiListTVP);
                    }
                }
                if (aiListCoachTrainer != null)
                {
                    if (aiListCoachTrainer.Count > 0)
                    {
                        aiList.AddRange(aiListCoachTrainer);
                    }
                }
                if (filterTagNamesHomeUser != null)
                {
                    if (filterTagNamesHomeUser.Count > 0)
                    {
                        filterTagNames.AddRange(filterTagNamesHomeUser);
                    }
                }
                if (filterTagNamesTVP != null)
                {
                    if (filterTagNamesTVP.Count > 0)
                    {
                        filterTagNames.AddRange(filterTagNamesTVP);
                    }
                }
                if (filterTagNamesCoachTrainer != null)
                {
                    if (filterTagNamesCoachTrainer.Count > 0)
                    {
                        filterTagNames.AddRange(filterTagNamesCoachTrainer);
                    }
                }
                // REV_HomeUser assets are appended last. Because de-duplication keeps the first
                // copy of each VideoID, a video that is also in an earlier section keeps that
                // earlier section's entry.
                if (aiListREVHomeUser != null)
                {
                    if (aiListREVHomeUser.Count > 0)
                    {
                        aiList.AddRange(aiListREVHomeUser);
                    }
                }

                if (aiList != null)
                {
                    if (aiList.Count > 0)
                    {
                        string sectionTitle = trainerInfo.Name;
                        // The row is reused across builds and cleared below. A fresh ScrollView is
                        // made each time to host it.
                        if (_stackContentTrainer == null)
                        {
                            _stackContentTrainer = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                Padding = 5,
                                Spacing = 10,
                            };
                        }

                        this._stackContentTrainer.Children.Clear();
                        ScrollView scrollViewTrainer = new ScrollView()
                        {
                            Margin = 0,
                            Orientation = ScrollOrientation.Horizontal,
                            Content = _stackContentTrainer
                        };

                        // Keeps the first asset for each VideoID, in first-seen order. For
                        // example, VideoIDs [A, B, A, C] give three assets: the first A, then B,
                        // then C. FirstOrDefault rescans aiList for each distinct ID.
                        _trainerDistinctAssetInfoList = aiList.Select(c => c.VideoID).Distinct().Select(c => aiList.FirstOrDefault(r => r.VideoID == c)).ToList();

                        List<AssetInfo> distinctList = _trainerDistinctAssetInfoList;

                        List<AssetInfo> aiListToBuild = new List<AssetInfo>();

                        // The sequenced pass only runs when the first distinct asset has a
                        // Sequence from 1 to 99. For example, if the first asset has Sequence 0
                        // and there are 8 distinct assets, neither this pass nor the MORE chip
                        // runs, and the row stays empty.
                        if ((distinctList[0].Sequence > 0) && (distinctList[0].Sequence < 100))
                        {
                            // DO PE5, SEQUENCED chips FIRST, for HomeUser, Coach & Trainer, TVP chips
                            await BuildSequencedChips(distinctList, _stackContentTrainer);
                        }
                        // With more than ten distinct assets, an ellipsis and a MORE chip are
                        // added after the sequenced chips. Tapping the MORE chip lists every
                        // distinct asset by RowID.
                        if (distinctList.Count > _maxInitialChips)
                        {
                            BuildMOREPlaylistChip(sectionTitle, _stackContentTrainer, aiListToBuild, distinctList);
                        }

                        // The icon's Tag supplies the playlist title, taken from the first merged
                        // asset's category name. Its Tag2 supplies the whole distinct list.
                        // OnSectionImagePlaylistTapped_ShowSectionPlaylist reads both.
                        ImageEx mainPlaylistIcon = MakePlaylistImage("outline_dynamic_feed_black_18pt.png");
                        mainPlaylistIcon.Tag = new PlaylistHeaderInfo()
                        {
                            Title = aiList[0].CategoryName
                        };
                        mainPlaylistIcon.Tag2 = _trainerDistinctAssetInfoList;
                        TapGestureRecognizer tapIconPlaylist = new TapGestureRecognizer();
                        tapIconPlaylist.NumberOfTapsRequired = 1;
                        tapIconPlaylist.Tapped += OnSectionImagePlaylistGestureReconizer_Tapped;
                        mainPlaylistIcon.GestureRecognizers.Add(tapIconPlaylist);

                        // Place title and playlist icon on same line, wt IconPlaylist aligned to the
                        // right of the screen
                        ColumnDefinitionCollection columns = new ColumnDefinitionCollection();
                        // The 8:2 star split gives the title 80% of the width and the icon 20%,
                        // which keeps the icon at the right.
                        columns.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                        columns.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                        Grid gridSectionTitle = new Grid
                        {
                            ColumnSpacing = 0,
                            ColumnDefinitions = columns
                        };

                        gridSectionTitle.Children.Add(MakeLabel(sectionTitle), 0, 0);
                        gridSectionTitle.Children.Add(mainPlaylistIcon, 1, 0);

                        // The 12:40 star rows give the title row about 23% of the height and the
                        // chip row about 77%, after the row spacing and margins are taken out.
                        RowDefinitionCollection rows = new RowDefinitionCollection()
                            {
                                new RowDefinition{ Height = new GridLength(12d, GridUnitType.Star)},
                                new RowDefinition{ Height = new GridLength(40d, GridUnitType.Star)}
                            };
                        Grid gridContentMain = new Grid
                        {
                            RowSpacing = 2,
                            Margin = new Thickness(0, 0, 0, 10),
                            RowDefinitions = rows
                        };

                        gridContentMain.Children.Add(gridSectionTitle, 0, 0);
                        gridContentMain.Children.Add(scrollViewTrainer,0, 1);

                        // The shared frame defaults are overridden here to make a shorter,
                        // 180-unit grey panel that sits below the bio text.
                        frameParent = MakeFrame();
                        frameParent.Margin = new Thickness(-2, 10, 0, 0);
                        frameParent.HeightRequest = 180;
                        frameParent.BackgroundColor = Color.FromHex("#F1F3F3");
                        frameParent.Content = gridContentMain;
                    }
                }
            }
            return frameParent;
        }

        /// <summary>
        /// Works through Sequence values 1 to 10. For each value, it takes every asset with that
        /// Sequence and adds one chip per group. It then tops the row up toward ten chips with
        /// assets whose Sequence is above 10 or equal to 99. The return value is the number of
        /// chips counted. A group counts as one chip even when it yields several.
        /// </summary>
        private async Task<int> BuildSequencedChips(List<AssetInfo> aiList, StackLayout stackLayout)
        {
            int chipCount = 0;
            if ((aiList != null) && (stackLayout != null))
            {
                AssetInfo ai;
                List<AssetInfo> aiListToBuild = new List<AssetInfo>();
                List<AssetInfo> listCatNameID = null;
                PlaylistHeaderInfo playlistHeaderInfo = null;
                CategoryNameIDInfo categoryNameIDInfo = null;

                for (int i = 1; i <= this._maxInitialChips; i++)
                {
                    aiListToBuild.Clear();
                    listCatNameID = aiList.FindAll(asset => asset.Sequence == i);
                    if (listCatNameID != null)
                    {
                        if (listCatNameID.Count > 0)
                        {
                            playlistHeaderInfo = null;
                            // One database lookup per Sequence value that has assets. Only an
                            // active category turns the group into a single playlist chip.
                            categoryNameIDInfo = await AppDB.Instance.GetCategoryNameIDInfoAsync(listCatNameID[0].CategoryNameID);
                            if ((categoryNameIDInfo != null) && (categoryNameIDInfo.IsActive))
                            {
                                // The synthetic chip takes its title and description from the
                                // category and its images from the group's first asset. It carries
                                // no VideoID, so the chip tap falls through to the playlist in
                                // Tag2.
                                ai = new AssetInfo()
                                {
                                    Title = categoryNameIDInfo.CategoryName,
                                    Description = categoryNameIDInfo.PlaylistDescription,
                                    ImageName = listCatNameID[0].ImageName,
                                    ImageUrl = listCatNameID[0].ImageUrl,
                                    XImageUrl = listCatNameID[0].XImageUrl,
                                };

                                playlistHeaderInfo = new PlaylistHeaderInfo()
                                {
                                    Title = categoryNameIDInfo.CategoryName,
                                    PlaylistDescription = categoryNameIDInfo.PlaylistDescription
                                };
                                chipCount++;
                                aiListToBuild.Add(ai);
                                // Builds the one category chip and passes the group itself as its
                                // playlist. Tapping it therefore lists the group ordered by
                                // PlaylistSequence, under this header.
                                BuildChips(aiListToBuild, stackLayout, listCatNameID, playlistHeaderInfo);
                            }
                            else
                            {
                                // With a missing or inactive category, every asset in the group
                                // becomes its own chip, but chipCount rises by only one. For
                                // example, four assets with Sequence 3 give four chips and a count
                                // of 1.
                                chipCount++;
                                BuildChips(listCatNameID, stackLayout);
                            }
                        }
                    }
                }

                // FLUFF IN more chips from the same section. Check if total < maxInitial chips is 10
                if ((chipCount <= this._maxInitialChips) && (chipCount < aiList.Count))
                {
                    if ((this._maxInitialChips - chipCount) > 0)
                    {
                        // Proceed fluff in ...
                        aiListToBuild.Clear();
                        foreach (AssetInfo c in aiList)
                        {
                            if (chipCount >= this._maxInitialChips)
                            {
                                break;
                            }
                            if (c != null)
                            {
                                if ((c.Sequence > _maxInitialChips) || (c.Sequence == 99))
                                {
                                    aiListToBuild.Add(c);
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
            }
            return chipCount;
        }

        /// <summary>
        /// BuildCardViewChips turns the assets into card chips 100 units high, handing each one the
        /// optional playlist and header. Each chip's play button and card frame get their handlers.
        /// Only the frames, spaced 10 units apart on the left, are added to the row. Chips without
        /// a frame are skipped, and a null or empty list adds nothing.
        /// </summary>
        private void BuildChips(List<AssetInfo> aiList, StackLayout stackContent, List<AssetInfo> assetInfoPlaylist = null, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null)
            {
                if (aiList.Count > 0)
                {
                    BuildCardViewChips cardViewChipsSection = new BuildCardViewChips(aiList, chipHeight: 100, assetInfoPlaylist, playlistHeaderInfo);
                    if (cardViewChipsSection != null)
                    {
                        List<CardViewChip> cardViewCollection = cardViewChipsSection.CardViewCollection;
                        if (cardViewCollection != null)
                        {
                            var chipMargin = new Thickness(10, 0, 0, 0);
                            foreach (CardViewChip cardViewParent in cardViewCollection)
                            {
                                if (cardViewParent != null)
                                {
                                    if (cardViewParent.PlayButton != null)
                                    {
                                        cardViewParent.PlayButton.Clicked += OnChipPlayButton_Clicked;
                                    }
                                    CardViewFrame frame = cardViewParent.CardFrame;
                                    if (frame != null)
                                    {
                                        // Must use TapGestureRecognizer on Android
                                        TapGestureRecognizer tapFrameAssetInfoPlaylist = new TapGestureRecognizer();
                                        tapFrameAssetInfoPlaylist.NumberOfTapsRequired = 1;
                                        tapFrameAssetInfoPlaylist.Tapped += OnChipGestureReconizer_Tapped;
                                        frame.GestureRecognizers.Add(tapFrameAssetInfoPlaylist);
                                        frame.Margin = chipMargin;
                                        stackContent.Children.Add(frame);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a three-dot ellipsis and then a single MORE chip, whose playlist is the full
        /// distinct list. The chip's title is TitleMore followed by "...", which is the exact text
        /// OnChipTapped_ShowDetailsOrPlaylist compares against to treat a tap as the MORE chip. The
        /// header defaults to the section title, and an empty colour falls back to black.
        /// </summary>
        private void BuildMOREPlaylistChip(string title, StackLayout stackLayout, List<AssetInfo> aiListToBuild, List<AssetInfo> distinctList, PlaylistHeaderInfo playlistHeaderInfo = null, string ellipsisColor = "black")
        {
            if ((aiListToBuild != null) && (stackLayout != null))
            {
                AssetInfo ai = new AssetInfo()
                {
                    Title = AppResources.TitleMore + "...",       // 3 dots, ends it
                    ImageName = "pp_home_gettingstarted", // images are dynamically embedded
                    ImageUrl = "pp_home_gettingstarted.png",
                    XImageUrl = "pp_home_gettingstarted_x.png"
                };

                if (playlistHeaderInfo == null)
                {
                    playlistHeaderInfo = new PlaylistHeaderInfo()
                    {
                        Title = title
                    };
                }

                if (string.IsNullOrEmpty(ellipsisColor))
                {
                    ellipsisColor = "black";
                }

                stackLayout.Children.Add(BuildEllipsis(ellipsisColor));

                List<AssetInfo> listMore = new List<AssetInfo>() { ai };
                BuildChips(listMore, stackLayout, distinctList, playlistHeaderInfo);

                listMore.Clear();
                listMore = null;
            }
        }

        /// <summary>
        /// Builds three dot images side by side from embedded resources, in white or black. Any
        /// other colour string leaves all three images without a Source.
        /// </summary>
        private StackLayout BuildEllipsis(string ellipsisColor)
        {
            ImageEx imgDot1 = new ImageEx();
            ImageEx imgDot2 = new ImageEx();
            ImageEx imgDot3 = new ImageEx();

            string resourcePrefix = "CylaRen.Images.";
            if (Util.IsSameStringIgnoreCase(ellipsisColor, "white"))
            {
                imgDot1.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
                imgDot2.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
                imgDot3.Source = ImageSource.FromResource(resourcePrefix + "dotwhite_24dp.png");
            }
            else if (Util.IsSameStringIgnoreCase(ellipsisColor, "black"))
            {
                imgDot1.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
                imgDot2.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
                imgDot3.Source = ImageSource.FromResource(resourcePrefix + "dotblack_24dp.png");
            }

            StackLayout stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            stackLayout.Children.Add(imgDot1);
            stackLayout.Children.Add(imgDot2);
            stackLayout.Children.Add(imgDot3);

            return stackLayout;
        }
        #endregion trainer chips section

        #region method implementations
        /// <summary>
        /// Runs the action named by the tapped icon's TagString. A null trainer or an unknown
        /// action does nothing, and the result is true in every case. For like and unlike, the icon
        /// flips at once, before the server update is awaited, and analytics are logged afterwards.
        /// </summary>
        private async Task<bool> DoWhatOnSocialImage(string task, TrainerInfo trainerInfo)
        {
            bool isDone = true;
            if (trainerInfo != null)
            {
                switch (task)
                {
                    case "_ShareInstr_":
                        // Opens the platform share sheet through Xamarin.Essentials, with the
                        // trainer's bio as the shared value and "Trainer " plus the name as the
                        // title.
                        await Share.RequestAsync(new ShareTextRequest()
                        {
                            Uri = trainerInfo.Bio,
                            Title = "Trainer " + trainerInfo.Name
                        });
                        await AnalyticsAppTrackingAsync("OnTrainerBio_Share", "Trainers", "TrainerBio", "TrainerBioShareIcon", "Share", "Share", trainerInfo.ID, trainerInfo.Name);
                        break;
                    case "_LikeInstr_":
                        ToggleLikeTrainerImage(true);
                        await UpdateLikeOrUnlikeTrainerAsync(true, trainerInfo);
                        await AnalyticsAppTrackingAsync("OnTrainerBio_LikeTrainer", "Trainers", "TrainerBio", "TrainerBioLikeTrainerIcon", "LikeTrainer", "LikeTrainer", trainerInfo.ID, trainerInfo.Name);
                        break;
                    case "_UnLikeInstr_":
                        ToggleLikeTrainerImage(false);
                        await UpdateLikeOrUnlikeTrainerAsync(false, trainerInfo);
                        await AnalyticsAppTrackingAsync("OnTrainerBio_UnLikeTrainer", "Trainers", "TrainerBio", "TrainerBioUnLikeTrainerIcon", "UnLikeTrainer", "UnLikeTrainer", trainerInfo.ID, trainerInfo.Name);
                        break;
                }
            }
            return isDone;
        }

        /// <summary>
        /// Sends the user's like or unlike choice for this trainer, using the stored user ID as
        /// UserEmail. HoldMe.At's cached record is only updated when the REST call reports success.
        /// A null trainer returns false without any call.
        /// </summary>
        private async Task<bool> UpdateLikeOrUnlikeTrainerAsync(bool likeTrainer, TrainerInfo trainerInfo)
        {
            bool isDone = false;
            if (trainerInfo != null)
            {
                UserTrainerInfo uiInfo = new UserTrainerInfo()
                {
                    UserEmail = LocalPref.GetUserID(),
                    LikeTrainer = likeTrainer,
                    TrainerID = trainerInfo.ID,
                    TrainerName = trainerInfo.Name
                };
                isDone = await RestApi.Instance.UpdateLikeOrUnlikeTrainerAsync(uiInfo);
                if (isDone)
                {
                    HoldMe.At.SetUserTrainerInfo(uiInfo);
                }
            }
            return isDone;
        }

        /// <summary>
        /// Restores the heart icon from the user's saved preference. A user ID that is empty or NA
        /// leaves the default not-liked icon. A non-null collection, either cached or fetched, is
        /// needed before the per-trainer lookup. That lookup tries HoldMe.At's cache first and then
        /// the REST API. If no record is found, the icon stays as it is, and the method returns
        /// true in every case.
        /// </summary>
        private async Task<bool> InitLikeTrainerImage(string trainerID)
        {
            string userEmail = LocalPref.GetUserID();
            if (Util.NotEmptyNotNA(userEmail))  // Can be fetched from online or can have been stored in LocalPref (after successful online registration)
            {
                List<UserTrainerInfo> uiInfoList = HoldMe.At.UserTrainerInfoCollection;

                if (uiInfoList == null)
                {
                    uiInfoList = await RestApi.Instance.GetAllUserTrainerInfoByUserIdAsync(userEmail);
                }
                if (uiInfoList != null)
                {
                    if (Util.NotEmptyNotNA(trainerID))
                    {
                        UserTrainerInfo uiTrainerInfo = HoldMe.At.GetUserTrainerInfo(trainerID);
                        if (uiTrainerInfo == null)
                        {
                            uiTrainerInfo = await RestApi.Instance.GetUserTrainerInfoByIDsAsync(userEmail, trainerID);
                        }

                        if (uiTrainerInfo != null)
                        {
                            ToggleLikeTrainerImage(uiTrainerInfo.LikeTrainer);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// When the trainer is liked, the filled heart (_imageUnLike) is shown, so the next tap on
        /// it unlikes. When not liked, the outline heart (_imageLike) is shown, so the next tap
        /// likes. Exactly one of the two is visible after each call.
        /// </summary>
        private void ToggleLikeTrainerImage(bool likeTrainer)
        {
            if (likeTrainer)
            {
                _imageLike.IsVisible = false;
                _imageUnLike.IsVisible = true;
            }
            else
            {
                _imageLike.IsVisible = true;
                _imageUnLike.IsVisible = false;
            }
        }

        #endregion method implementations
    }
}

/*
 * Builds a playlist screen from a list of assets: a header label on top, then one tappable card
 * per asset stacked in the scroll content. The constructor sets the page colours, builds the
 * header from the optional header info, then builds the cards, and last copies the first asset's
 * category and filter tag back into the header info. Each card's play button starts the video, and
 * a tap on the card opens its details page. After either action, an analytics event is sent, and
 * its names get a REV prefix when the product ID matches "REV".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CylaRen;
using CylaRen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CylaRen.Controls;
using CylaRen.Helpers;
using Syncfusion.XForms.Border;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaylistPage : ContentPageBase
    {
        /// <summary>
        /// Product ID that picks the analytics naming. The default here and in the constructor is
        /// "Plate", which takes the non-REV event names.
        /// </summary>
        private string _productID = "Plate";

        /// <summary>
        /// An empty or null asset list leaves a bare coloured page with no title, header or cards.
        /// The back button style defaults to 10, while the details page opened from a card is given
        /// 11.
        /// </summary>
        public PlaylistPage(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null, string productID = "Plate", int backButtonStyle = 10)
        {
            InitializeComponent();
            BackButtonStyle = backButtonStyle;
            _productID = productID;

            this.BackgroundColor = Color.FromHex("#EB0045");
            this.mainFrame.BackgroundColor = Color.FromHex("#F1F3F3");

            // The header and cards are only built when there is at least one asset, so a header
            // passed with an empty list is ignored.
            if (aiList != null && aiList.Count > 0)
            {
                if (playlistHeaderInfo != null)
                {
                    Title = Util.NAToEmpty(playlistHeaderInfo.Title);
                }
                BuildPlaylistHeader(playlistHeaderInfo);
                BuildPlaylist(aiList);
                // This runs after BuildPlaylistHeader, so the "All" default below never appears in
                // this page's header. It changes the caller's header object, which keeps the
                // category, tag and tag name for later use. For example, if the first asset has
                // category 7, the header info's CategoryID becomes 7.
                if (playlistHeaderInfo != null)
                {
                    var ai = aiList[0];
                    playlistHeaderInfo.CategoryID = ai.CategoryID;
                    playlistHeaderInfo.FilterTagID = ai.FilterTagID;
                    if (Util.EmptyOrNA(playlistHeaderInfo.FilterTagName))
                    {
                        playlistHeaderInfo.FilterTagName = "All";
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first one, so the white bar comes back after
            // returning from a video or details page.
            SetNavigationBarColorWhite();
        }

        /// <summary>
        /// Pushes a fresh MainPage, then pops the stack back to its root page.
        /// </summary>
        private async void OnHomeToobarItem_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new MainPage());
            await this.Navigation.PopToRootAsync();
        }


        /// <summary>
        /// The button's Tag holds its AssetInfo. A sender of another type, or a missing or
        /// non-asset tag, does nothing.
        /// </summary>
        private async void OnChipPlayButton_Clicked(object sender, System.EventArgs e)
        {
            ActionButtonIconCircular button = sender as ActionButtonIconCircular;
            if (button != null)
            {
                if (button.Tag != null)
                {
                    AssetInfo assetInfo = button.Tag as AssetInfo;
                    if (assetInfo != null)
                    {
                        await PlayVideoBase(assetInfo, false);

                        // Tracking is awaited after PlayVideoBase completes, so the event is sent
                        // only once playback handling returns.
                        if (IsProductREV)
                        {
                            await AnalyticsAppTrackingAsync("OnPlaylist_REV_PlayVideo", assetInfo.CategoryID, "REV_Playlist", "REV_PlaylistPlayVideoButton", "REV_PlayVideo", "REV_PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                        }
                        else
                        {
                            await AnalyticsAppTrackingAsync("OnPlaylist_PlayVideo", assetInfo.CategoryID, "Playlist", "PlaylistPlayVideoButton", "PlayVideo", "PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles either a circular button or a card frame as sender. A button plays the video
        /// with the same events as the play button. A frame opens the details page for its tagged
        /// asset.
        /// </summary>
        private async void OnChipGestureReconizer_Tapped(object sender, System.EventArgs e)
        {
            ActionButtonIconCircular button = sender as ActionButtonIconCircular;
            if (button != null)
            {
                if (button.Tag != null)
                {
                    AssetInfo assetInfo = button.Tag as AssetInfo;
                    if (assetInfo != null)
                    {
                        await PlayVideoBase(assetInfo, false);

                        if (IsProductREV)
                        {
                            await AnalyticsAppTrackingAsync("OnPlaylist_REV_PlayVideo", assetInfo.CategoryID, "REV_Playlist", "REV_PlaylistPlayVideoButton", "REV_PlayVideo", "REV_PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                        }
                        else
                        {
                            await AnalyticsAppTrackingAsync("OnPlaylist_PlayVideo", assetInfo.CategoryID, "Playlist", "PlaylistPlayVideoButton", "PlayVideo", "PlayVideoButton", assetInfo.VideoID, assetInfo.VideoName);
                        }
                    }
                }
            }
            else
            {
                CardViewFrame frame = sender as CardViewFrame;
                if (frame != null)
                {
                    if (frame.Tag != null)
                    {
                        AssetInfo assetInfo = frame.Tag as AssetInfo;
                        if (assetInfo != null)
                        {
                            // The card branch logs FilterTagID where the play branches log
                            // VideoID.
                            await Navigation.PushAsync(new DetailsPage(assetInfo, null, 11));

                            if (IsProductREV)
                            {
                                await AnalyticsAppTrackingAsync("OnPlaylist_REV_ChipImage", assetInfo.CategoryID, "REV_Playlist", "REV_PlaylistChip", "REV_Details", "REV_Details", assetInfo.FilterTagID, assetInfo.VideoName);
                            }
                            else
                            {
                                await AnalyticsAppTrackingAsync("OnPlaylist_ChipImage", assetInfo.CategoryID, "Playlist", "PlaylistChip", "Details", "Details", assetInfo.FilterTagID, assetInfo.VideoName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses a case-insensitive match, so "rev" or "Rev" also counts as REV.
        /// </summary>
        private bool IsProductREV
        {
            get
            {
                if (Util.IsSameStringIgnoreCase(_productID, "REV"))
                {
                    return true;
                }
                return false;
            }
        }



        /// <summary>
        /// Builds a white, word-wrapping label for header text, with a 5 top and 10 right margin.
        /// </summary>
        private Label MakeLabelTitleDescription(string description)
        {
            return new Label
            {
                Text = description,
                Margin = new Thickness(0, 5, 10, 0),
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.WordWrap,
            };
        }

        

        /// <summary>
        /// Creates the cards through BuildCardViewChips, using a chip height of 120, and adds the
        /// card frames to mainStackContent in list order. The play button handler is wired even for
        /// a chip with no frame, but such a chip is never added to the page.
        /// </summary>
        private void BuildPlaylist(List<AssetInfo> aiList)
        {
            if (aiList != null)
            {
                if (aiList.Count > 0)
                {
                    double frameWidth = HoldMe.At.ScreenWidth - 70;
                    int imageWidthHeight = 120;

                    BuildCardViewChips builder = new BuildCardViewChips(assetInfoList: aiList, chipHeight: imageWidthHeight);
                    if (builder != null)
                    {
                        List<CardViewChip> cardViewCollection = builder.CardViewCollection;
                        if (cardViewCollection != null)
                        {
                            foreach (CardViewChip chip in cardViewCollection)
                            {
                                if (chip != null)
                                {
                                    if (chip.PlayButton != null)
                                    {
                                        // Handlers are added with +=, so each card is wired once,
                                        // at build time. Calling this method again would add
                                        // duplicate cards, each with its own handlers.
                                        chip.PlayButton.Clicked += OnChipPlayButton_Clicked;
                                    }
                                    CardViewFrame cardFrame = chip.CardFrame;
                                    if (cardFrame != null)
                                    {
                                        // A single tap on the card raises
                                        // OnChipGestureReconizer_Tapped with the card as sender,
                                        // which opens the details page.
                                        TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                                        gestureRecognizer.Tapped += OnChipGestureReconizer_Tapped;
                                        cardFrame.GestureRecognizers.Add(gestureRecognizer);

                                        this.mainStackContent.Children.Add(cardFrame);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the header text and then sets margins per platform, based on whether any header
        /// text was found. A null header info leaves the XAML defaults in place.
        /// </summary>
        private void BuildPlaylistHeader(PlaylistHeaderInfo playlistHeaderInfo)
        {
            if (playlistHeaderInfo != null)
            {
                labelHeader.TextColor = Color.White;
                // The description is trimmed before its NA marker is turned into empty text. So a
                // description of only spaces counts as missing, and the code falls back to the tag
                // name.
                labelHeader.Text = Util.NAToEmpty(playlistHeaderInfo.PlaylistDescription.Trim());
                bool havePlaylistHeader = Util.NotEmptyNotNA(playlistHeaderInfo.PlaylistDescription.Trim());

                if (!havePlaylistHeader)
                {
                    // Fallback: the filter tag name is shown in bold and centred, for example
                    // "Rock" when there is no description.
                    if (Util.NotEmptyNotNA(playlistHeaderInfo.FilterTagName))
                    {
                        havePlaylistHeader = true;
                        labelHeader.Text = playlistHeaderInfo.FilterTagName;
                        labelHeader.FontAttributes = FontAttributes.Bold;
                        labelHeader.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    }
                }

                if (havePlaylistHeader)
                {
                    // With a header on Android, the label gets a 55 top margin where iOS gets 5,
                    // and the frame sits 10 lower where iOS uses 5. Platforms that are neither iOS
                    // nor Android keep their XAML margins.
                    if (AppDevice.IsiOS)
                    {
                        labelHeader.Margin = new Thickness(25, 5, 25, 10);
                        this.mainFrame.Margin = new Thickness(0, 5, 0, 0);
                    }
                    else if (AppDevice.IsAndroid)
                    {
                        labelHeader.Margin = new Thickness(25, 55, 25, 10);
                        this.mainFrame.Margin = new Thickness(0, 10, 0, 0);
                    }
                }
                else
                {
                    // Without header text, the label keeps its text, which is empty here. On iOS
                    // the frame margin is set to 0 and the scroll view gets 10 above and below. On
                    // Android the frame is pushed down 40.
                    if (AppDevice.IsiOS)
                    {
                        this.mainFrame.Margin = 0;
                        this.mainScrollView.Margin = new Thickness(0, 10, 0, 10);
                    }
                    else if (AppDevice.IsAndroid)
                    {
                        this.mainFrame.Margin = new Thickness(0, 40, 0, 0);
                    }
                }
            }
        }

        private void BuildPlaylistHeaderChipOverlap_NOTUSED(PlaylistHeaderInfo playlistHeaderInfo)
        {
            if (playlistHeaderInfo != null)
            {
                AbsoluteLayout absLayout = new AbsoluteLayout();
                absLayout.Children.Add(mainFrame);
                frameStackContent.Children.Add(absLayout);

                Label labelHeader = MakeLabelTitleDescription(Util.NAToEmpty(playlistHeaderInfo.PlaylistDescription.Trim()));
                labelHeader.Margin = new Thickness(10, -5, 10, 10);
                labelHeader.TextColor = Color.White;

                SfBorder borderHeader = new SfBorder()
                {
                    Content = labelHeader,
                    Padding = 5,
                    CornerRadius = 10,
                    BorderWidth = 0.5,
                    BorderColor = Color.WhiteSmoke,
                    BackgroundColor = Constants.AppColorPrimary,
                };

                absLayout.Children.Add(borderHeader);

                AbsoluteLayout.SetLayoutBounds(absLayout, new Rectangle(0.5, 0.1, 0.6, 0.4));
                AbsoluteLayout.SetLayoutFlags(absLayout, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(mainFrame, new Rectangle(0.5, 0.5, 1, 1));
                AbsoluteLayout.SetLayoutFlags(mainFrame, AbsoluteLayoutFlags.All);

                bool havePlaylistHeader = Util.NotEmptyNotNA(playlistHeaderInfo.PlaylistDescription);

                if (!havePlaylistHeader)
                {
                    if (Util.NotEmptyNotNA(playlistHeaderInfo.FilterTagName))
                    {
                        havePlaylistHeader = true;
                        labelHeader.Text = playlistHeaderInfo.FilterTagName;
                    }
                }

                if (havePlaylistHeader)
                {
                    absLayout.Margin = new Thickness(0, 10, 0, 0);
                    this.mainScrollView.Margin = new Thickness(0, 30, 0, 10);

                    if (AppDevice.IsiOS)
                    {
                        borderHeader.Margin = new Thickness(35, 0, 35, 0);
                        if (AppDevice.IsIPhone47 || AppDevice.IsIPhone58)
                        {
                            this.mainFrame.Margin = new Thickness(0, 50, 0, 0);
                        }
                        else
                        {
                            this.mainFrame.Margin = new Thickness(0, 30, 0, 0);
                        }
                    }
                    else if (AppDevice.IsAndroid)
                    {
                        this.mainFrame.Margin = new Thickness(0, 85, 0, 0);
                        borderHeader.Margin = new Thickness(35, 50, 35, 0);
                    }
                }
                else
                {
                    borderHeader.BorderColor = Color.Transparent;
                    borderHeader.BackgroundColor = Color.Transparent;
                    if (AppDevice.IsiOS)
                    {
                        absLayout.Margin = new Thickness(0, 25, 0, 0);
                        this.mainScrollView.Margin = new Thickness(0, 10, 0, 10);
                    }
                    else if (AppDevice.IsAndroid)
                    {
                        this.mainFrame.Margin = new Thickness(0, 50, 0, 0);
                    }
                }
            }
        }

    }
}

/*
 * Builds a featured-playlist header card from a list of assets. The top area holds four social
 * logos, a featured chip and a headline taken from the first asset, above a bottom strip with an
 * icon, a subtitle and a start button. The constructor runs Create only for a non-empty list.
 * Create builds anything only when the first asset is non-null and active; otherwise CardFrame,
 * StartButton and the logos stay null, so callers must check them. The asset list is attached to
 * both the frame and the start button, and the playlist info to the frame.
 */
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Models;
using System;
using System.Collections.Generic;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Views
{
    public class CardViewHeader
    {
        /// <summary>
        /// Outermost view of the card, and null unless Create found an active first asset.
        /// </summary>
        public CardViewFrame CardFrame { get; private set; }
        public SfBorderEx HeaderBorderArea { get; private set; }
        /// <summary>
        /// Built with the whole asset list in its Tag, so the assets to start can be read back from
        /// the button itself.
        /// </summary>
        public CardViewChipButton StartButton { get; set; }
        /// <summary>
        /// The logo images are exposed as properties but are only assigned when a card is actually
        /// built.
        /// </summary>
        public ImageEx FacebookLogo { get; set; }
        public ImageEx TwitterLogo { get; set; }
        public ImageEx InstagramLogo { get; set; }
        public ImageEx YoutubeLogo { get; set; }

        // Helpers

        private ImageEx MakeImageLogo(ImageSource imageSource)
        {
            // AspectFit scales each logo to fit its narrow grid column without cropping or
            // distortion.
            return new ImageEx() { Source = imageSource, Aspect = Aspect.AspectFit };
        }

        /// <summary>
        /// playlistHeaderInfo is optional; when it is given, its CategoryID is overwritten with the
        /// first asset's category.
        /// </summary>
        public CardViewHeader(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null && aiList.Count > 0)
            {
                Create(aiList, playlistHeaderInfo);
            }
        }


        /// <summary>
        /// Only aiList[0] decides whether a card is built and supplies the headline and category;
        /// the rest of the list is just carried along in the tags. Returns CardFrame, which is null
        /// when nothing was built.
        /// </summary>
        private CardViewFrame Create(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo)
        {
            if (aiList != null && aiList.Count > 0)
            {
                var firstAsset = aiList[0];
                if (firstAsset != null && firstAsset.IsActive)
                {
                    if (playlistHeaderInfo != null)
                    {
                        // This mutates the caller's object, so the new category is visible to
                        // anyone holding it, including readers of the frame's Tag3.
                        playlistHeaderInfo.CategoryID = firstAsset.CategoryID;
                    }

                    // Embedded resource IDs are the default namespace plus folder plus file name,
                    // so the names below must match files under the Images folder.
                    var resourcePrefix = "CylaRen.Images.";

                    // Social Logos
                    FacebookLogo = MakeImageLogo(ImageSource.FromResource(resourcePrefix + "facebook_social_logo_2_60x.png"));
                    TwitterLogo = MakeImageLogo(ImageSource.FromResource(resourcePrefix + "twitter_social_logo_2_60x.png"));
                    InstagramLogo = MakeImageLogo(ImageSource.FromResource(resourcePrefix + "instagram_social_logo_2_60x.png"));
                    YoutubeLogo = MakeImageLogo(ImageSource.FromResource(resourcePrefix + "youtube_social_logo_2_60x.png"));

                    // The star widths total 9.4. The empty first column takes 7/9.4, about 74% of
                    // the width left after spacing, which pushes the four logos (about 6.4% each)
                    // to the right edge.
                    var logoGridColumnDefs = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star)}
                        };
                    var logoGrid = new Grid
                    {
                        ColumnSpacing = 10,
                        ColumnDefinitions = logoGridColumnDefs
                    };
                    // The logos go in columns 1 to 4 of row 0, and column 0 stays empty as a
                    // spacer.
                    logoGrid.Children.Add(FacebookLogo, 1, 0);
                    logoGrid.Children.Add(TwitterLogo, 2, 0);
                    logoGrid.Children.Add(InstagramLogo, 3, 0);
                    logoGrid.Children.Add(YoutubeLogo, 4, 0);

                    // The chip shows the localized featured title in upper case; it is shown
                    // through a single-item Action-type chip group.
                    SfChip chip = new SfChip()
                    {
                        Text = $"{Localize.AppResources.TitleFeatured.ToUpper()}",
                        TextColor = Color.White,
                        CornerRadius = new Thickness(10),
                        FontSize = 12,
                        FontAttributes = FontAttributes.Bold,
                        BackgroundColor = Color.Gray,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    SfChipGroup chipGroup = new SfChipGroup() { Type = SfChipsType.Action };
                    chipGroup.Items.Add(chip);

                    // The headline comes from the first asset's BgImageText after passing through
                    // Util.NAToEmpty, and wraps by word when it is long.
                    Label mainText = new Label()
                    {
                        Text = Util.NAToEmpty(firstAsset.BgImageText),
                        TextColor = Color.Black,
                        Margin = new Thickness(0),
                        FontSize = 32,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.WordWrap
                    };

                    var topAreaStack = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.Start
                    };
                    // Android gets a smaller headline (26 instead of 32) and a 10-unit right
                    // margin on the logos against 35 on iOS. On any other platform neither branch
                    // runs, and the stack and logo grid keep their default margins.
                    if (AppDevice.IsAndroid)
                    {
                        mainText.FontSize = 26;
                        logoGrid.Margin = new Thickness(0, 0, 10, 30);
                        topAreaStack.Margin = new Thickness(20, 10, 0, 0);
                    }
                    else if (AppDevice.IsiOS)
                    {
                        logoGrid.Margin = new Thickness(0, 0, 35, 30);
                        topAreaStack.Margin = new Thickness(20, 10, 0, 0);
                    }

                    // Children stack top-down in this order: the logo row, then the chip, then the
                    // headline.
                    topAreaStack.Children.Add(logoGrid);
                    topAreaStack.Children.Add(chipGroup);
                    topAreaStack.Children.Add(mainText);

                    // The header takes a quarter of the screen height; with an 800-unit screen
                    // that is 200.
                    double headerWidth = HoldMe.At.ScreenWidth;
                    double headerHeight = HoldMe.At.ScreenHeight / 4;


                    // A transparent, borderless wrapper that fixes the top area's size and applies
                    // the shared card corner radius and margin.
                    var headerBorderArea = new SfBorderEx
                    {
                        Content = topAreaStack,
                        HeightRequest = headerHeight,
                        WidthRequest = headerWidth,
                        BorderWidth = 0,
                        BorderColor = Color.Transparent,
                        BackgroundColor = Color.Transparent,
                        CornerRadius = HoldMe.At.CornerRadius_CardViewControl,
                        Margin = HoldMe.At.Margin_CardViewControl
                    };

                    // Fixed height of the bottom strip, used both for its row definition and for
                    // the frame's total height.
                    int botHeight = 65;
                    Color botBgColor = Color.WhiteSmoke;
                    
                    Label lblSub = new Label() { Text = $"{Localize.AppResources.Title21DayGuideAllLevels}", TextColor = Color.Gray, FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap };
                    ImageEx iconSub = new ImageEx(ImageSource.FromFile("outline_dynamic_feed_black_24pt.png")) { Aspect = Aspect.AspectFit, Margin = new Thickness(10, 0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
                    // The label is the localized start text in upper case; zero padding and a
                    // 20-unit height request keep the button compact inside the 65-unit strip.
                    StartButton = new CardViewChipButton(Localize.AppResources.Start.ToUpper())
                    {
                        Tag = aiList,
                        HeightRequest = 20,
                        HorizontalOptions = LayoutOptions.Center,
                        Padding = new Thickness(0),
                        Margin = new Thickness(15, 15, 10, 15)
                    };

                    // A 1:6:3 star split gives the icon 10%, the subtitle 60% and the button 30%
                    // of the strip width.
                    var botGridColumnDefs = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)}
                        };
                    var botGrid = new Grid
                    {
                        ColumnSpacing = 0,
                        ColumnDefinitions = botGridColumnDefs,
                        BackgroundColor = botBgColor
                    };
                    botGrid.Children.Add(iconSub, 0, 0);
                    // This overload takes left, right, top and bottom with exclusive ends, so the
                    // label occupies column 1 only, in row 0.
                    botGrid.Children.Add(lblSub, 1, 2, 0, 1);
                    botGrid.Children.Add(StartButton, 2, 0);

                    // Both rows are absolute, so the grid's content height matches the frame's
                    // HeightRequest.
                    var containerGridRowDefs = new RowDefinitionCollection()
                        {
                            new RowDefinition { Height = new GridLength(headerHeight, GridUnitType.Absolute)},
                            new RowDefinition { Height = new GridLength(botHeight, GridUnitType.Absolute)}
                        };
                    var containerGrid = new Grid
                    {
                        RowSpacing = 4,
                        Margin = new Thickness(0, 0, 0, 10),
                        RowDefinitions = containerGridRowDefs
                    };

                    containerGrid.Children.Add(headerBorderArea, 0, 0);
                    containerGrid.Children.Add(botGrid, 0, 1);

                    // HeightRequest adds the two rows plus the 4-unit RowSpacing: 200 + 65 + 4 =
                    // 269 on an 800-unit screen. Margin, corner radius, border and colours
                    // override CardViewFrame's defaults, while its padding and screen-wide width
                    // request stay in effect.
                    CardFrame = new CardViewFrame
                    {
                        Tag = aiList,
                        Tag3 = playlistHeaderInfo,
                        Content = containerGrid,
                        Margin = new Thickness(0),
                        CornerRadius = 0,
                        BorderWidth = 0,
                        BorderColor = Color.Transparent, 
                        BackgroundColor = Color.Transparent,
                        HeightRequest = headerHeight + botHeight + 4
                    };
                }
            }

            return CardFrame;
        }
    }
}

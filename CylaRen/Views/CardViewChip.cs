/*
 * Builds card-style views for assets. Each active AssetInfo becomes a frame holding a grid with a
 * rounded image on the left, then title, level and duration text, and either a playlist icon or a
 * play button in the bottom-right cell. CardViewChip builds its card in the constructor and keeps
 * the card in CardFrame and the button in PlayButton, so callers can reach them afterwards.
 * MakeDefaultCard builds a simpler text card from an embedded resource image. BuildCardViewChips
 * turns a list of assets into chips and skips inactive ones.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Models;
using Syncfusion.XForms.Border;
using Xamarin.Essentials;
using Xamarin.Forms;
using static CylaRen.Helpers.Constants;

namespace CylaRen.Views
{
    public class CardViewChip
    {
        /// <summary>
        /// Stays null when the asset passed in is null or inactive, so callers must check it before
        /// use.
        /// </summary>
        public CardViewFrame CardFrame { get; private set; }
        /// <summary>
        /// Created for every active asset, even when it is not added to the grid (a playlist is
        /// given or there is no video URL), so a non-null value does not mean the button is shown.
        /// </summary>
        public ActionButtonIconCircular PlayButton { get; set; }

        /// <summary>
        /// Leaves CardFrame null until MakeDefaultCard is called.
        /// </summary>
        public CardViewChip()
        {
        }

        public CardViewChip(
            AssetInfo assetInfo,
            int chipHeight = 100,
            List<AssetInfo> assetInfoPlaylist = null,
            PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            // The returned frame is discarded here; the result is read from CardFrame.
            Create(assetInfo, chipHeight, assetInfoPlaylist, playlistHeaderInfo);
        }

        private CardViewFrame Create(
            AssetInfo assetInfo,
            int chipHeight,
            List<AssetInfo> assetInfoPlaylist,
            PlaylistHeaderInfo playlistHeaderInfo)
        {
            // A null or inactive asset builds nothing, and the method returns CardFrame unchanged.
            if (assetInfo != null && assetInfo.IsActive)
            {
                // The fallback is written back into the asset object itself, so anything else
                // holding the same AssetInfo now sees the placeholder name.
                if (assetInfo.XImageUrl.EmptyOrNA())
                {
                    assetInfo.XImageUrl = "pp_home_gettingstarted_x.png";
                }

                // Tag carries the asset to handlers. A failed load is retried once after 250 ms
                // and then shows the same fallback image; successful loads stay cached for a year.
                CachedImageEx navImage = new CachedImageEx
                {
                    Tag = assetInfo,
                    RetryCount = 1,
                    RetryDelay = 250,
                    BitmapOptimizations = false,
                    DownsampleToViewSize = true,
                    
                    CacheDuration = TimeSpan.FromDays(365),
                    ErrorPlaceholder = "pp_home_gettingstarted_x.png",

                    Source = assetInfo.XImageUrl
                };

                // The border below takes this width of 120 at creation. The tablet branch later
                // changes only the grid column, so the border keeps the 120 request.
                int navImageWidth = 120; // the amount of px on the screen for the card's image width
                int navImageHeight = chipHeight;

                SfBorder navImageBorder = new SfBorder
                {
                    WidthRequest = navImageWidth,
                    HeightRequest = navImageHeight,
                    BorderWidth = 0,
                    BorderColor = Color.Transparent,
                    CornerRadius = HoldMe.At.CornerRadius_CardViewControlSmall,
                    Margin = 0,
                    Content = navImage
                };

                Label titleLabel = new Label
                {
                    Text = assetInfo.Title.NAToEmpty(),
                    TextColor = Color.Black,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = HoldMe.At.Thickness_3
                };

                Label level = new Label
                {
                    Text = assetInfo.ExLevel.NAToEmpty(),
                    TextColor = Color.Gray,
                    FontSize = 12,
                    Margin = HoldMe.At.Thickness_4
                };

                Label duration = new Label
                {
                    Text = assetInfo.Duration.NAToEmpty(),
                    TextColor = Color.Gray,
                    FontSize = 12,
                    Margin = HoldMe.At.Thickness_3
                };

                PlayButton = new ActionButtonIconCircular("baseline_play_arrow_white_36pt.png", PPImageAlignment.Center)
                {
                    Tag = assetInfo,
                };

                var playlistImage = new ImageEx("outline_dynamic_feed_black_24pt.png")
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                #region build grid and put info together

                // Row heights are in the ratio 4:2:4. Title, level and duration each get one row,
                // with the level row being the narrow one.
                RowDefinitionCollection rowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(4, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(4, GridUnitType.Star)}
                };
                // Column widths are 3:5.6:1.4, which total 10. On a 350-wide grid this gives about
                // 105 for the image, 196 for the text and 49 for the icon cell.
                ColumnDefinitionCollection columnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5.6, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1.4, GridUnitType.Star)}
                };

                // On tablets the image column is fixed at 100. The two remaining star columns then
                // split the rest 80% / 20%.
                if (AppDevice.IsTablet)
                {
                    navImageWidth = 100;
                    columnDefinitions[0].Width = new GridLength(navImageWidth, GridUnitType.Absolute);
                }

                Grid grid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0, 0, 10, -10),
                    RowDefinitions = rowDefinitions,
                    ColumnDefinitions = columnDefinitions
                };
                // Arguments are left, right, top, bottom. The image fills column 0 across all
                // three rows, while the title and level each span columns 1 and 2 of their own
                // row.
                grid.Children.Add(navImageBorder, 0, 1, 0, 3);
                grid.Children.Add(titleLabel, 1, 3, 0, 1);
                grid.Children.Add(level, 1, 3, 1, 2);
                // The two-argument form is (column, row): duration sits only in column 1 of the
                // last row, leaving column 2 free for the icon.
                grid.Children.Add(duration, 1, 2);

                // A playlist takes precedence over the play button. With no playlist and no usable
                // video URL, the bottom-right cell stays empty.
                if (assetInfoPlaylist != null)
                {
                    grid.Children.Add(playlistImage, 2, 2);
                }
                else if (assetInfo.VideoUrl.NotEmptyNotNA())
                {
                    grid.Children.Add(PlayButton, 2, 2);
                }

                #endregion

                // The card is the screen width minus 70, capped at 350. For example, 390 gives
                // 320, while 500 gives 430, which is cut to 350.
                var cardWidth = HoldMe.At.ScreenWidth - 60 - 10;
                if (cardWidth >= 350)
                {
                    cardWidth = 350;
                }

                // Tag, Tag2 and Tag3 carry the asset, the playlist and the header, so handlers on
                // the frame can recover them.
                CardFrame = new CardViewFrame()
                {
                    Content = grid,
                    Tag = assetInfo,
                    Tag2 = assetInfoPlaylist,
                    Tag3 = playlistHeaderInfo,
                    HeightRequest = chipHeight,
                    WidthRequest = cardWidth
                };
            }

            return CardFrame;
        }



        /// <summary>
        /// Builds a text-only card and overwrites CardFrame, replacing any card built earlier on
        /// this instance. It sets no tags and adds no play button.
        /// </summary>
        public CardViewFrame MakeDefaultCard(
            string imageName,
            string title,
            string description = "NA",
            int chipHeight = 100)
        {
            Label titleLabel = new Label
            {
                Text = title.NAToEmpty(),
                TextColor = Color.Black,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = HoldMe.At.Thickness_3
            };

            Label descriptionLabel = new Label
            {
                Text = description.NAToEmpty(),
                TextColor = Color.Black,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = HoldMe.At.Thickness_4
            };

            #region build grid and put info together

            // Row heights are 4:5:1. The title takes the top row and the description the middle
            // row; the bottom row is left empty.
            RowDefinitionCollection rowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(4, GridUnitType.Star)},
                new RowDefinition {Height = new GridLength(5, GridUnitType.Star)},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
            };
            ColumnDefinitionCollection columnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(5.6, GridUnitType.Star)}
            };

            Grid grid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 10, -10),
                RowDefinitions = rowDefinitions,
                ColumnDefinitions = columnDefinitions
            };

            // Empty or NA names fall back to the getting-started image.
            if (imageName.EmptyOrNA())
            {
                imageName = "pp_home_gettingstarted_x";
            }

            // The resource name is built as "CylaRen.Images." + name + ".png", so imageName must
            // be passed without its extension.
            CachedImageEx navImage = new CachedImageEx
            {
                RetryCount = 1,
                RetryDelay = 250,
                BitmapOptimizations = false,
                DownsampleToViewSize = true,
                
                CacheDuration = TimeSpan.FromDays(365),
                ErrorPlaceholder = "CylaRen.Images.Views.pp_home_gettingstarted_x.png",

                Source = ImageSource.FromResource("CylaRen.Images." + imageName + ".png")
            };

            int navImageWidth = 120; // the amount of px on the screen for the card's image width
            int navImageHeight = chipHeight;

            SfBorder navImageBorder = new SfBorder
            {
                Margin = 0,
                Content = navImage,
                WidthRequest = navImageWidth,
                HeightRequest = navImageHeight,
                BorderWidth = 0,
                BorderColor = Color.Transparent,
                CornerRadius = HoldMe.At.CornerRadius_CardViewControlSmall
            };

            // Same tablet rule as in Create: only the column width becomes an absolute 100, and
            // the border keeps its 120 request.
            if (AppDevice.IsTablet)
            {
                navImageWidth = 100;
                columnDefinitions[0].Width = new GridLength(navImageWidth, GridUnitType.Absolute);
            }

            var cardWidth = HoldMe.At.ScreenWidth - 60 - 10;
            if (cardWidth >= 350)
            {
                cardWidth = 350;
            }

            grid.Children.Add(navImageBorder, 0, 1, 0, 3);
            grid.Children.Add(titleLabel, 1, 3, 0, 1);
            grid.Children.Add(descriptionLabel, 1, 3, 1, 2);

            #endregion

            // Unlike Create, no tags are attached, so handlers on this card get no asset data.
            CardFrame = new CardViewFrame()
            {
                Content = grid,
                HeightRequest = chipHeight,
                WidthRequest = cardWidth
            };

            return CardFrame;
        }
    }

    /// <summary>
    /// Wraps a list of assets as CardViewChip instances, one for each active asset, in input order.
    /// </summary>
    public class BuildCardViewChips
    {
        public List<CardViewChip> CardViewCollection { get; set; }

        public BuildCardViewChips(
            List<AssetInfo> assetInfoList, 
            int chipHeight = 100, 
            List<AssetInfo> assetInfoPlaylist = null,
            PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            Create(assetInfoList, chipHeight, assetInfoPlaylist, playlistHeaderInfo);
        }

        private List<CardViewChip> Create(
            List<AssetInfo> assetInfoList, int chipHeight,
            List<AssetInfo> assetInfoPlaylist,
            PlaylistHeaderInfo playlistHeaderInfo)
        {
            // Create clears the list before filling it, so the collection holds only chips from
            // the latest list passed in.
            if (CardViewCollection == null)
            {
                CardViewCollection = new List<CardViewChip>();
            }

            CardViewCollection.Clear();

            // A null or empty input list leaves the collection empty rather than null.
            if (assetInfoList != null && assetInfoList.Count > 0)
            {
                foreach (var assetInfo in assetInfoList)
                {
                    // Inactive assets are skipped here, so every chip added has a non-null
                    // CardFrame.
                    if (assetInfo.IsActive)
                    {
                        // Every chip receives the same playlist list and header object, not
                        // copies, so each card's Tag2 and Tag3 point to shared data.
                        CardViewCollection.Add(new CardViewChip(
                        assetInfo, chipHeight, assetInfoPlaylist,
                         playlistHeaderInfo));
                    }
                }
            }

            return CardViewCollection;
        }
    }
}

/*
 * Builds a welcome header card with the same structure as CardViewHeader but without social logos.
 * The top area holds a featured chip and a fixed welcome headline, which is swapped for a
 * Simplified Chinese version when the saved language code is zh-CN. The bottom strip holds an
 * icon, an all-levels subtitle and a start button. No card is built unless the list is non-empty
 * and its first asset is non-null and active; in that case CardFrame and StartButton stay null.
 */
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using System;
using System.Collections.Generic;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace CylaRen.Views
{
    public class CardViewHeader_REV
    {
        /// <summary>
        /// Outermost view of the card, and null when the gates in Create were not met.
        /// </summary>
        public CardViewFrame CardFrame { get; private set; }
        public SfBorderEx HeaderBorderArea { get; private set; }
        public CardViewChipButton StartButton { get; set; }

        /// <summary>
        /// playlistHeaderInfo is optional; when it is given, its CategoryID is overwritten with the
        /// first asset's category.
        /// </summary>
        public CardViewHeader_REV(List<AssetInfo> aiList, PlaylistHeaderInfo playlistHeaderInfo = null)
        {
            if (aiList != null && aiList.Count > 0)
            {
                Create(aiList, playlistHeaderInfo);
            }
        }


        /// <summary>
        /// The first asset only decides whether a card is built and supplies the category; the
        /// headline does not depend on any asset.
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
                        // This mutates the caller's object, and the same instance is later stored
                        // in the frame's Tag3.
                        playlistHeaderInfo.CategoryID = firstAsset.CategoryID;
                    }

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

                    // The embedded newline forces a break after the greeting whatever the width;
                    // word wrap handles anything longer.
                    Label mainText = new Label()
                    {
                        Text = "Welcome to \nVibrafit® REV™",
                        TextColor = Color.Black,
                        Margin = new Thickness(0),
                        FontSize = 32,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.WordWrap
                    };
                    // The comparison ignores case, so a stored "zh-cn" also selects the Chinese
                    // text; every other language keeps the English default.
                    if (Util.IsSameStringIgnoreCase(LocalPref.LanguageCode, "zh-CN"))
                    {
                        mainText.Text = "欢迎来到 \nVibrafit® REV™";
                    }

                    var topAreaStack = new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.Start
                    };
                    // Android ends up with a 26-point headline and an 80-unit top margin, while
                    // iOS keeps the 32-point font with a 10-unit top margin.
                    if (AppDevice.IsAndroid)
                    {
                        mainText.FontSize = 26;
                        topAreaStack.Margin = new Thickness(20, 10, 0, 0);
                        topAreaStack.Margin = new Thickness(20, 80, 0, 0);
                    }
                    else if (AppDevice.IsiOS)
                    {
                        topAreaStack.Margin = new Thickness(20, 10, 0, 0);
                    }

                    // Without a logo row, the chip sits at the top of the stack, above the
                    // headline.
                    topAreaStack.Children.Add(chipGroup);
                    topAreaStack.Children.Add(mainText);

                    // This header is taller than CardViewHeader's quarter-screen header: on an
                    // 800-unit screen, 800 / 3 − 20 ≈ 246.7.
                    double headerHeight = HoldMe.At.ScreenHeight / 3 - 20;
                    double headerWidth = HoldMe.At.ScreenWidth;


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

                    // Fixed height of the bottom strip, reused in the row definition and in the
                    // frame's height.
                    int botHeight = 65;
                    Color botBgColor = Color.WhiteSmoke;
                    
                    // The subtitle uses the localized all-levels title, wrapped and vertically
                    // centred in the strip.
                    Label lblSub = new Label() { Text = $"{Localize.AppResources.TitleAllLevels}", TextColor = Color.Gray, FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap };
                    ImageEx iconSub = new ImageEx(ImageSource.FromFile("outline_dynamic_feed_black_24pt.png")) { Aspect = Aspect.AspectFit, Margin = new Thickness(10, 0, 0, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
                    // Its Tag holds the whole asset list, so the button alone identifies what to
                    // start.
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
                    // With exclusive right and bottom bounds, the label occupies column 1 of row 0
                    // only.
                    botGrid.Children.Add(lblSub, 1, 2, 0, 1);
                    botGrid.Children.Add(StartButton, 2, 0);

                    // Absolute rows keep the grid's content height equal to the frame's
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

                    // HeightRequest is header plus strip plus the 4-unit RowSpacing: about 246.7 +
                    // 65 + 4 = 315.7 on an 800-unit screen.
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

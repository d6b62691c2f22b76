/*
 * Builds a Xamarin.Forms card for one AssetInfo. The card stacks a header text, a title strip with
 * trainer images, a gradient divider, an icon bar (share, like/unlike, PDF) and a scrollable
 * details panel in a five-row grid, all inside a CardViewFrame. The constructor runs Create once
 * for a non-null asset, and Create builds nothing for an inactive asset. Create also fills
 * SocialImageCollection and TrainerImageCollection so callers can reach the icons and trainer
 * images, and it keeps the two like icons in fields. After Create, SubscribeLikeVideoImages(true)
 * makes DetailsPage messages swap which like icon is shown, and SubscribeLikeVideoImages(false)
 * removes those handlers.
 */
using CylaRen.Localize;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using CylaRen.Models;
using CylaRen.Controls;
using CylaRen.Helpers;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.Graphics;

namespace CylaRen.Views
{
    /// <summary>
    /// Holds the built card and the image lists. Nothing here adds it to a page, so the caller must
    /// place CardFrame and wire up the images.
    /// </summary>
    public class CardViewDetails
    {
        /// <summary>
        /// Stays null when the constructor got a null asset or the asset is not active, so callers
        /// must check it before use.
        /// </summary>
        public CardViewFrame CardFrame { get; private set; }
        /// <summary>
        /// Filled by Create in the order the icons are placed in the icon bar. Callers can read
        /// this list to reach every icon, including like icons that never get a place in the bar.
        /// </summary>
        public List<ImageEx> SocialImageCollection { get; set; }
        /// <summary>
        /// One entry per comma-separated item of TrainerImageUrl, in the same order as the images
        /// in the title strip.
        /// </summary>
        public List<CircularViewImage> TrainerImageCollection { get; set; }

        /// <summary>
        /// All label headings share this margin object and its 10-unit left inset.
        /// </summary>
        Thickness titleMargin = new Thickness(10, 5, 10, 0);
        /// <summary>
        /// Value labels have no left inset because they sit in the second column beside their
        /// heading. The description value overrides this margin.
        /// </summary>
        Thickness descriptionMargin = new Thickness(0, 5, 10, 0);

        /// <summary>
        /// The result of Create is not used here, because Create also stores the card in CardFrame.
        /// </summary>
        public CardViewDetails(AssetInfo assetInfo, bool hasPlaylist = false)
        {
            if (assetInfo != null)
            {
                Create(assetInfo, hasPlaylist);
            }
        }

        /// <summary>
        /// Builds a bold black heading in upper case. The AppResources strings passed in are
        /// already upper-cased, so the second ToUpper changes nothing.
        /// </summary>
        Label MakeLabelTitle(string title)
        {
            return new Label
            {
                Text = title.ToUpper(),
                Margin = titleMargin,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
            };
        }
        /// <summary>
        /// Builds a black value label that wraps by word, so long equipment or description text
        /// grows the row instead of being cut off.
        /// </summary>
        Label MakeLabelTitleDescription(string description)
        {
            return new Label
            {
                Text = description,
                Margin = descriptionMargin,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap,
            };
        }
        /// <summary>
        /// Tag carries the AssetInfo and TagString carries a short name, so a handler shared by all
        /// icons can tell which icon was used and which asset it belongs to.
        /// </summary>
        ImageEx MakeImage(string imageName, string tagString, object tag)
        {
            return new ImageEx
            {
                Source = ImageSource.FromFile(imageName),
                Tag = tag,
                TagString = tagString,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
        }
        /// <summary>
        /// The same two icons that Create places on top of each other in the icon bar. Their
        /// IsVisible flags decide which one shows.
        /// </summary>
        ImageEx _iconLike;
        ImageEx _iconUnLike;
        /// <summary>
        /// Call this only after Create has built the card. Before that, or for an inactive asset,
        /// both icons are null and subscribe=true does nothing. The lambdas read the fields when a
        /// message arrives, so after another Create they act on the new icons. Call it with false
        /// before dropping the card, so that MessagingCenter stops calling into it.
        /// </summary>
        public void SubscribeLikeVideoImages(bool subscribe)
        {
            if (subscribe)
            {
                if (_iconLike != null && _iconUnLike != null)
                {
                    // The message names match the TagString values given to the like icons in
                    // Create. A like message hides the empty-heart icon and shows the filled one.
                    MessagingCenter.Subscribe<DetailsPage, string>(this, "_likevideo_", (sender, arg) =>
                    {
                        _iconLike.IsVisible = false;
                        _iconUnLike.IsVisible = true;
                    });
                    // An unlike message does the opposite and shows the empty-heart icon again.
                    MessagingCenter.Subscribe<DetailsPage, string>(this, "_unlikevideo_", (sender, arg) =>
                    {
                        _iconLike.IsVisible = true;
                        _iconUnLike.IsVisible = false;
                    });
                }
            }
            else
            {
                // This runs whether or not a subscription was made, so calling it with false at
                // any time is harmless.
                MessagingCenter.Unsubscribe<DetailsPage, string>(this, "_likevideo_");
                MessagingCenter.Unsubscribe<DetailsPage, string>(this, "_unlikevideo_");
            }
        }
        /// <summary>
        /// Returns the card. For an inactive asset it builds nothing and returns whatever CardFrame
        /// already holds, which is null on the first call.
        /// </summary>
        CardViewFrame Create(AssetInfo assetInfo, bool hasPlaylist)
        {
            if (assetInfo != null && assetInfo.IsActive)
            {
                if (SocialImageCollection == null)
                {
                    SocialImageCollection = new List<ImageEx>();
                }
                // The lists are cleared on each build, so calling Create again does not mix old
                // icons with new ones.
                SocialImageCollection.Clear();
                if (TrainerImageCollection == null)
                {
                    TrainerImageCollection = new List<CircularViewImage>();
                }
                TrainerImageCollection.Clear();
                double headerWidth = HoldMe.At.ScreenWidth;
                // Header size on non-Android devices, worked for a screen height of 900:
                // headerHeight = 900/3 - 30 = 270, and the text starts at 270/2 + 10 = 145 from
                // the top.
                double headerHeight = (HoldMe.At.ScreenHeight / 3) - 30;
                double headerTextTopMargin = (headerHeight / 2) + 10;
                if (AppDevice.IsAndroid)
                {
                    // Android uses a different formula: with a height of 900, headerHeight = 900/4
                    // + 35 = 260, and the text starts at 260/2 = 130.
                    headerHeight = (HoldMe.At.ScreenHeight / 4) + 35;
                    headerTextTopMargin = headerHeight / 2;
                }
                Label headerLabel = new Label
                {
                    Text = Util.NAToEmpty(assetInfo.BgImageText),
                    TextColor = Color.Black,
                    FontSize = 32,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, headerTextTopMargin, 0, 0),
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                // The header row of cardGrid uses this same headerHeight, so the border fills its
                // row exactly.
                SfBorder headerBorder = new SfBorder
                {
                    Content = headerLabel,
                    HeightRequest = headerHeight,
                    WidthRequest = headerWidth,
                    BorderWidth = 0,
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    Margin = HoldMe.At.Margin_CardViewControl,    
                };
                // Also used as the height of the second row of cardGrid, so the trainer stack and
                // the strip row stay the same height.
                int titleStripHeight = 65;
                Color titleStripColor = Color.WhiteSmoke;
                if (AppDevice.IsiOS)
                {
                    // On these iPhone models the strip has no WhiteSmoke background and is drawn
                    // transparent.
                    if (AppDevice.IsIPhone58 || AppDevice.IsIPhone61 || AppDevice.IsIPhoneMax)
                    {
                        titleStripColor = Color.Transparent;
                    }
                }
                Label titleLabel = new Label
                {
                    Text = Util.NAToEmpty(assetInfo.Title),
                    TextColor = Color.Gray,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 15, 0, 5),
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                StackLayout trainerStack = new StackLayout
                {
                    Margin = new Thickness(0, 10, 10, 0),
                    HeightRequest = titleStripHeight,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                };
                bool hasTrainers = Util.NotEmptyNotNA(assetInfo.TrainerImageUrl);
                if (hasTrainers)
                {
                    // Each comma-separated entry becomes one circular image. For
                    // "anna.png,ben.jpg" the tags are "anna" and "ben": the text before the first
                    // dot is kept, and an entry with no dot is used whole.
                    string[] trainers = assetInfo.TrainerImageUrl.Split(',');
                    if (trainers != null)
                    {
                        foreach (string trainer in trainers)
                        {
                            string name = trainer;
                            int index = trainer.IndexOf('.');
                            if (index >= 0)
                            {
                                name = trainer.Substring(0, index);
                            }
                            // The full entry, extension included, goes to CircularViewImage. Only
                            // the tag uses the shortened name.
                            CircularViewImage circularImage = new CircularViewImage(trainer)
                            {
                                Margin = new Thickness(0, 0, 0, 0),
                                Tag = name,
                            };
                            trainerStack.Children.Add(circularImage);
                            TrainerImageCollection.Add(circularImage);
                        }
                    }
                }
                // Star weights 1:6:3 give the title 70 percent of the width (its two columns) and
                // the trainers the last 30 percent.
                var titleStripColumns = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                };

                var titleStripGrid = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = titleStripColumns,
                    BackgroundColor = titleStripColor,
                };
                // The five-argument overload takes left, right, top and bottom, so the title spans
                // columns 0 and 1 of row 0, not a single cell as the note suggests.
                titleStripGrid.Children.Add(titleLabel, 0, 2, 0, 1);  //view, columnIndex, rowIndex
                if (hasTrainers)
                {
                    titleStripGrid.Children.Add(trainerStack, 2, 0);  //view, columnIndex, rowIndex
                }
                // Every icon is created for every asset, but only some are added to the grid
                // below, depending on CategoryID and HasMaterial.
                var icon_Share = MakeImage("outline_share_white_36pt", "Share", assetInfo);
                var icon_PDF = MakeImage("pdf_white_36pt", "GuideDoc", assetInfo);
                _iconLike = MakeImage("outline_favorite_border_white_48pt", "_likevideo_", assetInfo);
                _iconUnLike = MakeImage("baseline_favorite_white_48pt", "_unlikevideo_", assetInfo);
                // The Dummy category gets no share button. SocialImageCollection lists the icons
                // in the same order they are placed in iconGrid, including both like icons.
                if (!Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "Dummy"))
                {
                    SocialImageCollection.Add(icon_Share);
                }
                SocialImageCollection.Add(_iconLike);
                SocialImageCollection.Add(_iconUnLike);
                if (assetInfo.HasMaterial)
                {
                    SocialImageCollection.Add(icon_PDF);
                }
                // All three columns get the same star weight, so they split the width equally
                // whatever iconColumnWidth works out to.
                double iconColumnWidth = (headerWidth - 20) / 3;
                var iconColumns = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(iconColumnWidth, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(iconColumnWidth, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(iconColumnWidth, GridUnitType.Star) },
                };

                // Each icon gets a fixed column: share in column 0, like in column 1, PDF in
                // column 2. An icon left out leaves its column empty rather than shifting the
                // others.
                var iconGrid = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = iconColumns,
                };
                if (!Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "Dummy"))
                {
                    iconGrid.Children.Add(icon_Share, 0, 0);  //view, columnIndex, rowIndex
                }

                // Like icons go into the bar only for these three categories. For any other
                // category they are still created and listed in SocialImageCollection, but they do
                // not appear on the card.
                if (Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "HomeUser")
                    || Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "REV_HomeUser")
                    || Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "Dummy"))
                {
                    // Both like icons share column 1 and overlap. The card starts in the not-liked
                    // state, and SubscribeLikeVideoImages swaps the two flags later.
                    iconGrid.Children.Add(_iconLike, 1, 0);  //view, columnIndex, rowIndex
                    iconGrid.Children.Add(_iconUnLike, 1, 0);  //view, columnIndex, rowIndex
                    _iconLike.IsVisible = true;
                    _iconUnLike.IsVisible = false;
                }

                if (assetInfo.HasMaterial)
                {
                    iconGrid.Children.Add(icon_PDF, 2, 0);  //view, columnIndex, rowIndex
                }



                // Fields the asset does not have appear as dashes through NAToDashes, which keeps
                // each value row from collapsing.
                Label label_Level = MakeLabelTitle(AppResources.Level.ToUpper());
                Label label_LevelValue = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.ExLevel));

                Label label_Duration = MakeLabelTitle(AppResources.TitleDuration.ToUpper());
                Label label_DurationValue = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Duration));

                Label label_Equipment = MakeLabelTitle(AppResources.TitleEquipment.ToUpper());
                Label label_EquipmentValue = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Equipment));

                Label label_Settings = MakeLabelTitle(AppResources.Settings.ToUpper());
                Label label_SettingsValue = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Settings));

                Label label_Description = MakeLabelTitle(AppResources.TitleDescription.ToUpper());
                Label label_DescriptionValue = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Description));
                // The description value spans both columns under its heading. This margin restores
                // the left inset and lifts it 10 units closer to the heading.
                label_DescriptionValue.Margin = new Thickness(10, -10, 10, 0);

                // Headings take 38 percent of the width and values take 62 percent.
                var column = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(3.8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6.2, GridUnitType.Star) },
                };

                // Rows are defined only for the Plate and REV products. Any other ProductID gets
                // no rows and no fields, so the panel is empty.
                RowDefinitionCollection rows = new RowDefinitionCollection();

                if (Util.IsSameStringIgnoreCase(assetInfo.ProductID, "Plate"))
                {
                    // Plate layout: row 0 has zero height, rows 1 to 5 hold level, duration,
                    // equipment, settings and the description heading, and row 6 gives the
                    // description text a fixed 410 units.
                    rows = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(0, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength (410, GridUnitType.Absolute) }
                    };
                }
                else if (Util.IsSameStringIgnoreCase(assetInfo.ProductID, "REV"))
                {
                    // REV layout drops equipment and settings: rows 1 to 3 hold level, duration
                    // and the description heading, and row 4 is the fixed 410-unit description
                    // row.
                    rows = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(0, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength (410, GridUnitType.Absolute) }
                    };
                }
                var detailsGrid = new Grid
                {
                    Margin = new Thickness(10, -10, 0, 10),
                    BackgroundColor = Color.White,
                    RowDefinitions = rows,
                    ColumnDefinitions = column,
                };
                if (Util.IsSameStringIgnoreCase(assetInfo.ProductID, "Plate"))
                {
                    detailsGrid.Children.Add(label_Level, 0, 1);
                    detailsGrid.Children.Add(label_LevelValue, 1, 1);
                    detailsGrid.Children.Add(label_Duration, 0, 2);
                    detailsGrid.Children.Add(label_DurationValue, 1, 2);
                    detailsGrid.Children.Add(label_Equipment, 0, 3);
                    detailsGrid.Children.Add(label_EquipmentValue, 1, 3);
                    detailsGrid.Children.Add(label_Settings, 0, 4);
                    detailsGrid.Children.Add(label_SettingsValue, 1, 4);
                    detailsGrid.Children.Add(label_Description, 0, 5);
                    // The description text spans both columns (0 to 2) in row 6, the 410-unit row.
                    detailsGrid.Children.Add(label_DescriptionValue, 0, 2, 6, 7);
                }
                else if (Util.IsSameStringIgnoreCase(assetInfo.ProductID, "REV"))
                {
                    detailsGrid.Children.Add(label_Level, 0, 1);
                    detailsGrid.Children.Add(label_LevelValue, 1, 1);
                    detailsGrid.Children.Add(label_Duration, 0, 2);
                    detailsGrid.Children.Add(label_DurationValue, 1, 2);
                    detailsGrid.Children.Add(label_Description, 0, 3);
                    // Here the description text starts in row 4, the 410-unit row of the REV
                    // layout.
                    detailsGrid.Children.Add(label_DescriptionValue, 0, 2, 4, 7);
                }
                ScrollView scrollView = new ScrollView
                {
                    Content = detailsGrid,
                    Orientation = ScrollOrientation.Vertical,
                    Margin = new Thickness(0, 20, 0, 0),
                };
                // Fixed at half the screen height, with only the top corners rounded. The panel
                // scrolls when its fields are taller than this.
                SfBorder detailsBorder = new SfBorder
                {
                    Padding = 0,
                    HasShadow = false,
                    Content = scrollView,
                    Margin = new Thickness(0, 10, 0, -20),
                    CornerRadius = new Thickness(15, 15, 0, 0),
                    WidthRequest = HoldMe.At.ScreenWidth,
                    HeightRequest = (HoldMe.At.ScreenHeight / 2),
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.White,
                };

                // The rows, in order, are the header, the title strip, a 4-unit divider, a 30-unit
                // icon bar, and the auto-sized details panel. The header and strip reuse headerHeight
                // and titleStripHeight so the rows match the controls placed in them.
                var cardRows = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(headerHeight, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(titleStripHeight, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(4, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },  // scrollView
                };
                // This grid defines no columns, so every child fills the full card width in its
                // own row.
                var cardGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions = cardRows,
                };

                // The button only serves as a 1-unit gradient line. Its negative side margins
                // stretch it 5 units past the card edges.
                SfButton dividerButton = new SfButton
                {
                    HeightRequest = 1,
                    Margin = new Thickness(-5, -5, -5, 0),
                    BackgroundGradient = HoldMe.At.PurpleDividerGradientBrush,
                };

                // The negative top margin pulls the icon bar 8 units up into the divider row. The
                // primary-color background fills the bar behind the white icons.
                SfBorder iconBarBorder = new SfBorder
                {
                    Content = iconGrid,
                    Margin = new Thickness(-5, -8, -5, 0),
                    BorderColor = Color.Transparent,
                    BackgroundColor = Constants.AppColorPrimary,
                };

                // It wraps the white details panel in the primary color, so the colored band
                // continues behind the rounded top corners.
                SfBorder detailsOuterBorder = new SfBorder
                {
                    Content = detailsBorder,
                    Margin = new Thickness(-5, -10, -5, -5),
                    BorderColor = Color.Transparent,
                    BackgroundColor = Constants.AppColorPrimary,
                };


                // The row indexes match the order of cardRows. Moving a child to another row also
                // means changing that row's height.
                cardGrid.Children.Add(headerBorder, 0, 0);
                cardGrid.Children.Add(titleStripGrid, 0, 1);
                cardGrid.Children.Add(dividerButton, 0, 2);
                cardGrid.Children.Add(iconBarBorder, 0, 3);
                cardGrid.Children.Add(detailsOuterBorder, 0, 4);

                // Tag holds the AssetInfo so code that receives the frame can get the asset back.
                // The height is 50 units taller than the screen.
                CardFrame = new CardViewFrame
                {
                    Content = cardGrid,
                    Tag = assetInfo,
                    CornerRadius = 0,
                    BorderWidth = 0,
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = HoldMe.At.ScreenHeight + 50,
                };
            }
            // CardFrame holds the new card after a successful build. Otherwise it holds its
            // earlier value.
            return CardFrame;
        }
    }
}

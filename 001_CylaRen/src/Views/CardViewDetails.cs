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
    /// Builds the detail card for one training video. CardFrame stays null when the asset is null
    /// or inactive, so callers must check it before showing the card.
    /// </summary>
    public class CardViewDetails
    {
        public CardViewFrame CardFrame { get; private set; }
        public List<ImageEx> SocialImageCollection { get; set; }
        public List<CircularViewImage> TrainerImageCollection { get; set; }

        Thickness margin1 = new Thickness(10, 5, 10, 0);
        Thickness margin2 = new Thickness(0, 5, 10, 0);

        /// <summary>
        /// A null asset builds nothing. An inactive asset also leaves CardFrame null, because
        /// Create checks IsActive itself.
        /// </summary>
        public CardViewDetails(AssetInfo assetInfo, bool hasPlaylist = false)
        {
            if (assetInfo != null)
            {
                Create(assetInfo, hasPlaylist);
            }
        }

        Label MakeLabelTitle(string title)
        {
            Label label = new Label
            {
                Text = title.ToUpper(),
                Margin = margin1,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
            };
            return label;
        }
        Label MakeLabelTitleDescription(string description)
        {
            Label label = new Label
            {
                Text = description,
                Margin = margin2,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            return label;
        }
        ImageEx MakeImage(string imageName, string tagString, object tag)
        {
            ImageEx imageView = new ImageEx
            {
                Source = ImageSource.FromFile(imageName),
                Tag = tag,
                TagString = tagString,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            return imageView;
        }
        ImageEx _iconLike;
        ImageEx _iconUnLike;
        /// <summary>
        /// Subscribing only happens after Create has made both like icons, so call this after
        /// construction. Pass false when the page goes away, because MessagingCenter keeps the
        /// handlers keyed on this instance until it is told to unsubscribe.
        /// </summary>
        public void SubscribeLikeVideoImages(bool subscribe)
        {
            if (subscribe)
            {
                // If the asset was null or inactive the icons were never made, and the handlers
                // would dereference null.
                if (_iconLike != null && _iconUnLike != null)
                {
                    // A like message hides the outline icon and shows the filled one. The two
                    // icons share one grid cell, so exactly one of them is visible at a time.
                    MessagingCenter.Subscribe<DetailsPage, string>(this, "_likevideo_", (sender, arg) =>
                    {
                        _iconLike.IsVisible = false;
                        _iconUnLike.IsVisible = true;
                    });
                    MessagingCenter.Subscribe<DetailsPage, string>(this, "_unlikevideo_", (sender, arg) =>
                    {
                        _iconLike.IsVisible = true;
                        _iconUnLike.IsVisible = false;
                    });
                }
            }
            else
            {
                MessagingCenter.Unsubscribe<DetailsPage, string>(this, "_likevideo_");
                MessagingCenter.Unsubscribe<DetailsPage, string>(this, "_unlikevideo_");
            }
        }
        /// <summary>
        /// Rebuilds every view from the asset and refills both public collections. The collections
        /// are cleared first so a second call does not duplicate entries.
        /// </summary>
        CardViewFrame Create(AssetInfo assetInfo, bool hasPlaylist)
        {
            if (assetInfo != null && assetInfo.IsActive)
            {
                if (SocialImageCollection == null)
                {
                    SocialImageCollection = new List<ImageEx>();
                }
                SocialImageCollection.Clear();
                if (TrainerImageCollection == null)
                {
                    TrainerImageCollection = new List<CircularViewImage>();
                }
                TrainerImageCollection.Clear();
                // The header height is a third of the screen minus 30, and the title text starts
                // just below its middle. For example, a screen height of 900 gives a height of 270
                // and a text top margin of 145.
                double width1 = HoldMe.At.ScreenWidth;
                double height1 = (HoldMe.At.ScreenHeight / 3) - 30;
                double marginTop1 = (height1 / 2) + 10;
                // Android uses a quarter of the screen plus 35 instead. A screen height of 900
                // gives 260, with the text starting at 130.
                if (AppDevice.IsAndroid)
                {
                    height1 = (HoldMe.At.ScreenHeight / 4) + 35;
                    marginTop1 = height1 / 2;
                }
                Label label1 = new Label
                {
                    Text = Util.NAToEmpty(assetInfo.BgImageText),
                    TextColor = Color.Black,
                    FontSize = 32,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, marginTop1, 0, 0),
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                SfBorder border1 = new SfBorder
                {
                    Content = label1,
                    HeightRequest = height1,
                    WidthRequest = width1,
                    BorderWidth = 0,
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    Margin = HoldMe.At.Margin_CardViewControl,    
                };
                int height2 = 65;
                Color backgroundColor2 = Color.WhiteSmoke;
                if (AppDevice.IsiOS)
                {
                    // On these iPhone sizes the title strip is transparent rather than WhiteSmoke.
                    if (AppDevice.IsIPhone58 || AppDevice.IsIPhone61 || AppDevice.IsIPhoneMax)
                    {
                        backgroundColor2 = Color.Transparent;
                    }
                }
                Label label2 = new Label
                {
                    Text = Util.NAToEmpty(assetInfo.Title),
                    TextColor = Color.Gray,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 15, 0, 5),
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                StackLayout stackLayout2 = new StackLayout
                {
                    Margin = new Thickness(0, 10, 10, 0),
                    HeightRequest = height2,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                };
                bool hasTrainers = Util.NotEmptyNotNA(assetInfo.TrainerImageUrl);
                if (hasTrainers)
                {
                    // TrainerImageUrl holds comma-separated image names. Each trainer's Tag is the
                    // part before the first dot, and the whole name if there is no dot. For
                    // example, "anna.png" gives "anna". Empty entries from doubled commas still
                    // produce an image.
                    char[] delims = new[] { ',' };
                    string[] trainers = assetInfo.TrainerImageUrl.Split(delims);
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
                            CircularViewImage circularImage = new CircularViewImage(trainer)
                            {
                                Margin = new Thickness(0, 0, 0, 0),
                                Tag = name,
                            };
                            stackLayout2.Children.Add(circularImage);
                            TrainerImageCollection.Add(circularImage);
                        }
                    }
                }
                // The column weights 1:6:3 give the title the first seven tenths of the width and
                // the trainer photos the last three tenths.
                var column1 = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                };

                var grid1 = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = column1,
                    BackgroundColor = backgroundColor2,
                };
                // The title spans columns 0 and 1. The trainer stack sits in column 2 and is added
                // only when there are trainers.
                grid1.Children.Add(label2, 0, 2, 0, 1);  //view, columnIndex, rowIndex
                if (hasTrainers)
                {
                    grid1.Children.Add(stackLayout2, 2, 0);  //view, columnIndex, rowIndex
                }
                var icon_Share = MakeImage("outline_share_white_36pt", "Share", assetInfo);
                var icon_PDF = MakeImage("pdf_white_36pt", "GuideDoc", assetInfo);
                _iconLike = MakeImage("outline_favorite_border_white_48pt", "_likevideo_", assetInfo);
                _iconUnLike = MakeImage("baseline_favorite_white_48pt", "_unlikevideo_", assetInfo);
                // The Dummy category gets no share button. SocialImageCollection lists the icons
                // in the same order they are placed in grid2, including both like icons.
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
                // whatever _size works out to.
                double _size = (width1 - 20) / 3;
                var column2 = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(_size, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(_size, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(_size, GridUnitType.Star) },
                };

                var grid2 = new Grid
                {
                    ColumnSpacing = 0,
                    ColumnDefinitions = column2,
                };
                if (!Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "Dummy"))
                {
                    grid2.Children.Add(icon_Share, 0, 0);  //view, columnIndex, rowIndex
                }

                // The like and unlike icons share column 1 and start in the not-liked state. For
                // other categories they are still in SocialImageCollection but are never added to
                // the grid.
                if (Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "HomeUser")
                    || Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "REV_HomeUser")
                    || Util.IsSameStringIgnoreCase(assetInfo.CategoryID, "Dummy"))
                {
                    grid2.Children.Add(_iconLike, 1, 0);  //view, columnIndex, rowIndex
                    grid2.Children.Add(_iconUnLike, 1, 0);  //view, columnIndex, rowIndex
                    _iconLike.IsVisible = true;
                    _iconUnLike.IsVisible = false;
                }

                if (assetInfo.HasMaterial)
                {
                    grid2.Children.Add(icon_PDF, 2, 0);  //view, columnIndex, rowIndex
                }



                Label label_Level = MakeLabelTitle(AppResources.Level.ToUpper());
                Label label_Level2 = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.ExLevel));

                Label label_Duration = MakeLabelTitle(AppResources.TitleDuration.ToUpper());
                Label label_Duration2 = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Duration));

                Label label_Equipment = MakeLabelTitle(AppResources.TitleEquipment.ToUpper());
                Label label_Equipment2 = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Equipment));

                Label label_Settings = MakeLabelTitle(AppResources.Settings.ToUpper());
                Label label_Settings2 = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Settings));

                Label label_Description = MakeLabelTitle(AppResources.TitleDescription.ToUpper());
                Label label_Description2 = MakeLabelTitleDescription(Util.NAToDashes(assetInfo.Description));
                // The negative top margin pulls the description text up toward its heading, which
                // sits in the row above.
                label_Description2.Margin = new Thickness(10, -10, 10, 0);

                // The label column and the value column split the width 38:62.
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
                    // Row 0 has zero height. Rows 1 to 5 hold level, duration, equipment, settings
                    // and the description heading, and row 6 holds the full-width description,
                    // fixed at 410 units.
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
                    // REV shows only level, duration and the description heading in rows 1 to 3.
                    // The description is placed in row 4, the absolute row.
                    rows = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(0, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength (410, GridUnitType.Absolute) }
                    };
                }
                var grid3 = new Grid
                {
                    Margin = new Thickness(10, -10, 0, 10),
                    BackgroundColor = Color.White,
                    RowDefinitions = rows,
                    ColumnDefinitions = column,
                };
                if (Util.IsSameStringIgnoreCase(assetInfo.ProductID, "Plate"))
                {
                    grid3.Children.Add(label_Level, 0, 1);
                    grid3.Children.Add(label_Level2, 1, 1);
                    grid3.Children.Add(label_Duration, 0, 2);
                    grid3.Children.Add(label_Duration2, 1, 2);
                    grid3.Children.Add(label_Equipment, 0, 3);
                    grid3.Children.Add(label_Equipment2, 1, 3);
                    grid3.Children.Add(label_Settings, 0, 4);
                    grid3.Children.Add(label_Settings2, 1, 4);
                    grid3.Children.Add(label_Description, 0, 5);
                    grid3.Children.Add(label_Description2, 0, 2, 6, 7);
                }
                else if (Util.IsSameStringIgnoreCase(assetInfo.ProductID, "REV"))
                {
                    grid3.Children.Add(label_Level, 0, 1);
                    grid3.Children.Add(label_Level2, 1, 1);
                    grid3.Children.Add(label_Duration, 0, 2);
                    grid3.Children.Add(label_Duration2, 1, 2);
                    grid3.Children.Add(label_Description, 0, 3);
                    // The description's row span extends past the five defined rows, and the grid
                    // adds implicit rows for the extra span.
                    grid3.Children.Add(label_Description2, 0, 2, 4, 7);
                }
                ScrollView scrollView = new ScrollView
                {
                    Content = grid3,
                    Orientation = ScrollOrientation.Vertical,
                    Margin = new Thickness(0, 20, 0, 0),
                };
                // The panel's height is half the screen, and it scrolls when its content is taller
                // than that.
                SfBorder border2 = new SfBorder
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
                // icon bar, and the auto-sized details panel. The header and strip reuse height1
                // and height2 so the rows match the controls placed in them.
                var row1 = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(height1, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(height2, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(4, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },  // scrollView
                };
                var grid1_1 = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowDefinitions = row1,
                };

                // The 1-unit button is used only as a gradient divider line. Its negative side
                // margins stretch it past the card edges.
                SfButton sfButton1 = new SfButton
                {
                    HeightRequest = 1,
                    Margin = new Thickness(-5, -5, -5, 0),
                    BackgroundGradient = HoldMe.At.PurpleDividerGradientBrush,
                };

                SfBorder border3 = new SfBorder
                {
                    Content = grid2,
                    Margin = new Thickness(-5, -8, -5, 0),
                    BorderColor = Color.Transparent,
                    BackgroundColor = Constants.AppColorPrimary,
                };

                SfBorder border4 = new SfBorder
                {
                    Content = border2,
                    Margin = new Thickness(-5, -10, -5, -5),
                    BorderColor = Color.Transparent,
                    BackgroundColor = Constants.AppColorPrimary,
                };


                grid1_1.Children.Add(border1, 0, 0);
                grid1_1.Children.Add(grid1, 0, 1);
                grid1_1.Children.Add(sfButton1, 0, 2);
                grid1_1.Children.Add(border3, 0, 3);
                grid1_1.Children.Add(border4, 0, 4);

                // The frame is 50 units taller than the screen, which leaves room for the negative
                // margins and the panel's overflow.
                CardFrame = new CardViewFrame
                {
                    Content = grid1_1,
                    Tag = assetInfo,
                    CornerRadius = 0,
                    BorderWidth = 0,
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = HoldMe.At.ScreenHeight + 50,
                };
            }
            // CardFrame holds whatever it held before, and is null on a fresh instance, when the
            // asset was skipped.
            return CardFrame;
        }
    }
}

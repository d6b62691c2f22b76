/*
 * Shows a browse page that, for now, puts only an "under construction" label into mainStackContent
 * when it is built. A second path, ShowBrowseItemsAsListView, turns a list of AssetInfo items into
 * card chips and appends them to the same stack. Both a chip's play button and a tap on its card
 * lead to the same playback call, with the asset taken from the control's Tag. The list in
 * _browseItemsList is created on demand and is dropped when the page disappears, so the next build
 * starts from a new list.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;
using CylaRen.Services;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowsePage : ContentPageBase
    {
        #region Class Fields

        FormsVideoLibrary.UriVideoSource _videoSource;

        /// <summary>
        /// Built on demand by ShowBrowseItemsAsListView and released in OnDisappearing, so each
        /// showing after a disappear starts from a fresh list.
        /// </summary>
        List<AssetInfo> _browseItemsList;

        #endregion Class Fields


        #region Constructors
        public BrowsePage()
        {
            InitializeComponent();

            // InitMe has to run after InitializeComponent, because ShowUnderConstruction adds to
            // mainStackContent, and the XAML load is what sets up that named element.
            InitMe();
        }

        void InitMe()
        {
            Title = string.Empty;

            // The null check keeps an existing video source if InitMe runs a second time.
            if (_videoSource == null)
            {
                _videoSource = new FormsVideoLibrary.UriVideoSource();
            }

            // Page background is light-gray
            this.BackgroundColor = Color.FromHex("#F1F3F3");

            ShowUnderConstruction();
        }

        #endregion

        #region Page Lifecycle Overrides

        protected override void OnAppearing()
        {
        }
        
        /// <summary>
        /// Clear empties the instance itself, which CreateBrowseItemsAssets also hands to its
        /// caller, and nulling the field makes the next ShowBrowseItemsAsListView create a new
        /// list.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (_browseItemsList != null)
            {
                _browseItemsList.Clear();
            }
            _browseItemsList = null;
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// The asset travels in the button's Tag; a sender of another type, or one without an
        /// AssetInfo tag, is ignored with no error.
        /// </summary>
        async void OnChipPlayButton_Clicked(object sender, EventArgs e)
        {
            ActionButtonIconCircular playButton = sender as ActionButtonIconCircular;
            if (playButton != null)
            {
                AssetInfo ai = playButton.Tag as AssetInfo;
                if (ai != null)
                {
                    await PlayVideoBase(ai, false);
                }
            }
        }

        /// <summary>
        /// Same lookup as the play button, but here the sender is the card frame that
        /// BuildListViewChips attached the tap recognizer to.
        /// </summary>
        async void OnChipGestureReconizer_Tapped(object sender, EventArgs e)
        {
            CardViewFrame cvf = sender as CardViewFrame;
            if (cvf != null)
            {
                AssetInfo ai = cvf.Tag as AssetInfo;
                if (ai != null)
                {
                    await PlayVideoBase(ai, false);
                }
            }
        }

        void OnButtonTestPlayVideo_Clicked(object sender, EventArgs e)
        {
            PlayTestVideo();
        }

        #endregion Event Handlers


        #region Support Methods

        void SetPageTitleLabel(string title)
        {
        }

        /// <summary>
        /// Stores the new list in the field as well as returning it, so the caller's assignment
        /// ends up pointing at the same instance.
        /// </summary>
        List<AssetInfo> CreateBrowseItemsAssets()
        {
            _browseItemsList = new List<AssetInfo>();

            return _browseItemsList;
        }
        void ShowBrowseItemsAsListView()
        {
            Title = AppResources.Browse;
            SetPageTitleLabel(AppResources.Browse);

            if (_browseItemsList == null)
            {
                _browseItemsList = CreateBrowseItemsAssets();
            }

            BuildListViewChips(_browseItemsList);

            Telemetry.AnalyticsTrackEvent("Page-Browser - ShowBrowseItemsAsListView", null);
        }

        void BuildListViewChips(List<AssetInfo> aiList)
        {
            // A null or empty list adds nothing to the page.
            if (aiList != null && aiList.Count > 0)
            {
                BuildCardViewChips buildChips = new BuildCardViewChips(aiList, 100, null, null);
                if (buildChips != null)
                {
                    List<CardViewChip> liChips = buildChips.CardViewCollection;
                    if (liChips != null)
                    {
                        foreach (var cvChip in liChips)
                        {
                            if (cvChip != null)
                            {

                                // A chip without a play button still gets its card added, while a
                                // chip without a card frame never reaches the page, even though
                                // its button handler was already attached.
                                if (cvChip.PlayButton != null)
                                {
                                    cvChip.PlayButton.Clicked += OnChipPlayButton_Clicked;
                                }

                                CardViewFrame rootFrame = cvChip.CardFrame;
                                if (rootFrame != null)
                                {
                                    // A single tap on the card plays the asset; frames are
                                    // appended one by one, so their order on the page follows the
                                    // order of the list.
                                    TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer()
                                    {
                                        NumberOfTapsRequired = 1
                                    };

                                    gestureRecognizer.Tapped += OnChipGestureReconizer_Tapped;

                                    rootFrame.GestureRecognizers.Add(gestureRecognizer);

                                    mainStackContent.Children.Add(rootFrame);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The label is appended to mainStackContent, so any chips built later by
        /// BuildListViewChips appear below it instead of replacing it.
        /// </summary>
        void ShowUnderConstruction()
        {
            Label label = new Label()
            {
                Text = "Browse: Under Construction",
                FontSize = 30,
                TextColor = Constants.AppColorPrimary,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            mainStackContent.Children.Add(label);
        }

        /// <summary>
        /// The button is appended to mainStackContent, and its click reaches PlayTestVideo through
        /// OnButtonTestPlayVideo_Clicked.
        /// </summary>
        void ShowPlayTestVideo()
        {
            ActionButtonClear btnActionCommand = new ActionButtonClear("Play");
            btnActionCommand.HorizontalOptions = LayoutOptions.CenterAndExpand;
            btnActionCommand.VerticalOptions = LayoutOptions.CenterAndExpand;

            btnActionCommand.Clicked += OnButtonTestPlayVideo_Clicked;

            mainStackContent.Children.Add(btnActionCommand);
        }

        void PlayTestVideo()
        {
        }



        #endregion Support Methods
    }

}

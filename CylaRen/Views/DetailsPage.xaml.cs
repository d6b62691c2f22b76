using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CylaRen.Localize;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.Controls;
using CylaRen.Services;

namespace CylaRen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailsPage : ContentPageBase
	{
		private readonly bool _hasPlaylist;
		private AssetInfo _assetInfo;
		private readonly List<AssetInfo> _aiList;
		private CardViewDetails _cardViewDetails;

		// "Plate", "HomeUser", "REV"
		private string _productID = "Plate";

		/// <summary>
		/// backButtonStyle defaults to 11, the same value passed when opening TrainerBioPage from
		/// here.
		/// </summary>
		public DetailsPage(AssetInfo assetInfo, List<AssetInfo> aiList = null, int backButtonStyle = 11)
		{
			InitializeComponent();

			BackButtonStyle = backButtonStyle;
			if (assetInfo != null)
			{
				// The product line comes from the asset. With a null asset the default "Plate"
				// stays, and Init then builds no content, so the page is empty apart from the
				// layout.
				_productID = assetInfo.ProductID;
			}
			_aiList = aiList;
			// A playlist needs more than one item. A null list or a single-item list leaves
			// _hasPlaylist false, so the Start button plays the one video directly.
			if (aiList != null && aiList.Count > 1)
			{
				_hasPlaylist = true;
			}

			Init(assetInfo);
		}

		private void Init(AssetInfo assetInfo)
		{			
			NavigationPage.SetHasBackButton(this, true);			

			if (assetInfo != null)
			{
				_assetInfo = assetInfo; 
				SetBackgroundImageShared(assetInfo.ImageUrl);
				ShowDetailsPage(assetInfo);
			}
		}

		/// <summary>
		/// This maps the two "gettingstarted" names to bundled 750x900 images. Any other value is
		/// used as the image source unchanged. The REV name is only mapped when the product is REV,
		/// so for Plate it would load as given and could fall back to the error placeholder.
		/// </summary>
		private void SetBackgroundImageShared(string imageUrl)
		{
			if (Util.IsSameStringIgnoreCase(imageUrl, "pp_home_gettingstarted")) 
			{
				imageUrl = "pp_home_750x900.png";
			}
			if (IsProductREV && Util.IsSameStringIgnoreCase(imageUrl, "pp_rev_home_gettingstarted"))
			{
				imageUrl = "pp_rev_home_750x900.png";
			}

			// RetryCount 0 means a single load attempt, so RetryDelay has no effect. On failure
			// the product-specific placeholder set below is shown instead.
			imageBackground.RetryCount = 0;
			imageBackground.RetryDelay = 250;
			imageBackground.BitmapOptimizations = false;
			imageBackground.DownsampleToViewSize = true;
			// A long cache duration keeps the background from being downloaded again on each
			// visit.
			imageBackground.CacheDuration = TimeSpan.FromDays(365);
			imageBackground.ErrorPlaceholder = "pp_home_750x900.png";
			if (IsProductREV)
			{
				imageBackground.ErrorPlaceholder = "pp_rev_home_750x900.png";
			}
			imageBackground.Opacity = 0.5;
			imageBackground.Aspect = Aspect.AspectFit;
			imageBackground.Source = imageUrl;

			// The XAML gives the ScrollView -20 side margins. This 20 margin on the content
			// cancels that, so the text lines up with the outer layout while the scroll area
			// reaches the edges.
			mainStackContent.Margin = new Thickness(20, 0, 20, 0);
			if (IsProductREV)
			{
				PositionBackroundImage_REV();
			}
			else
			{
				PositionBackroundImage_Plate();
			}
		}

		/// <summary>
		/// The negative top margins pull the half-transparent background up behind the navigation
		/// area, by an amount tuned for each screen class. The first matching check wins, so the
		/// order of the device tests decides which offset a device gets. iOS starts with a -65 top
		/// margin on the outer stack, and the larger phone branches replace it with -90. Platforms
		/// other than iOS and Android keep the XAML margins.
		/// </summary>
		private void PositionBackroundImage_Plate()
		{
			if (AppDevice.IsiOS)
			{
				stackContentMain.Margin = new Thickness(0, -65, 0, -40);
				if (AppDevice.IsIPhone47)
				{
					imageBackground.Margin = new Thickness(0, -100, 0, 0); // iphone seve, se, six
				}
				else if (AppDevice.IsIPhone55)
				{
					// iphone seve plus, six plus					
					imageBackground.Margin = new Thickness(0, -120, 0, 0);
				}
				else if (AppDevice.IsIPhone58)
				{
					// iphone Xs, X
					imageBackground.Margin = new Thickness(0, -220, 0, 0);
				}
				else if (AppDevice.IsIPhone61 || AppDevice.IsIPhoneMax)	
				{	// iphone Xs Max				
					imageBackground.Margin = new Thickness(0, -228, 0, 0);
					stackContentMain.Margin = new Thickness(0, -90, 0, -40);
				}
				else if (AppDevice.IsIPhone12_61)	
				{	// iphone 12				
					imageBackground.Margin = new Thickness(0, -205, 0, 0);
					stackContentMain.Margin = new Thickness(0, -90, 0, -40);
				}
				else if (AppDevice.IsIPhone12Max_67)
				{	// iphone 12 max
					imageBackground.Margin = new Thickness(0, -235, 0, 0);
					stackContentMain.Margin = new Thickness(0, -90, 0, -40);
				}
				else
				{
					imageBackground.Margin = new Thickness(0, -300, 0, 0);
				}
			}
			else if (AppDevice.IsAndroid)
			{
				// Android tablets use one fixed offset whatever their size.
				if (AppDevice.IsPhone)
				{
					if (AppDevice.IsAndroidPhone5)
					{
						imageBackground.Margin = new Thickness(0, -100, 0, 0);
						stackContentMain.Margin = new Thickness(0, 0, 0, -20);
					}
					else if (AppDevice.IsAndroidPhone55 || AppDevice.IsAndroidPhone6 || AppDevice.IsAndroidPhone62)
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
						stackContentMain.Margin = new Thickness(0, 0, 0, -40);
					}
				}
				else
				{ // tablet
					imageBackground.Margin = new Thickness(0, -160, 0, 0);
					stackContentMain.Margin = new Thickness(0, 0, 0, -20);
				}
			}
		}

		/// <summary>
		/// This has the same structure as the Plate version but larger offsets for the REV artwork.
		/// IsIPhone14 is tested before the 6.1-inch and Max checks, so a device matching both gets
		/// -320.
		/// </summary>
		private void PositionBackroundImage_REV()
		{
			if (AppDevice.IsiOS)
			{
				stackContentMain.Margin = new Thickness(0, -65, 0, -40);
				if (AppDevice.IsIPhone47)
				{
					imageBackground.Margin = new Thickness(0, -100, 0, 0); // iphone seve, se, six
				}
				else if (AppDevice.IsIPhone55)
				{
					// iphone seve plus, six plus					
					imageBackground.Margin = new Thickness(0, -120, 0, 0);
				}
				else if (AppDevice.IsIPhone58)
				{
					// iphone Xs, X
					imageBackground.Margin = new Thickness(0, -220, 0, 0);
				}
				else if (AppDevice.IsIPhone14)
				{
					// iphone 14, 14 Pro
					imageBackground.Margin = new Thickness(0, -320, 0, 0);
				}
				else if (AppDevice.IsIPhone61 || AppDevice.IsIPhoneMax)	
				{	// iphone Xs Max				
					imageBackground.Margin = new Thickness(0, -228, 0, 0);
					stackContentMain.Margin = new Thickness(0, -90, 0, -40);
				}
				else if (AppDevice.IsIPhone12_61)	
				{	// iphone 12				
					imageBackground.Margin = new Thickness(0, -400, 0, 0);
					stackContentMain.Margin = new Thickness(0, -90, 0, -40);
				}
				else if (AppDevice.IsIPhone12Max_67)
				{	// iphone 12 max
					imageBackground.Margin = new Thickness(0, -235, 0, 0);
					stackContentMain.Margin = new Thickness(0, -90, 0, -40);
				}
				else
				{
					imageBackground.Margin = new Thickness(0, -400, 0, 0);
				}
			}
			else if (AppDevice.IsAndroid)
			{
				if (AppDevice.IsPhone)
				{
					if (AppDevice.IsAndroidPhone5)
					{
						imageBackground.Margin = new Thickness(0, -200, 0, 0);
						stackContentMain.Margin = new Thickness(0, 0, 0, -20);
					}
					else if (AppDevice.IsAndroidPhone55 || AppDevice.IsAndroidPhone6 || AppDevice.IsAndroidPhone62)
					{
						imageBackground.Margin = new Thickness(0, -300, 0, 0);
						stackContentMain.Margin = new Thickness(0, 0, 0, -40);
					}
					else if (AppDevice.IsAndroidPhone64)
					{
						imageBackground.Margin = new Thickness(0, -350, 0, 0);
						stackContentMain.Margin = new Thickness(0, 0, 0, -20);
					}
					else if (AppDevice.IsAndroidPhone67)
					{
						imageBackground.Margin = new Thickness(0, -400, 0, 0);
						stackContentMain.Margin = new Thickness(0, 0, 0, -20);
					}
					else
					{
						imageBackground.Margin = new Thickness(0, -350, 0, 0);
						stackContentMain.Margin = new Thickness(0, 0, 0, -40);
					}
				}
				else
				{ // tablet
					imageBackground.Margin = new Thickness(0, -160, 0, 0);
					stackContentMain.Margin = new Thickness(0, 0, 0, -20);
				}
			}
		}

        protected override void OnAppearing()
        {
			base.OnAppearing();

			SetNavigationBarColorBlack();
			// Takes up again the like-image subscription that OnDisappearing released; dropping it
			// first keeps the first appearing, after ShowDetailsPage's, from holding it twice.
			_cardViewDetails?.SubscribeLikeVideoImages(false);
			_cardViewDetails?.SubscribeLikeVideoImages(true);
		}

        /// <summary>
        /// This releases the like-image subscription taken in ShowDetailsPage, so the card stops
        /// reacting to like messages while the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {			
			if (_cardViewDetails != null)
			{
				_cardViewDetails.SubscribeLikeVideoImages(false);
			}
		}

		/// <summary>
		/// Pushing MainPage and then popping to root leaves the stack at its root page.
		/// </summary>
		async void OnHomeToobarItem_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new MainPage());
			await Navigation.PopToRootAsync();
		}

		async void OnTrainerImageGestureReconizer_Tapped(object sender, System.EventArgs e)
		{
			CircularViewImage cvi = sender as CircularViewImage;
			if (cvi != null)
			{
				string trainerID = cvi.Tag as string;

				// The trainer ID comes from the image Tag. Bio lookup and analytics are skipped
				// when it is empty or "NA".
				if (Util.NotEmptyNotNA(trainerID))
				{
					TrainerInfo trainerInfo = await DB.AppDB.Instance.GetTrainerInfoAsync(trainerID);
					if (trainerInfo != null)
					{
						// The bio page is pushed before analytics is sent, so a slow tracking call
						// does not delay navigation.
						await Navigation.PushAsync(new TrainerBioPage(trainerInfo, false, false, 11));
						if (_assetInfo != null)
						{
							// Analytics data
							string oldTrainerID = trainerInfo.ID;
							trainerInfo.ID = _assetInfo.CategoryID;
							trainerInfo.ID = oldTrainerID;
							if (IsProductREV)
							{
								await AnalyticsAppTrackingAsync("OnDetails_REV_TrainerIcon", // sendStatus string, // track who send the request if it couldn't be tracked automatically
															_assetInfo.CategoryID, // elementCategoryId
															"REV_Details",	//elementBeforeScreenName 
															"REV_DetailsTrainerIcon", //elementTriggeredBeforeEvent
															"REV_TrainerBio", //elementAfterScreenName
															"REV_TrainerBio",  // elementTriggeredAfterEvent
															trainerInfo.ID,  // elementTrainerId
															trainerInfo.Name); // trainerName
							}
							else
							{
								await AnalyticsAppTrackingAsync("OnDetails_TrainerIcon", // sendStatus string, // track who send the request if it couldn't be tracked automatically
															_assetInfo.CategoryID, // elementCategoryId
															"Details",	//elementBeforeScreenName 
															"DetailsTrainerIcon", //elementTriggeredBeforeEvent
															"TrainerBio", //elementAfterScreenName
															"TrainerBio",  // elementTriggeredAfterEvent
															trainerInfo.ID,  // elementTrainerId
															trainerInfo.Name); // trainerName
							}
						}
					}
				}
			}
		}

		async void OnSocialImageGestureReconizer_Tapped(object sender, System.EventArgs e)
		{
			ImageEx imageEx = sender as ImageEx;
			if (imageEx != null)
			{
				AssetInfo ai = imageEx.Tag as AssetInfo;
				await DoWhatOnSocialImage(imageEx.TagString, ai);
			}
		}

		async void OnStartButton_Clicked(object sender, EventArgs e)
		{
			CardViewButton cardViewButton = sender as CardViewButton;
			if (cardViewButton != null)
			{
				AssetInfo ai = cardViewButton.Tag as AssetInfo;
				if (ai != null)
				{
					FormsVideoLibrary.UriVideoSource source = new FormsVideoLibrary.UriVideoSource { Uri = ai.VideoUrl };

					await PlayVideoBase(ai, false);

					if (IsProductREV)
					{
						await AnalyticsAppTrackingAsync("OnDetails_REV_StartPlayVideo", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
													ai.CategoryID, // elementCategoryId
													"REV_Details",	//elementBeforeScreenName 
													"REV_DetailsStartButton", //elementTriggeredBeforeEvent
													"REV_PlayVideo", //elementAfterScreenName
													"REV_PlayVideo",  // elementTriggeredAfterEvent
													ai.VideoID,  // elementVideoId
													GetCategoryNameEnglish(ai.CategoryNameID)); // categoryName
					}
					else
					{
						await AnalyticsAppTrackingAsync("OnDetails_StartPlayVideo", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
													ai.CategoryID, // elementCategoryId
													"Details",	//elementBeforeScreenName 
													"DetailsStartButton", //elementTriggeredBeforeEvent
													"PlayVideo", //elementAfterScreenName
													"PlayVideo",  // elementTriggeredAfterEvent
													ai.VideoID,  // elementVideoId
													GetCategoryNameEnglish(ai.CategoryNameID)); // categoryName
					}
				}
				else
				{
					List<AssetInfo> aiList = cardViewButton.Tag as List<AssetInfo>;
					// Count > 1 matches the _hasPlaylist rule and also makes the aiList[0] reads
					// below valid.
					if (aiList != null && aiList.Count > 1)
					{
						// The playlist page always receives "Plate" here, whatever the current
						// product.
						await Navigation.PushAsync(new PlaylistPage(aiList, null, "Plate", 10));

						if (IsProductREV)
						{
							await AnalyticsAppTrackingAsync("OnDetails_REV_StartPlaylist", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
													aiList[0].CategoryID, // elementCategoryId
													"REV_Details",	//elementBeforeScreenName 
													"REV_DetailsStartButton", //elementTriggeredBeforeEvent
													"REV_Playlist", //elementAfterScreenName
													"REV_Playlist",  // elementTriggeredAfterEvent
													aiList[0].FilterTagID,  // elementVideoId
													GetCategoryNameEnglish(aiList[0].CategoryNameID)); // categoryName
						}
						else
						{
							await AnalyticsAppTrackingAsync("OnDetails_StartPlaylist", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
													aiList[0].CategoryID, // elementCategoryId
													"Details",	//elementBeforeScreenName 
													"DetailsStartButton", //elementTriggeredBeforeEvent
													"Playlist", //elementAfterScreenName
													"Playlist",  // elementTriggeredAfterEvent
													aiList[0].FilterTagID,  // elementVideoId
													GetCategoryNameEnglish(aiList[0].CategoryNameID)); // categoryName
						}
					}
				}
			}
		}

		/// <summary>
		/// The product test ignores case, so "rev" also counts as REV. Any other value, including
		/// null, is treated as the Plate line.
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

		private void ShowDetailsPage(AssetInfo assetInfo)
		{
			if (assetInfo != null)
			{
				// The card is kept in a field so OnDisappearing can undo the subscription made
				// just below, and OnAppearing can take it up again.
				CardViewDetails cardViewDetails = _cardViewDetails = new CardViewDetails(assetInfo, false);
				if (cardViewDetails != null)
				{	// Am working with the global cardViewDetail, CAUTAION!!!
					cardViewDetails.SubscribeLikeVideoImages(true);

					List<CircularViewImage> circularViewImageCollection = cardViewDetails.TrainerImageCollection;
					if (circularViewImageCollection != null && circularViewImageCollection.Count > 0)
					{
						foreach (CircularViewImage civ in circularViewImageCollection)
						{
							var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
							tap.Tapped += OnTrainerImageGestureReconizer_Tapped;
							civ.GestureRecognizers.Add(tap);
						}
					}
					List<ImageEx> socialImageCollection = cardViewDetails.SocialImageCollection;
					if (socialImageCollection != null && socialImageCollection.Count > 0)
					{
						foreach (ImageEx ie in socialImageCollection)
						{
							var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
							tap.Tapped += OnSocialImageGestureReconizer_Tapped;
							ie.GestureRecognizers.Add(tap);
						}
					}
					CardViewFrame cardFrame = cardViewDetails.CardFrame;
					if (cardFrame != null)
					{
						// The -20 top margin pulls the card up over the space left at the top of
						// the scroll content.
						cardFrame.Margin = new Thickness(0, -20, 0, 0);
						mainStackContent.Children.Add(cardFrame);
					}

					// The Start or Playlist button and the like state exist only when the asset
					// has a usable video URL.
					if (Util.NotEmptyNotNA(assetInfo.VideoUrl))
					{
						CardViewButton cvb = new CardViewButton(AppResources.Start);
						cvb.Clicked += OnStartButton_Clicked;
						cvb.Tag = assetInfo;
						// The button's Tag carries either one AssetInfo or the whole list.
						// OnStartButton_Clicked tells them apart by type: an AssetInfo plays the
						// video and a List opens the playlist. Changing what is stored here means
						// changing that handler too.
						if (_hasPlaylist)
						{
							cvb.Tag = _aiList;
							cvb.Text = AppResources.Playlist;
						}
						cvb.Margin = new Thickness(30, 10, 30, 50);
						cvb.HeightRequest = 40;
						cvb.VerticalOptions = LayoutOptions.End;
						// The button goes into the outer stack, not the scrolling content, so it
						// stays below the scroll area instead of scrolling with the card.
						stackContentMain.Children.Add(cvb);

						InitLikeImage(assetInfo.VideoID);
					}
				}
			}
		}

		private async Task<bool> DoWhatOnSocialImage(string task, AssetInfo ai)
        {
			bool bSuccess = true;

			if (ai != null)
            {
                switch (task)
                {
                    case "Share":
                        {
							// Share
							while (true)
							{
								// Sharing needs either a video URL or a video ID. The loop body
								// always ends in break, so it runs at most once and the break acts
								// as an early exit.
								if (Util.NotEmptyNotNA(ai.VideoUrl) || Util.NotEmptyNotNA(ai.VideoID))
								{
									// The shared link is DownloadUrl, not VideoUrl.
									var shareTextRequest = new ShareTextRequest
									{
										Subject = ai.Title,
										Title = ai.Title,
										Text = ai.Title,
										Uri = ai.DownloadUrl
									};
									await Xamarin.Essentials.Share.RequestAsync(shareTextRequest);

									if (IsProductREV)
									{
										await AnalyticsAppTrackingAsync("OnDetails_REV_Share", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
											ai.CategoryID, // elementCategoryId
											"REV_Details",	//elementBeforeScreenName 
											"REV_DetaislShareIcon", //elementTriggeredBeforeEvent
											"REV_Share", //elementAfterScreenName
											"REV_Share",  // elementTriggeredAfterEvent
											ai.VideoID,  // elementVideoId
											ai.VideoName); // categoryName
									}
									else
									{
										await AnalyticsAppTrackingAsync("OnDetails_Share", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
											ai.CategoryID, // elementCategoryId
											"Details",	//elementBeforeScreenName 
											"DetaislShareIcon", //elementTriggeredBeforeEvent
											"Share", //elementAfterScreenName
											"Share",  // elementTriggeredAfterEvent
											ai.VideoID,  // elementVideoId
											ai.VideoName); // categoryName
									}
								}

								break;
							}
						}
                        break;
					// The like message is sent for every category so the icon updates at once.
					// Only "HomeUser" items are saved to the server and refresh the favourites
					// list.
					case "_likevideo_":
                        {
							// User loves the video and wishes to watch this video in "My favorite classes"
							MessagingCenter.Send(this, "_likevideo_", ai.VideoID);
							if (Util.IsSameStringIgnoreCase(ai.CategoryID, "HomeUser") == true)
							{	// only user video related items will be on The HomeUserView and 
								// will save the LikeVideo value and show them in "My favorite classes"
								// for PP_Trainer related videos, we don't want to show them in "My favorite class"								
								await UpdateLikeOrUnlikeVideoAsync(true, ai);

								if (IsProductREV)
								{
									await AnalyticsAppTrackingAsync("OnDetails_REV_LikeVideo", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
										ai.CategoryID, // elementCategoryId
										"REV_Details",	//elementBeforeScreenName 
										"REV_DetaislLikeVideoIcon", //elementTriggeredBeforeEvent
										"REV_LikeVideo", //elementAfterScreenName
										"REV_LikeVideo",  // elementTriggeredAfterEvent
										ai.VideoID,  // elementVideoId
										ai.VideoName); // categoryName
								}
								else
								{
									await AnalyticsAppTrackingAsync("OnDetails_LikeVideo", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
										ai.CategoryID, // elementCategoryId
										"Details",	//elementBeforeScreenName 
										"DetaislLikeVideoIcon", //elementTriggeredBeforeEvent
										"LikeVideo", //elementAfterScreenName
										"LikeVideo",  // elementTriggeredAfterEvent
										ai.VideoID,  // elementVideoId
										ai.VideoName); // categoryName
								}

								MessagingCenter.Send(this, "_refreshmyfavoriteclasses_", true);
							}
						}
						break;
					// This mirrors the like case: the icon message always goes out, and saving and
					// refreshing happen only for "HomeUser".
					case "_unlikevideo_":
						{
							// User no longer loves the video and wishes to remove this video in "My favorite classes"
							MessagingCenter.Send(this, "_unlikevideo_", ai.VideoID);
							if (Util.IsSameStringIgnoreCase(ai.CategoryID, "HomeUser") == true)
							{
								await UpdateLikeOrUnlikeVideoAsync(false, ai);

								if (IsProductREV)
								{
									await AnalyticsAppTrackingAsync("OnDetails_REV_UnLikeVideo", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
										ai.CategoryID, // elementCategoryId
										"REV_Details",	//elementBeforeScreenName 
										"REV_DetaislUnLikeVideoIcon", //elementTriggeredBeforeEvent
										"REV_UnLikeVideo", //elementAfterScreenName
										"REV_UnLikeVideo",  // elementTriggeredAfterEvent
										ai.VideoID,  // elementVideoId
										ai.VideoName); // categoryName
								}
								else
								{
									await AnalyticsAppTrackingAsync("OnDetails_UnLikeVideo", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
										ai.CategoryID, // elementCategoryId
										"Details",	//elementBeforeScreenName 
										"DetaislUnLikeVideoIcon", //elementTriggeredBeforeEvent
										"UnLikeVideo", //elementAfterScreenName
										"UnLikeVideo",  // elementTriggeredAfterEvent
										ai.VideoID,  // elementVideoId
										ai.VideoName); // categoryName
								}

								MessagingCenter.Send(this, "_refreshmyfavoriteclasses_", true);
							}
						}
						break;
                    // The guide PDF is fixed and does not depend on the selected asset. The asset
                    // is used only for its category in analytics.
                    case "GuideDoc":
                        {
							await Navigation.PushAsync(new ViewPdfPage("Guide21Days", 10));

							if (IsProductREV)
							{
								await AnalyticsAppTrackingAsync("OnDetails_REV_Guide21Days", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
										ai.CategoryID, // elementCategoryId
										"REV_Details",	//elementBeforeScreenName 
										"REV_DetaislGuide21DaysIcon", //elementTriggeredBeforeEvent
										"REV_Guide21Days", //elementAfterScreenName
										"REV_Guide21Days",  // elementTriggeredAfterEvent
										"REV_Guide21Days",  // elementVideoId
										"REV_Guide21Days"); // categoryName
							}
							else
							{
								await AnalyticsAppTrackingAsync("OnDetails_Guide21Days", 	// sendStatus string, // track who send the request if it couldn't be tracked automatically
										ai.CategoryID, // elementCategoryId
										"Details",	//elementBeforeScreenName 
										"DetaislGuide21DaysIcon", //elementTriggeredBeforeEvent
										"Guide21Days", //elementAfterScreenName
										"Guide21Days",  // elementTriggeredAfterEvent
										"Guide21Days",  // elementVideoId
										"Guide21Days"); // categoryName
							}
						}
						break;
                }
			}

			return bSuccess;
        }

		/// <summary>
		/// This does nothing and returns false when the asset or the shared tracking info is
		/// missing. The local copy in HoldMe is updated only after the server reports success, so a
		/// failed call leaves the cache unchanged.
		/// </summary>
		private async Task<bool> UpdateLikeOrUnlikeVideoAsync(bool likeVideo, AssetInfo ai)
        {
			bool bSuccess = false;

			TrackingInfo ti = HoldMe.At.TrackingInfo;
			if (ai != null && ti != null)
			{
				UserVideoInfo uvi = new UserVideoInfo
				{
					LikeVideo = likeVideo,
					UserEmail = LocalPref.GetUserID(),

					CategoryID = ai.CategoryID,
					VideoID = ai.VideoID,
					VideoName = ai.VideoName,
					VideoUrl = ai.VideoUrl,

					DevicePlatform = ti.DevicePlatform,
					DeviceIdiom = ti.DeviceIdiom,
					AppVersion = ti.AppVersion,
					OSVersion = ti.OSVersion
				};
				bSuccess = await RestApi.Instance.UpdateLikeOrUnlikeVideoAsync(uvi);
				if (bSuccess)
				{
					HoldMe.At.SetUserVideoInfo(uvi);
				}
			}

			return bSuccess;
        }

		/// <summary>
		/// The like icon is only initialised for a signed-in user and a non-empty video ID. Nothing
		/// is sent when no record is found, so the icon keeps its initial state.
		/// </summary>
		private async Task<bool> InitLikeImage(string videoID)
        {
			string userEmail = LocalPref.GetUserID();
			if (Util.NotEmptyNotNA(userEmail) == true)
			{
				// The cached list is tried first and the server only when no list has been loaded
				// yet. The fetched list is only checked for null here and is not stored.
				List<UserVideoInfo> uvic = HoldMe.At.UserVideoInfoCollection;
				if (uvic == null)
				{   // no list retrieved from the server yet
					uvic = await RestApi.Instance.GetAllUserVideoInfoByUserIDAsync(userEmail);
				}
				if (uvic != null && Util.NotEmptyNotNA(videoID) == true)
				{
					// The single record is looked up in the cache first and fetched from the
					// server only when missing.
					UserVideoInfo uvi = HoldMe.At.GetUserVideoInfo(videoID); // first check it out from the saved list
					if (uvi == null)
					{
						uvi = await RestApi.Instance.GetUserVideoInfoByIDsAsync(userEmail, videoID);
					}
					if (uvi != null)
					{
						// These messages drive the same like/unlike icon state that tapping the
						// icons sends.
						if (uvi.LikeVideo == true)
						{
							MessagingCenter.Send(this, "_likevideo_", videoID);
						}
						else
						{
							MessagingCenter.Send(this, "_unlikevideo_", videoID);
						}
					}
				}
			}

			// The result is always true, whether or not a record was found.
			return true;
        }
    }
}

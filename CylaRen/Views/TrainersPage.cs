/*
 * Builds a page that lists virtual coaches and trainers as tappable cards, followed by a resources
 * card with two buttons that open web pages. The constructor styles the banner and section
 * headings, subscribes to a database-update message, then builds the cards from the trainer
 * records returned by HoldMe.At and adds the resources card. Each card keeps its TrainerInfo in
 * Tag, so tapping it opens a bio page for that record and then logs an analytics event. When
 * "_updateDBTrainers_" arrives with true, the generated cards and the resources card are removed
 * and built again from fresh data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CylaRen.DB;
using CylaRen.Models;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Controls;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainersPage : ContentPageBase
    {
        /// <summary>
        /// InitializeComponent has to run first because it creates the named elements (labelHeader,
        /// _mainFrame and the stack containers) that every later call uses. The list builder is
        /// started without being awaited. The constructor therefore returns, and IsInitTrainerPage
        /// is set, while the trainer records may still be loading, so the cards can appear after
        /// the page is first shown.
        /// </summary>
        public TrainersPage()
        {
            InitializeComponent();

            BackButtonStyle = 10;
            this.BackgroundColor = Color.FromHex("#EB0045"); 

            _mainFrame.BackgroundColor = Color.FromHex("#F1F3F3");

            Init();
            // The subscription is registered before the first build. A true update message
            // arriving during the initial load clears the containers and builds them again.
            SubscribeUpdateDB(true);
            BuildVirtualCoachAndTrainerListView();
            BuildResourceButtonPanel();

            HoldMe.At.IsInitTrainerPage = true;
        }
        /// <summary>
        /// Sets only static text and layout. Nothing here depends on trainer data, so it can run
        /// before the records are loaded.
        /// </summary>
        private void Init()
        {
            InitVirtualCoachTitles();
            InitVirtualCoachTrainersTitles();

        }
        /// <summary>
        /// The banner labels are white because they sit directly on the red page background set in
        /// the constructor. The grey _mainFrame below them holds the sections.
        /// </summary>
        private void InitVirtualCoachTitles()
        {
            int isClear = 1;
            labelHeader.Text = AppResources.TrainerAndCoaches;
            labelHeader.TextColor = Color.White;
            labelHeader.FontSize = 20;
            labelHeader.FontAttributes = FontAttributes.Bold;
            labelHeader.HorizontalOptions = LayoutOptions.Center;
            labelHeader.Margin = new Thickness(0, 20, 0, 0);
         

            labelHeader2.Text = AppResources.TrainersAskVirtualCoaching;
            labelHeader2.TextColor = Color.White;
            labelHeader2.FontSize = 16;
            labelHeader2.HorizontalOptions = LayoutOptions.Center;
            labelHeader2.Margin = new Thickness(20, 5, 20, 0);


            // On iOS and Android the banner margin set above is replaced with 25 on each side, 5
            // on top and 10 below. The frame gets no margin on iOS and a 10-unit top offset on
            // Android. Other platforms keep the earlier margins.
            if (isClear != 0)
            {
                if (AppDevice.IsiOS)
                {
                    labelHeader.Margin = new Thickness(25, 5, 25, 10);
                    _mainFrame.Margin = 0;
                }
                else if (AppDevice.IsAndroid)
                {
                    labelHeader.Margin = new Thickness(25, 5, 25, 10);
                    _mainFrame.Margin = new Thickness(0, 10, 0, 0);
                }
            }
            else
            {
                if (AppDevice.IsiOS)
                {
                    _mainFrame.Margin = 0;
                 
                }
                else if (AppDevice.IsAndroid)
                {
                    _mainFrame.Margin = new Thickness(0, 10, 0, 0);
                    
                }
            }
            
        }
        /// <summary>
        /// These headings are black because they sit on the light grey _mainFrame rather than on
        /// the red page. Titles are bold at size 24 and subtitles are size 16, all centred.
        /// </summary>
        private void InitVirtualCoachTrainersTitles()
        {
            Color color = Color.Black;
            labelVirtualCoachHeader.Text = AppResources.TrainerVirtualCoaches;
            labelVirtualCoachHeader.TextColor = color;
            labelVirtualCoachHeader.FontSize = 24;
            labelVirtualCoachHeader.FontAttributes = FontAttributes.Bold;
            labelVirtualCoachHeader.HorizontalOptions = LayoutOptions.Center;
            labelVirtualCoachHeader.Margin = new Thickness(0, 20, 0, 5);
            labelVirtualCoachHeader.HorizontalTextAlignment = TextAlignment.Center;


            labelVirtualCoachHeader2.Text = AppResources.TrainerMeetVirtualCoach;
            labelVirtualCoachHeader2.TextColor = color;
            labelVirtualCoachHeader2.FontSize = 16;
            labelVirtualCoachHeader2.HorizontalOptions = LayoutOptions.Center;
            labelVirtualCoachHeader2.Margin = new Thickness(20, 5, 20, 10);
            labelVirtualCoachHeader2.HorizontalTextAlignment = TextAlignment.Center;

            labelTrainersHeader.Text = AppResources.TrainersEducators;
            labelTrainersHeader.TextColor = color;
            labelTrainersHeader.FontSize = 24;
            labelTrainersHeader.FontAttributes = FontAttributes.Bold;
            labelTrainersHeader.HorizontalOptions = LayoutOptions.Center;
            labelTrainersHeader.Margin = new Thickness(0, 20, 0, 5);
            labelTrainersHeader.HorizontalTextAlignment = TextAlignment.Center;


            labelTrainersHeader2.Text = AppResources.TrainerMeetTrainersEducators;
            labelTrainersHeader2.TextColor = color;
            labelTrainersHeader2.FontSize = 16;
            labelTrainersHeader2.HorizontalOptions = LayoutOptions.Center;
            labelTrainersHeader2.Margin = new Thickness(20, 5, 20, 10);
            labelTrainersHeader2.HorizontalTextAlignment = TextAlignment.Center;

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
        protected override void OnDisappearing()
        {
            
        }
       
        /// <summary>
        /// Attached to each virtual-coach card by the list builder. If the sender is not a
        /// CardViewFrame, or its Tag is not a TrainerInfo, nothing happens. The analytics call runs
        /// only after PushAsync completes, and it uses the record's ID and Name as the last two
        /// values.
        /// </summary>
        private async void OnVirtualCoachPanelGestureReconizer_Tapped(object sender, EventArgs e)
        {
            if (sender is CardViewFrame cvf)
            {
                if (cvf != null)
                {
                    TrainerInfo trainerInfo = cvf.Tag as TrainerInfo;
                    if (trainerInfo != null)
                    {
                        if (trainerInfo != null)
                        {

                            await Navigation.PushAsync(new TrainerBioPage(trainerInfo, true, true, 11));
                            if (trainerInfo != null)
                            {
                                await AnalyticsAppTrackingAsync("OnTrainers_VCoachImage", "VirtualCoach", "VirtualCoach", "VirtualCoach", "TrainerBio", "TrainerBio", trainerInfo.ID, trainerInfo.Name);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as the virtual-coach handler, but for cards in the trainers section. It passes
        /// false for both flags to TrainerBioPage and logs under the Trainers labels.
        /// </summary>
        private async void OnTrainerPanelGestureReconizer_Tapped(object sender, EventArgs e)
        {
            if (sender is CardViewFrame cvf)
            {
                if (cvf != null)
                {
                    TrainerInfo trainerInfo = cvf.Tag as TrainerInfo;
                    if (trainerInfo != null)
                    {
                        if (trainerInfo != null)
                        {
                            await Navigation.PushAsync(new TrainerBioPage(trainerInfo, false, false, 11));
                            if (trainerInfo != null)
                            {
                                await AnalyticsAppTrackingAsync("OnTrainers_TrainerImage", "Trainers", "Trainers", "Trainers", "TrainerBio", "TrainerBio", trainerInfo.ID, trainerInfo.Name);
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Navigation and analytics happen only when IsConnectInternet returns true. Otherwise the
        /// handler does nothing further.
        /// </summary>
        private async void OnLiveWorkshopCalendarButton_Clicked(object sender, EventArgs e)
        {
            if (await IsConnectInternet())
            {
                await Navigation.PushAsync(new WebViewPage("Live Workshops", "https://www.vendor.example/education-and-training/training/courses-events", 10, true));
                await AnalyticsAppTrackingAsync("OnTrainers_LiveWorkshops", "Trainers", "Trainers", "Trainers", "LiveWorkshopsCalendar", "LiveWorkshopsCalendar", "LiveWorkshopsCalendar", "LiveWorkshopsCalendar");
            
            }
        }
        
        /// <summary>
        /// Follows the same connectivity gate and push-then-log order as the live-workshop button.
        /// </summary>
        private async void OnTestYourKnowledgeButton_Clicked(object sender, EventArgs e)
        {
            if (await IsConnectInternet())
            {
                await Navigation.PushAsync(new WebViewPage("Test Your Knowledge", "https://www.classmarker.com/online-test/start/?quiz=hek5cefadd4b5c0e", 10, true));
                await AnalyticsAppTrackingAsync("OnTrainers_TestYourKnowledge", "Trainers", "Trainers", "Trainers", "TestYourKnowledge", "TestYourKnowledge", "TestYourKnowledge", "TestYourKnowledge");
            }
        }
        /// <summary>
        /// Passing true registers a handler for the message key on this page instance, and false
        /// removes it. A message carrying false is received but ignored, so only true triggers a
        /// rebuild.
        /// </summary>
        public void SubscribeUpdateDB(bool subscribe)
        {
            if (subscribe)
            {
                MessagingCenter.Subscribe<UpdateDB, bool>(this, "_updateDBTrainers_", (sender, isUpdateDbAndUI) =>
                {
                    if (isUpdateDbAndUI)
                    {
                        // Without clearing first, each rebuild would append a second set of cards
                        // and another Resources panel. The two heading labels from the XAML stay.
                        while (virtualCoachStackContent.Children.Count > 2) virtualCoachStackContent.Children.RemoveAt(2);
                        while (trainerStackContent.Children.Count > 2) trainerStackContent.Children.RemoveAt(2);
                        resourceStackContent.Children.Clear();

                        // The rebuild reuses the same builders as the constructor, so the cards
                        // reflect whatever GetAllTrainerInfoAsync returns at that moment.
                        BuildVirtualCoachAndTrainerListView();
                        BuildResourceButtonPanel();
                    }
                });
            }
            else
            {
                MessagingCenter.Unsubscribe<UpdateDB, bool>(this, "_updateDBTrainers_");
                MessagingCenter.Unsubscribe<UpdateDB, bool>(this, "_updateDBTrainers_");
            }
        }
        /// <summary>
        /// Returns "NA" when ti is null. Otherwise the plain Bio is passed through Util.NAToEmpty.
        /// For a virtual-coach card, VCoachBio is tried first, and Bio is used instead when
        /// Util.EmptyOrNA reports the coach bio as empty or NA. For example, VCoachBio "NA" with
        /// Bio "Ten years teaching" yields "Ten years teaching".
        /// </summary>
        private string GetTrainerBio(TrainerInfo ti, bool isShowVirtualCoachBio)
        {
            string bio = "NA";
            if (ti != null)
            {
                bio = Util.NAToEmpty(ti.Bio);
                if (isShowVirtualCoachBio)
                {
                    bio = Util.NAToEmpty(ti.VCoachBio);
                    if (Util.EmptyOrNA(bio)) bio = Util.NAToEmpty(ti.Bio);
                }
            }
            return bio;
        }
        /// <summary>
        /// Makes two passes over one fetched list. The first adds a card to
        /// virtualCoachStackContent only for records with IsVirtualCoach set. The second adds a
        /// card for every record, virtual coaches included, to trainerStackContent. With 3 records
        /// of which 1 is a virtual coach, 1 coach card and 3 trainer cards are added. A null or
        /// empty list adds nothing, and the result is true in every case.
        /// </summary>
        private async Task<bool> BuildVirtualCoachAndTrainerListView()
        {
          
           
            List<TrainerInfo> trainerList = await HoldMe.At.GetAllTrainerInfoAsync();
            if (trainerList != null)
            {
                if (trainerList.Count > 0)
                {
                    string bio = "NA";
                    foreach (var ti in trainerList)
                    {
                        if (ti.IsVirtualCoach)
                        {
                            bio = GetTrainerBio(ti, true);

                            CardViewChip chip = new CardViewChip();
                            // The "_vc" suffix on the image URL gives the coach card a different
                            // image from the same person's trainer card. The coach bio comes from
                            // GetTrainerBio with isShowVirtualCoachBio set to true.
                            CardViewFrame cvf = chip.MakeDefaultCard(ti.ImageUrl+"_vc", ti.Name, bio, 100);
                            // The tap handlers read the record back from Tag, so each card must
                            // carry its own TrainerInfo.
                            cvf.Tag = ti;
                            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                            gestureRecognizer.Tapped += OnVirtualCoachPanelGestureReconizer_Tapped;
                            cvf.GestureRecognizers.Add(gestureRecognizer);

                            this.virtualCoachStackContent.Children.Add(cvf);
                        }
                        
                    }

                    foreach (var ti in trainerList)
                    { 
                       
                        // Trainer cards always use the plain bio, even for records that are also
                        // virtual coaches.
                        bio = GetTrainerBio(ti, false);

                        CardViewChip chip = new CardViewChip();
                        CardViewFrame cvf = chip.MakeDefaultCard(ti.ImageUrl, ti.Name, bio, 100);
                        cvf.Tag = ti;
                        TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        gestureRecognizer.Tapped += OnTrainerPanelGestureReconizer_Tapped;
                        cvf.GestureRecognizers.Add(gestureRecognizer);


                        this.trainerStackContent.Children.Add(cvf);
                    }
                }
            }


            return true;
        }
        /// <summary>
        /// Builds one white rounded card holding a "Resources" heading and the two link buttons,
        /// then adds it to resourceStackContent. The update handler clears that container before
        /// calling this again, so only one resources card is shown.
        /// </summary>
        private void BuildResourceButtonPanel()
        {
            // Both buttons share a width of the screen width less 70. For example, a 400-unit
            // screen gives 330-unit buttons.
            double width = HoldMe.At.ScreenWidth - 70;
           

            // The 40-unit bottom margin on each button spaces the buttons apart and leaves room
            // under the last one before the card edge.
            ActionButtonClear  actionButtonLiveWorkshopCalendar = new ActionButtonClear("Live Workshops")
            {
                WidthRequest = width,
                Margin = new Thickness(0, 10, 0, 40)
            };
            actionButtonLiveWorkshopCalendar.Clicked += OnLiveWorkshopCalendarButton_Clicked;

            ActionButtonClear actionButtonTestYourKnowledge = new ActionButtonClear("Test Your Knowledge")
            {
                WidthRequest = width,
                Margin = new Thickness(0, 0, 0, 40)
            };
            actionButtonTestYourKnowledge.Clicked += OnTestYourKnowledgeButton_Clicked;

            Label headerLabel = new Label()
            {
                Text = "Resources",
                TextColor = Color.Black,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            StackLayout stackLayout = new StackLayout
            {
                
                Children =
                {
                    headerLabel,
                    actionButtonLiveWorkshopCalendar,
                    actionButtonTestYourKnowledge
                }
            };

            // With zero padding and a transparent zero-width border, the stack's own margins set
            // all spacing inside the card. The 20-unit top margin separates the card from the
            // trainer section above it.
            CardViewFrame resourceCardFrame = new CardViewFrame
            {
                Content = stackLayout,
                Padding = 0,
                Margin = new Thickness(0, 20, 0, 0),
                CornerRadius = 10,
                BorderWidth = 0,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.White
            };
           
            this.resourceStackContent.Children.Add(resourceCardFrame);

        }

        
    }
}

/*
 * Sets up the community page after the XAML loads. It sets the back button style, the title and
 * the colors, then gives mainFrame a top margin that depends on the platform. Last, it uses an
 * embedded image as the page background.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.EffectsView;
using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Models;

namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityPage : ContentPageBase
    {
        #region Constructors

        public CommunityPage()
        {
            InitializeComponent();

            this.BackButtonStyle = eContentPageBackButtonStyle.WhiteStroke;

            Init();
        }

        void Init()
        {
            Title = AppResources.Community;

            // The page takes the red color and mainFrame the light gray, so the red and the
            // background image show only where the frame leaves room.
            this.BackgroundColor = Color.FromHex("#EB0045");

            mainFrame.BackgroundColor = Color.FromHex("#F1F3F3");
            // On Android, the 50-unit top margin leaves a band of the page background above the
            // frame; on iOS there is none, and any other platform keeps the margin set in XAML.
            if (AppDevice.IsiOS)
            {
                mainFrame.Margin = new Thickness(0);
            }
            else if (AppDevice.IsAndroid)
            {
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            SetBackgroundImageShared();
        }

        #endregion


        #region Page Lifecycle Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion
        
        void ShowUnderConstruction()
        {
            Label label = new Label()
            {
                Text = "Community: Under Construction",
                FontSize = 30,
                TextColor = CylaRen.Helpers.Constants.AppColorPrimary,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            mainStackContent.Children.Add(label);
        }

        void SetBackgroundImageShared()
        {
            // The resource id is the assembly's default namespace followed by the folder path and
            // the file name, as Xamarin.Forms embedded-resource lookup expects, so renaming or
            // moving the image means changing this string.
            BackgroundImageSource = ImageSource.FromResource("CylaRen.Images.Views.pp_1001.png");

            SfEffectsView view = new SfEffectsView();
            view.CornerRadius = new Thickness(0, 25, 0, 25);
        }
    }
}

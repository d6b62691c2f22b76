/*
 * Displays a PDF stored as an embedded resource in the app assembly, chosen by a document key
 * passed to the constructor. The constructor stores the key, and Init uses it to set the title,
 * frame margin and viewer height for the two keys it recognises. Each OnAppearing then reopens the
 * resource stream, hands it to the viewer and records an analytics event.
 */
using System;
using System.IO;
using System.Reflection;

using Acr.UserDialogs;

using CylaRen.Models;
using CylaRen.Services;

using CylaRen.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CylaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewPdfPage : ContentPageBase
    {
        #region Attributes
        string _pdfDoc = string.Empty;
        Stream fileStream = null;
        #endregion

        #region Constructor
        /// <summary>
        /// backButtonStyle goes straight to the base page's BackButtonStyle. pdfDoc must be
        /// assigned before Init, because Init reads it and may rewrite it.
        /// </summary>
        public ViewPdfPage(string pdfDoc, int backButtonStyle = 10)
        {
            InitializeComponent();

            BackButtonStyle = backButtonStyle;
            _pdfDoc = pdfDoc;
            Init();
        }

        void Init()
        {
            pdfViewerControl.IsToolbarVisible = false;

            // Keys other than the two below pass this check but leave the title and layout
            // untouched. They are still loaded later, so a matching resource must exist under that
            // name.
            if (Util.NotEmptyNotNA(_pdfDoc))
            {
                if (Util.IsSameStringIgnoreCase(_pdfDoc, "Guide21Days"))
                {
                    Title = "21 Day Guide";

                    if (AppDevice.IsiOS)
                    {
                        mainFrame.Margin = 0;
                        pdfViewerControl.HeightRequest = HoldMe.At.ScreenHeight;
                    }
                    else if (AppDevice.IsAndroid)
                    {
                        // On Android the frame gets a 50-unit top margin and the viewer is six
                        // screen heights tall, against one screen height on iOS.
                        mainFrame.Margin = new Thickness(0, 50, 0, 0);
                        pdfViewerControl.HeightRequest = HoldMe.At.ScreenHeight * 6;
                    }
                }
                else if (Util.IsSameStringIgnoreCase(_pdfDoc, "Legal_TOS"))
                {
                    Title = Localize.AppResources.TermsOfService;

                    // The key is swapped so LoadPDF opens the Chinese resource: Legal_TOS becomes
                    // CylaRen.Assets.Legal_TOS_zhCN.pdf.
                    if (AppDevice.IsAppLanguage_zhCN)
                    {
                        _pdfDoc = "Legal_TOS_zhCN";
                    }

                    if (AppDevice.IsiOS)
                    {
                        mainFrame.Margin = 0;
                        pdfViewerControl.HeightRequest = HoldMe.At.ScreenHeight;
                    }
                    else if (AppDevice.IsAndroid)
                    {
                        // The Terms of Service get fifteen screen heights on Android, where the
                        // guide gets six.
                        mainFrame.Margin = new Thickness(0, 50, 0, 0);
                        pdfViewerControl.HeightRequest = HoldMe.At.ScreenHeight * 15;
                    }
                }
            }
        }

        #endregion

        #region Event Handlers
        protected override void OnAppearing()
        {
            SetNavigationBarColorWhite();
            base.OnAppearing();

            // Loading runs on every appearance rather than once in the constructor, so returning
            // to the page reloads the document.
            if (Util.NotEmptyNotNA(_pdfDoc))
            {
                LoadPDF();
            }
        }

        async void OnHomeToobarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainPage());
            await Navigation.PopToRootAsync();
        }

        void LoadPDF()
        {
            if (Util.NotEmptyNotNA(_pdfDoc))
            {
                // The loading dialog lives only for this using block. It shows while the stream is
                // opened and passed to the viewer, then closes.
                using (IProgressDialog progress = UserDialogs.Instance.Loading("Wait...", null, null, true))
                {
                    base.OnAppearing();
                    // The previous appearing's stream is released before the document is loaded again.
                    fileStream?.Dispose();
                    // The resource name is built from the key, so Guide21Days resolves to
                    // CylaRen.Assets.Guide21Days.pdf. The stream is kept in the field rather than
                    // disposed here, so the next load can release it.
                    fileStream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("CylaRen.Assets." + _pdfDoc + ".pdf");
                    this.pdfViewerControl.LoadDocument(fileStream);
                }

                Telemetry.AnalyticsTrackEvent("Page-ViewPDF - " + _pdfDoc);
            }
        }
        #endregion
    }
}
